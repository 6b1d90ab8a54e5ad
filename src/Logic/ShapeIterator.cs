/*
 * Flattens PowerPoint shapes into the non-group shapes they contain, descending recursively
 * through group members. Group wrappers and their GroupItems collections are released as soon as
 * they have been walked. Each leaf wrapper is returned in the list and becomes the caller's to
 * release.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WelbeLix.VSTO.Logic
{
    public static class ShapeIterator
    {
        /// <summary>
        /// Extension over a selection range that visits each top-level shape in order; a null range
        /// yields an empty list.
        /// </summary>
        public static List<Shape> IterateLeafShapes(this ShapeRange shapeRange)
        {
            var result = new List<Shape>();
            if (shapeRange == null) return result;
            
            for (int i = 1; i <= shapeRange.Count; i++)
            {
                CollectLeaves(shapeRange[i], result);
            }
            return result;
        }

        public static List<Shape> IterateLeafShapes(Shape shape)
        {
            var result = new List<Shape>();
            CollectLeaves(shape, result);
            return result;
        }

        /// <summary>
        /// When given a group, this releases the group's own wrapper, so a caller passing a group
        /// shape must not use it afterwards.
        /// </summary>
        private static void CollectLeaves(Shape shape, List<Shape> result)
        {
            if (shape.Type == MsoShapeType.msoGroup)
            {
                var groupItems = shape.GroupItems;
                try
                {
                    for (int i = 1; i <= groupItems.Count; i++)
                    {
                        CollectLeaves(groupItems[i], result);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(groupItems);
                    Marshal.ReleaseComObject(shape);
                }
            }
            else
            {
                result.Add(shape);
            }
        }
    }
}
