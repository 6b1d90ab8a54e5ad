/*
 * Resizes and stretches the selected PowerPoint shapes so that their visible edges or sizes match
 * a basis shape, the slide's body-range margins, the largest or smallest shape in the selection,
 * or the combined span of the other shapes. Each public method checks the range, opens a new undo
 * entry, and then either reads the basis shape from AppState or scans the whole range. Edge moves
 * go through SetVisualWidth and SetVisualHeight. These measure rotated bounds with
 * GeometryHelper.GetVisualBounds, solve for the unrotated width or height, and then place the
 * visual left or top. Size-only methods set Width and Height directly. Most per-shape loops
 * release each indexed COM reference in a finally block.
 */
using WelbeLix.VSTO.Core;
using AltShift_VSTO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace WelbeLix.VSTO.Logic
{
    /// <summary>
    /// Holds no state of its own. Each call reads the live application, the active body range from
    /// SettingsManager and the basis shape from AppState at the moment it runs, so results depend
    /// on the current presentation and selection.
    /// </summary>
    public static class ResizeLogic
    {
        /// <summary>
        /// 左辺を右辺に合わせる（右辺は固定）
        /// 単一図形の場合はスライドの左端（本文範囲）まで伸ばし、右辺は変わらない
        /// </summary>
        public static void AlignLeftWithRightFixed(ShapeRange shapes)
        {
            // Returns before an undo entry is opened when nothing is selected, so an empty call
            // leaves the undo stack untouched.
            if (shapes == null || shapes.Count == 0) return;
            // Opening the undo entry before any shape is changed groups every resize below into
            // one undo step.
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド左端（本文範囲）まで伸ばす
            if (shapes.Count == 1)
            {
                // ShapeRange indexing is 1-based, so the only shape is at index 1.
                Shape shape = shapes[1];
                // With one shape there is no basis to follow, so the body range's left limit
                // becomes the new left edge while the current visual right edge stays put.
                // Example: Left_px 30 and a visual right of 400 leave the shape spanning 30 to
                // 400.
                double left = SettingsManager.ActiveBodyRange.Left_px;
                double fixedRight = GeometryHelper.GetVisualBounds(shape).Right;
                SetVisualWidth(shape, left, fixedRight);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // Read once before the loop, so the target edge stays fixed while the other shapes are
            // being resized.
            double basisLeft = GeometryHelper.GetVisualBounds(basisShape).Left;

            // 他の図形の左辺を基準図形の左辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    // A continue inside the try still runs the finally block, so the skipped basis
                    // reference is released too.
                    if (IsSameShape(shape, basisShape)) continue;

                    // Measured before resizing, because SetVisualWidth changes both the size and
                    // the position of the shape.
                    double fixedRight = GeometryHelper.GetVisualBounds(shape).Right;
                    SetVisualWidth(shape, basisLeft, fixedRight);
                }
                finally
                {
                    // Each shapes[i] access yields a separate COM reference, and releasing it here
                    // keeps the loop from holding one per shape until finalization.
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 右辺を左辺に合わせる（左辺は固定）
        /// 単一図形の場合はスライドの右端（本文範囲）まで伸ばし、左辺は変わらない
        /// </summary>
        public static void AlignRightWithLeftFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド右端（本文範囲）まで伸ばす
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // Right_px is used as a distance in from the slide's right edge, so it is
                // subtracted from the slide width. Example: a 960-point-wide slide with Right_px
                // 40 gives a target right edge of 920.
                double right = Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideWidth - SettingsManager.ActiveBodyRange.Right_px;
                double fixedLeft = GeometryHelper.GetVisualBounds(shape).Left;
                // Argument order is (left, right), so the current visual left stays where it is
                // and only the right edge moves.
                SetVisualWidth(shape, fixedLeft, right);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // Taken from the basis shape's rotated bounds, so the other shapes line up with what
            // is visible on screen.
            double basisRight = GeometryHelper.GetVisualBounds(basisShape).Right;

            // 他の図形の右辺を基準図形の右辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    if (IsSameShape(shape, basisShape)) continue;

                    double fixedLeft = GeometryHelper.GetVisualBounds(shape).Left;
                    SetVisualWidth(shape, fixedLeft, basisRight);
                }
                finally
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 上辺を下辺に合わせる（下辺は固定）
        /// 単一図形の場合はスライドの上端（本文範囲）まで伸ばし、下辺は変わらない
        /// </summary>
        public static void AlignTopWithBottomFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド上端（本文範囲）まで伸ばす
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // Top_px is used directly as a coordinate from the slide top, unlike the bottom
                // margin further down.
                double top = SettingsManager.ActiveBodyRange.Top_px;
                double fixedBottom = GeometryHelper.GetVisualBounds(shape).Bottom;
                SetVisualHeight(shape, top, fixedBottom);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            double basisTop = GeometryHelper.GetVisualBounds(basisShape).Top;

            // 他の図形の上辺を基準図形の上辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    if (IsSameShape(shape, basisShape)) continue;

                    double fixedBottom = GeometryHelper.GetVisualBounds(shape).Bottom;
                    SetVisualHeight(shape, basisTop, fixedBottom);
                }
                finally
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 下辺を上辺に合わせる（上辺は固定）
        /// 単一図形の場合はスライドの下端（本文範囲）まで伸ばし、上辺は変わらない
        /// </summary>
        public static void AlignBottomWithTopFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド下端（本文範囲）まで伸ばす
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // Bottom_px is treated as a distance up from the slide's bottom edge, so it is
                // subtracted from the slide height to give the target bottom coordinate.
                double bottom = Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideHeight - SettingsManager.ActiveBodyRange.Bottom_px;
                double fixedTop = GeometryHelper.GetVisualBounds(shape).Top;
                SetVisualHeight(shape, fixedTop, bottom);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            double basisBottom = GeometryHelper.GetVisualBounds(basisShape).Bottom;

            // 他の図形の下辺を基準図形の下辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    if (IsSameShape(shape, basisShape)) continue;

                    double fixedTop = GeometryHelper.GetVisualBounds(shape).Top;
                    SetVisualHeight(shape, fixedTop, basisBottom);
                }
                finally
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 左辺を右辺に合わせる（右辺拡張）
        /// 基準図形を除く他の図形の左辺を基準図形の右辺に合わせる
        /// </summary>
        public static void AlignLeftToRightWithRightFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド右端（本文範囲）を基準にする
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // Moves the left edge to the body range's right limit. If the shape's right edge
                // lies left of that point, SetVisualWidth uses the absolute distance and the
                // smaller coordinate as the left. Example: a limit of 920 and a right edge of 400
                // give a shape spanning 400 to 920.
                double left = Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideWidth -  SettingsManager.ActiveBodyRange.Right_px;
                double fixedRight = GeometryHelper.GetVisualBounds(shape).Right;
                SetVisualWidth(shape, left, fixedRight);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // Other shapes get their left edge placed at the basis's right edge, so they start
            // where the basis ends.
            double basisRight = GeometryHelper.GetVisualBounds(basisShape).Right;

            // 他の図形の左辺を基準図形の右辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                if (IsSameShape(shape, basisShape)) continue;

                double fixedRight = GeometryHelper.GetVisualBounds(shape).Right;
                // When a shape's right edge lies left of basisRight, the swapped arguments make it
                // span from its own right edge to basisRight, because SetVisualWidth takes the
                // absolute width and the minimum as its left.
                SetVisualWidth(shape, basisRight, fixedRight);
            }
        }

        /// <summary>
        /// 右辺を左辺に合わせる（左辺拡張）
        /// 基準図形を除く他の図形の右辺を基準図形の左辺に合わせる
        /// </summary>
        public static void AlignRightToLeftWithLeftFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド左端（本文範囲）を基準にする
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // The body range's left limit is passed as the right coordinate. SetVisualWidth
                // orders the two values itself, so a shape to the right of that limit stretches
                // leftward to reach it.
                double right = SettingsManager.ActiveBodyRange.Left_px;
                double fixedLeft = GeometryHelper.GetVisualBounds(shape).Left;
                SetVisualWidth(shape, fixedLeft, right);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // The other shapes' right edges go to this left edge, so they end where the basis
            // begins.
            double basisLeft = GeometryHelper.GetVisualBounds(basisShape).Left;

            // 他の図形の右辺を基準図形の左辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                if (IsSameShape(shape, basisShape)) continue;

                double fixedLeft = GeometryHelper.GetVisualBounds(shape).Left;
                // A shape whose left edge lies right of basisLeft ends up spanning basisLeft to
                // its old left edge, because the width is absolute and the left is the minimum.
                SetVisualWidth(shape, fixedLeft, basisLeft);
            }
        }

        /// <summary>
        /// 上辺を下辺に合わせる（下辺拡張）
        /// 基準図形を除く他の図形の上辺を基準図形の下辺に合わせる
        /// </summary>
        public static void AlignTopToBottomWithBottomFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド下端（本文範囲）を基準にする
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // Same bottom-margin arithmetic as the bottom-alignment method. Here it becomes
                // the new top, with the current bottom kept.
                double top = Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideHeight - SettingsManager.ActiveBodyRange.Bottom_px;
                double fixedBottom = GeometryHelper.GetVisualBounds(shape).Bottom;
                SetVisualHeight(shape, top, fixedBottom);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            double basisBottom = GeometryHelper.GetVisualBounds(basisShape).Bottom;

            // 他の図形の上辺を基準図形の下辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                if (IsSameShape(shape, basisShape)) continue;

                double fixedBottom = GeometryHelper.GetVisualBounds(shape).Bottom;
                // Other shapes' top edges go to the basis bottom. A shape lying above it ends up
                // spanning its old bottom to basisBottom.
                SetVisualHeight(shape, basisBottom, fixedBottom);
            }
        }
        /// <summary>
        /// 下辺を上辺に合わせる（上辺拡張）
        /// 基準図形を除く他の図形の下辺を基準図形の上辺に合わせる
        /// </summary>
        public static void AlignBottomToTopWithTopFixed(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count == 0) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 単一図形の場合はスライド上端（本文範囲）を基準にする
            if (shapes.Count == 1)
            {
                Shape shape = shapes[1];
                // The body range's top limit becomes the bottom coordinate. SetVisualHeight orders
                // the pair, so a shape below that limit stretches upward to it.
                double bottom = SettingsManager.ActiveBodyRange.Top_px;
                double fixedTop = GeometryHelper.GetVisualBounds(shape).Top;
                SetVisualHeight(shape, fixedTop, bottom);
                return;
            }

            // 複数図形の場合：基準図形を取得
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            double basisTop = GeometryHelper.GetVisualBounds(basisShape).Top;

            // 他の図形の下辺を基準図形の上辺に合わせる
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                if (IsSameShape(shape, basisShape)) continue;

                double fixedTop = GeometryHelper.GetVisualBounds(shape).Top;
                // Shapes whose top lies below basisTop span basisTop to their old top, because the
                // height is absolute and the top is the minimum.
                SetVisualHeight(shape, fixedTop, basisTop);
            }
        }

        /// <summary>
        /// 基準図形の幅に合わせる
        /// 基準図形を除く他の図形の幅を基準図形の幅に合わせる
        /// </summary>
        public static void AdjustWidthToBasis(ShapeRange shapes)
        {
            // Needs at least two shapes, so a lone selection returns before any undo entry is
            // opened.
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // Copies the unrotated Width property. For a rotated basis this is the box size before
            // rotation, not the visible extent.
            float basisWidth = basisShape.Width;

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    if (IsSameShape(shape, basisShape)) continue;

                    // Only the size property is written. The position is not re-placed afterwards,
                    // unlike in the edge methods.
                    shape.Width = basisWidth;
                }
                finally
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 基準図形の高さに合わせる
        /// 基準図形を除く他の図形の高さを基準図形の高さに合わせる
        /// </summary>
        public static void AdjustHeightToBasis(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // The Height property before rotation, read once so the basis value stays fixed during
            // the loop.
            float basisHeight = basisShape.Height;

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    if (IsSameShape(shape, basisShape)) continue;

                    shape.Height = basisHeight;
                }
                finally
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 基準図形の幅と高さに合わせる
        /// 基準図形を除く他の図形の幅と高さを基準図形の幅と高さに合わせる
        /// </summary>
        public static void AdjustWidthAndHeightToBasis(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            float basisWidth = basisShape.Width;
            float basisHeight = basisShape.Height;

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                try
                {
                    if (IsSameShape(shape, basisShape)) continue;

                    shape.Width = basisWidth;
                    // Width is set before Height, and each is copied from the basis independently
                    // of the other.
                    shape.Height = basisHeight;
                }
                finally
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        // ==========================================
        // 最大/最小 および 他図形基準 系のメソッド群
        // ==========================================

        public static void AdjustWidthToLargest(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Starting at zero works because no shape width is below zero, so the first pass ends
            // holding the largest width.
            float maxWidth = 0;
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { if (s.Width > maxWidth) maxWidth = s.Width; }
                finally { Marshal.ReleaseComObject(s); }
            }

            // A second pass fetches each shape again, since the first pass released its
            // references. Every shape is set, including the one that was already largest.
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { s.Width = maxWidth; }
                finally { Marshal.ReleaseComObject(s); }
            }
        }

        public static void AdjustWidthToSmallest(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Starting at float.MaxValue ensures the first shape's width replaces it. With at
            // least two shapes, the result is always a real width.
            float minWidth = float.MaxValue;
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { if (s.Width < minWidth) minWidth = s.Width; }
                finally { Marshal.ReleaseComObject(s); }
            }

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { s.Width = minWidth; }
                finally { Marshal.ReleaseComObject(s); }
            }
        }

        public static void AdjustHeightToLargest(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Same two-pass scheme as the width version, applied to the Height property.
            float maxHeight = 0;
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { if (s.Height > maxHeight) maxHeight = s.Height; }
                finally { Marshal.ReleaseComObject(s); }
            }

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { s.Height = maxHeight; }
                finally { Marshal.ReleaseComObject(s); }
            }
        }

        public static void AdjustHeightToSmallest(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Begins at float.MaxValue so the first height read always replaces it.
            float minHeight = float.MaxValue;
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { if (s.Height < minHeight) minHeight = s.Height; }
                finally { Marshal.ReleaseComObject(s); }
            }

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { s.Height = minHeight; }
                finally { Marshal.ReleaseComObject(s); }
            }
        }

        public static void AdjustWidthAndHeightToLargest(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Width and height maxima are tracked separately, so the result can combine two
            // shapes. Example: 100×50 and 60×80 both become 100×80.
            float maxWidth = 0, maxHeight = 0;
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try
                {
                    if (s.Width > maxWidth) maxWidth = s.Width;
                    if (s.Height > maxHeight) maxHeight = s.Height;
                }
                finally { Marshal.ReleaseComObject(s); }
            }

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { s.Width = maxWidth; s.Height = maxHeight; }
                finally { Marshal.ReleaseComObject(s); }
            }
        }

        public static void AdjustWidthAndHeightToSmallest(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Minima are tracked separately too. Example: 100×50 and 60×80 both become 60×50.
            float minWidth = float.MaxValue, minHeight = float.MaxValue;
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try
                {
                    if (s.Width < minWidth) minWidth = s.Width;
                    if (s.Height < minHeight) minHeight = s.Height;
                }
                finally { Marshal.ReleaseComObject(s); }
            }

            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape s = shapes[i];
                try { s.Width = minWidth; s.Height = minHeight; }
                finally { Marshal.ReleaseComObject(s); }
            }
        }

        public static void AdjustLeftAndRightToOthers(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // Here the basis shape is the one being resized, to cover the others, which is the
            // reverse of the basis methods above.
            Shape basis = AppState.Instance.GetBasisShape(shapes);
            if (basis == null) return;

            // Enumerates the whole range and keeps every shape whose Id differs from the basis.
            var targets = shapes.Cast<Shape>().Where(s => !IsSameShape(s, basis)).ToList();
            // Guards Min and Max, which would throw on an empty sequence.
            if (!targets.Any()) return;

            // Example: others spanning 100–250 and 150–300 give newLeft 100 and newRight 300, so
            // the basis is stretched to cover both. Each lambda calls GetVisualBounds again for
            // every shape.
            double newLeft = targets.Min(s => GeometryHelper.GetVisualBounds(s).Left);
            double newRight = targets.Max(s => GeometryHelper.GetVisualBounds(s).Right);

            // Only the basis is resized. The target shapes are left as they are.
            SetVisualWidth(basis, newLeft, newRight);
        }

        public static void AdjustTopAndBottomToOthers(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            Shape basis = AppState.Instance.GetBasisShape(shapes);
            if (basis == null) return;

            var targets = shapes.Cast<Shape>().Where(s => !IsSameShape(s, basis)).ToList();
            if (!targets.Any()) return;

            // Vertical counterpart: the smallest visible top and the largest visible bottom among
            // the other shapes.
            double newTop = targets.Min(s => GeometryHelper.GetVisualBounds(s).Top);
            double newBottom = targets.Max(s => GeometryHelper.GetVisualBounds(s).Bottom);

            SetVisualHeight(basis, newTop, newBottom);
        }

        public static void AdjustLeftAndRightAndTopAndBottomToOthers(ShapeRange shapes)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            Shape basis = AppState.Instance.GetBasisShape(shapes);
            if (basis == null) return;

            var targets = shapes.Cast<Shape>().Where(s => !IsSameShape(s, basis)).ToList();
            if (!targets.Any()) return;

            double newLeft = targets.Min(s => GeometryHelper.GetVisualBounds(s).Left);
            double newRight = targets.Max(s => GeometryHelper.GetVisualBounds(s).Right);
            double newTop = targets.Min(s => GeometryHelper.GetVisualBounds(s).Top);
            double newBottom = targets.Max(s => GeometryHelper.GetVisualBounds(s).Bottom);

            // Width is set first and height second. Each call places only its own axis, left or
            // top.
            SetVisualWidth(basis, newLeft, newRight);
            SetVisualHeight(basis, newTop, newBottom);
        }

        // ==========================================
        // 共通ヘルパーメソッド
        // ==========================================

        internal static bool IsSameShape(Shape a, Shape b)
        {
            // Compares Id, so two separate COM wrappers for the same shape count as equal. If
            // reading Id throws, it falls back to reference identity.
            try { return a.Id == b.Id; }
            catch { return ReferenceEquals(a, b); }
        }

        /// <summary>
        /// 図形の見た目のバウンディングボックスから、回転後の見た目の左側と右側が指定位置になるようにリサイズする（2.2法採用）
        /// </summary>
        private static void SetVisualWidth(Shape shape, double left, double right)
        {
            // The absolute value makes the argument order irrelevant. The left is taken as the
            // minimum at the end.
            double targetWidth = Math.Abs(right - left);
            double currentRotation = shape.Rotation;
            // Rotation is in degrees, and the trigonometry below needs radians.
            double angleRad = currentRotation * (Math.PI / 180.0);

            // Absolute sine and cosine let every quadrant use one bounding formula: visible width
            // = width·cos + height·sin.
            double sinTheta = Math.Abs(Math.Sin(angleRad));
            double cosTheta = Math.Abs(Math.Cos(angleRad));

            // At 0 or 180 degrees the visible width is the Width property. At 90 or 270 degrees it
            // is the Height property, which the next branch sets. Both checks allow a
            // 0.0001-degree tolerance.
            if (Math.Abs(currentRotation) < 0.0001 || Math.Abs(currentRotation - 180.0) < 0.0001)
            {
                // 回転0度・180度は単純
                shape.Width = (float)targetWidth;
            }
            else if (Math.Abs(currentRotation - 90.0) < 0.0001 || Math.Abs(currentRotation - 270.0) < 0.0001)
            {
                // 90度・270度は単純
                shape.Height = (float)targetWidth;
            }
            else if (shape.Type == MsoShapeType.msoAutoShape || shape.Type == MsoShapeType.msoFreeform)
            {
                // 1. まず高さを固定したまま、見た目の幅から図形の幅を概算する
                if (cosTheta > 0.001)
                {
                    // First estimate: holding the height, invert visible width = w·cos + h·sin.
                    // Example: 30° rotation, height 50, target 200 gives (200 − 25) / 0.866 ≈
                    // 202.1. The cosTheta guard skips this near 90°, where the division would blow
                    // up.
                    double estWidth1D = (targetWidth - (shape.Height * sinTheta)) / cosTheta;
                    // A non-positive estimate (target narrower than h·sin alone) is not applied,
                    // and the search starts from the current width.
                    if (estWidth1D > 0) shape.Width = (float)estWidth1D;
                }

                // 2. 2.2法（見た目の幅による二分探索）
                bool success = false;
                // lowW and highW bracket visible widths, not Width property values. Each step maps
                // the midpoint back through the formula.
                double lowW = 0.0;
                // Kept as the upper bracket if reading the slide width throws, which the empty
                // catch absorbs.
                double highW = 9999.0; // 初期探索値
                try
                {
                    // スライド幅から探索範囲の上限を取得（余裕を持たせる）
                    highW = (double)(shape.Application.ActivePresentation.PageSetup.SlideWidth * 2);
                }
                catch { }

                // Measured after the estimate. A match within 0.001 skips the search. Otherwise
                // the measurement replaces whichever bracket end it lies beyond.
                double B1 = GeometryHelper.GetVisualBounds(shape).Width;

                if (Math.Abs(B1 - targetWidth) < 0.001)
                {
                    success = true;
                }
                else if (B1 > targetWidth)
                {
                    highW = B1;
                }
                else
                {
                    lowW = B1;
                }

                // 見た目の幅が目標に一致するまで探索範囲を半分に絞る
                for (int count = 0; count < 100 && !success; count++)
                {
                    // 探索範囲の中央の見た目の幅から仮の幅を逆算して設定
                    if (cosTheta > 0.001)
                    {
                        // Converts the bracket midpoint from a visible width to a Width value
                        // using the current height. Example: low 180, high 220, height 50, 30°
                        // gives (200 − 25) / 0.866.
                        double vStart = ((lowW + highW) / 2.0) - (shape.Height * sinTheta);
                        double testWidth = vStart / cosTheta;
                        // A non-positive test width leaves Width unchanged for this step, but the
                        // bracket is still narrowed by the measurement below.
                        if (testWidth > 0) shape.Width = (float)testWidth;
                    }

                    // Measuring after each change lets the search converge on the bounds
                    // GetVisualBounds reports, not just on the formula.
                    double currentBw = GeometryHelper.GetVisualBounds(shape).Width;

                    if (Math.Abs(currentBw - targetWidth) < 0.001)
                    {
                        success = true;
                    }
                    else if (currentBw > targetWidth)
                    {
                        // Too wide, so the upper bound drops to the midpoint. After at most 100
                        // halvings without a 0.001 match, the last test width simply stays.
                        highW = (lowW + highW) / 2.0;
                    }
                    else
                    {
                        lowW = (lowW + highW) / 2.0;
                    }
                }
            }
            else
            {
                // 線や図（線とみなす）
                if (cosTheta > 0.001)
                {
                    // Shapes that are neither autoshapes nor freeforms get only this one-step
                    // estimate, with no search.
                    double estWidth1D = (targetWidth - (shape.Height * sinTheta)) / cosTheta;
                    if (estWidth1D > 0) shape.Width = (float)estWidth1D;
                }
            }

            // The minimum gives the left edge whatever order left and right were passed in.
            double finalLeft = Math.Min(left, right);

            // Placed after the resize, because changing the size of a rotated shape moves its
            // visible box. Positioning first would let the resize shift the edge again.
            GeometryHelper.SetVisualLeft(shape, finalLeft);
        }

        /// <summary>
        /// 図形の見た目のバウンディングボックスから、回転後の見た目の上辺と下辺が指定位置になるようにリサイズする（2.2法採用）
        /// </summary>
        private static void SetVisualHeight(Shape shape, double top, double bottom)
        {
            // Mirrors SetVisualWidth on the vertical axis, with the absolute value making the
            // order of top and bottom irrelevant.
            double targetHeight = Math.Abs(bottom - top);
            double currentRotation = shape.Rotation;
            double angleRad = currentRotation * (Math.PI / 180.0);

            double sinTheta = Math.Abs(Math.Sin(angleRad));
            double cosTheta = Math.Abs(Math.Cos(angleRad));

            if (Math.Abs(currentRotation) < 0.0001 || Math.Abs(currentRotation - 180.0) < 0.0001)
            {
                // At 0 or 180 degrees the visible height is the Height property.
                shape.Height = (float)targetHeight;
            }
            else if (Math.Abs(currentRotation - 90.0) < 0.0001 || Math.Abs(currentRotation - 270.0) < 0.0001)
            {
                // At 90 or 270 degrees the visible height comes from the Width property.
                shape.Width = (float)targetHeight;
            }
            else if (shape.Type == MsoShapeType.msoAutoShape || shape.Type == MsoShapeType.msoFreeform)
            {
                // 1. まず幅を固定したまま、見た目の高さから図形の高さを概算する
                if (cosTheta > 0.001)
                {
                    // Inverts visible height = h·cos + w·sin with the width held. Example: 30°,
                    // width 80, target 120 gives (120 − 40) / 0.866 ≈ 92.4.
                    double estHeight1D = (targetHeight - (shape.Width * sinTheta)) / cosTheta;
                    if (estHeight1D > 0) shape.Height = (float)estHeight1D;
                }

                bool success = false;
                double lowH = 0.0;
                double highH = 9999.0;
                try
                {
                    // The upper bracket is twice the slide height. It stays 9999 if this read
                    // throws.
                    highH = (double)(shape.Application.ActivePresentation.PageSetup.SlideHeight * 2);
                }
                catch { }

                // A measured height within 0.001 of the target ends the work here. Otherwise it
                // sets one bracket end.
                double B1 = GeometryHelper.GetVisualBounds(shape).Height;

                if (Math.Abs(B1 - targetHeight) < 0.001)
                {
                    success = true;
                }
                else if (B1 > targetHeight)
                {
                    highH = B1;
                }
                else
                {
                    lowH = B1;
                }

                for (int count = 0; count < 100 && !success; count++)
                {
                    if (cosTheta > 0.001)
                    {
                        // Maps the midpoint visible height back to a Height value using the
                        // current width.
                        double vStart = ((lowH + highH) / 2.0) - (shape.Width * sinTheta);
                        double testHeight = vStart / cosTheta;
                        if (testHeight > 0) shape.Height = (float)testHeight;
                    }

                    // Measured after each trial so the bracket follows the reported bounds.
                    double currentBh = GeometryHelper.GetVisualBounds(shape).Height;

                    if (Math.Abs(currentBh - targetHeight) < 0.001)
                    {
                        success = true;
                    }
                    else if (currentBh > targetHeight)
                    {
                        // Too tall, so the upper bound halves toward the lower. Up to 100 steps,
                        // stopping at a 0.001 match.
                        highH = (lowH + highH) / 2.0;
                    }
                    else
                    {
                        lowH = (lowH + highH) / 2.0;
                    }
                }
            }
            else
            {
                // 線や図
                if (cosTheta > 0.001)
                {
                    // Lines and other non-autoshape types get only the single estimate step.
                    double estHeight1D = (targetHeight - (shape.Width * sinTheta)) / cosTheta;
                    if (estHeight1D > 0) shape.Height = (float)estHeight1D;
                }
            }

            // The smaller coordinate is the visible top whatever order the pair came in.
            double finalTop = Math.Min(top, bottom);
            // Set last, so the resize above cannot move the top edge after it has been placed.
            GeometryHelper.SetVisualTop(shape, finalTop);
        }
    }
}
