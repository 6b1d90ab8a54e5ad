/*
 * Copies one shape colour onto the other for each shape that ShapeIterator.IterateLeafShapes
 * yields from the given range: line colour to fill, or fill colour to line. Both methods open one
 * undo entry before the loop, so a single undo reverts the whole batch. Theme colours are copied
 * as theme slot plus brightness, and other colours as RGB. A failure on one shape is swallowed so
 * the rest still change, and each shape's COM reference is released in the finally block.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using static AltShift_VSTO.Globals;
using System.Runtime.InteropServices;

namespace WelbeLix.VSTO.Logic
{
    public static class ColorLogic
    {
        public static void FillColorIsLineColor(ShapeRange shapes)
        {
            // Opened before the loop so every shape's change falls into one undo step.
            ThisAddIn.Application.StartNewUndoEntry();
            foreach (Shape s in ShapeIterator.IterateLeafShapes(shapes))
            {
                try
                {
                    // Shapes with a hidden line are skipped, and their fill is left as it was.
                    if (s.Line.Visible == MsoTriState.msoTrue)
                    {
                        LineFormat line = s.Line;
                        FillFormat fill = s.Fill;
                        // The fill is forced visible, or the copied colour would not show.
                        fill.Visible = MsoTriState.msoTrue;
                        // A scheme colour keeps its theme slot and brightness, so it still follows
                        // the theme; reading RGB would fix the current resolved value instead.
                        if (line.ForeColor.Type == MsoColorType.msoColorTypeScheme)
                        {
                            fill.ForeColor.ObjectThemeColor = line.ForeColor.ObjectThemeColor;
                            fill.ForeColor.Brightness = line.ForeColor.Brightness;
                        }
                        else
                        {
                            fill.ForeColor.RGB = line.ForeColor.RGB;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Runs even after a swallowed exception.
                    Marshal.ReleaseComObject(s);
                }
            }
        }

        /// <summary>
        /// Mirror of FillColorIsLineColor, with fill and line swapped.
        /// </summary>
        public static void LineColorIsFillColor(ShapeRange shapes)
        {
            ThisAddIn.Application.StartNewUndoEntry();
            foreach (Shape s in ShapeIterator.IterateLeafShapes(shapes))
            {
                try
                {
                    if (s.Fill.Visible == MsoTriState.msoTrue)
                    {
                        LineFormat line = s.Line;
                        FillFormat fill = s.Fill;
                        line.Visible = MsoTriState.msoTrue;
                        if (fill.ForeColor.Type == MsoColorType.msoColorTypeScheme)
                        {
                            line.ForeColor.ObjectThemeColor = fill.ForeColor.ObjectThemeColor;
                            line.ForeColor.Brightness = fill.ForeColor.Brightness;
                        }
                        else
                        {
                            line.ForeColor.RGB = fill.ForeColor.RGB;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    Marshal.ReleaseComObject(s);
                }
            }
        }
    }
}
