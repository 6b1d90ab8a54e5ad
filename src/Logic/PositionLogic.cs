/*
 * Moves PowerPoint shapes by an anchor point chosen from SettingsManager flags. Horizontally the
 * anchor is the center, the right edge or, by default, the left edge; vertically it is the middle,
 * the bottom or, by default, the top. Each anchor is read and set through GeometryHelper's
 * visual-bounds helpers. SwitchObject swaps the anchors of exactly two shapes. GetObjectPosition
 * writes one shape's anchor coordinates into the settings and saves them, and SetObjectPosition
 * moves every selected shape onto the coordinates held there.
 */
using WelbeLix.VSTO.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows;
using System.Windows.Interop;

namespace WelbeLix.VSTO.Logic
{
    public static class PositionLogic
    {
        public static void SwitchObject(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count != 2)
            {
                MessageBox.Show("オブジェクトを2つ選択してください");
                return;
            }

            // Opens a new undo entry before any shape is moved.
            AltShift_VSTO.Globals.ThisAddIn.Application.StartNewUndoEntry();

            // ShapeRange indexing is 1-based.
            var s1 = shapes[1];
            var s2 = shapes[2];

            var us = Core.SettingsManager.Instance;

            // Both positions are read before either shape moves, so each shape gets the other's
            // original value; Center takes priority over Right when both flags are set.
            if (us.ObjectPosition_Center)
            {
                double pos1 = GeometryHelper.GetVisualBounds(s1).CenterX;
                double pos2 = GeometryHelper.GetVisualBounds(s2).CenterX;
                GeometryHelper.SetVisualCenterX(s1, pos2);
                GeometryHelper.SetVisualCenterX(s2, pos1);
            }
            else if (us.ObjectPosition_Right)
            {
                double pos1 = GeometryHelper.GetVisualBounds(s1).Right;
                double pos2 = GeometryHelper.GetVisualBounds(s2).Right;
                GeometryHelper.SetVisualRight(s1, pos2);
                GeometryHelper.SetVisualRight(s2, pos1);
            }
            else
            {
                double pos1 = GeometryHelper.GetVisualBounds(s1).Left;
                double pos2 = GeometryHelper.GetVisualBounds(s2).Left;
                GeometryHelper.SetVisualLeft(s1, pos2);
                GeometryHelper.SetVisualLeft(s2, pos1);
            }

            // The vertical swap runs after the horizontal one, with its own reads, and uses
            // Middle, then Bottom, otherwise Top.
            if (us.ObjectPosition_Middle)
            {
                double pos1 = GeometryHelper.GetVisualBounds(s1).CenterY;
                double pos2 = GeometryHelper.GetVisualBounds(s2).CenterY;
                GeometryHelper.SetVisualCenterY(s1, pos2);
                GeometryHelper.SetVisualCenterY(s2, pos1);
            }
            else if (us.ObjectPosition_Bottom)
            {
                double pos1 = GeometryHelper.GetVisualBounds(s1).Bottom;
                double pos2 = GeometryHelper.GetVisualBounds(s2).Bottom;
                GeometryHelper.SetVisualBottom(s1, pos2);
                GeometryHelper.SetVisualBottom(s2, pos1);
            }
            else
            {
                double pos1 = GeometryHelper.GetVisualBounds(s1).Top;
                double pos2 = GeometryHelper.GetVisualBounds(s2).Top;
                GeometryHelper.SetVisualTop(s1, pos2);
                GeometryHelper.SetVisualTop(s2, pos1);
            }
        }

        public static void GetObjectPosition(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count != 1)
            {
                MessageBox.Show("選択するオブジェクトは1つにしてください");
                return;
            }
            var shape = shapes[1];

            var us = Core.SettingsManager.Instance;
            // ReferencePosition_Left holds whichever horizontal anchor is selected, not
            // necessarily the left edge, and ReferencePosition_Top below works the same way.
            if (us.ObjectPosition_Center)
                us.ReferencePosition_Left = GeometryHelper.GetVisualBounds(shape).CenterX;
            else if (us.ObjectPosition_Right)
                us.ReferencePosition_Left = GeometryHelper.GetVisualBounds(shape).Right;
            else
                us.ReferencePosition_Left = GeometryHelper.GetVisualBounds(shape).Left;

            if (us.ObjectPosition_Middle)
                us.ReferencePosition_Top = GeometryHelper.GetVisualBounds(shape).CenterY;
            else if (us.ObjectPosition_Bottom)
                us.ReferencePosition_Top = GeometryHelper.GetVisualBounds(shape).Bottom;
            else
                us.ReferencePosition_Top = GeometryHelper.GetVisualBounds(shape).Top;

            // Saving persists the copied coordinates for a later SetObjectPosition.
            Core.SettingsManager.Save();

            MessageBox.Show("オブジェクトのスライド内相対位置をコピーしました");
        }

        public static void SetObjectPosition(ShapeRange shapes)
        {
            // An empty or null selection returns without the message the other two methods show.
            if (shapes == null || shapes.Count == 0) return;

            AltShift_VSTO.Globals.ThisAddIn.Application.StartNewUndoEntry();

            var us = Core.SettingsManager.Instance;
            double x = us.ReferencePosition_Left;
            double y = us.ReferencePosition_Top;

            // Each shape is placed on its own, with the anchor flags as they stand at this call,
            // so all selected shapes end up sharing the same anchor coordinates.
            foreach (Shape s in shapes)
            {
                if (us.ObjectPosition_Center)
                    GeometryHelper.SetVisualCenterX(s, x);
                else if (us.ObjectPosition_Right)
                    GeometryHelper.SetVisualRight(s, x);
                else
                    GeometryHelper.SetVisualLeft(s, x);

                if (us.ObjectPosition_Middle)
                    GeometryHelper.SetVisualCenterY(s, y);
                else if (us.ObjectPosition_Bottom)
                    GeometryHelper.SetVisualBottom(s, y);
                else
                    GeometryHelper.SetVisualTop(s, y);
            }
        }
    }
}
