/*
 * Computes the axis-aligned box that a rotated PowerPoint shape covers on the slide, and moves
 * shapes so that an edge or the centre of that box lands on a given coordinate. GetVisualBounds
 * turns the shape's unrotated Left/Top/Width/Height and its Rotation into a VisualBounds value.
 * Each SetVisual* method reads that box once, takes the difference between the target and the
 * current edge or centre, and shifts only Left or Top by that amount through MoveX or MoveY. Size
 * and rotation are never touched, so the box keeps its dimensions and moves rigidly.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;

namespace WelbeLix.VSTO.Logic
{
    /// <summary>
    /// 回転後の見た目のバウンディングボックス（スライド座標、pt）
    /// </summary>
    public struct VisualBounds
    {
        public VisualBounds(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
        public double Right => Left + Width;
        public double Bottom => Top + Height;
        public double CenterX => Left + Width / 2.0;
        public double CenterY => Top + Height / 2.0;
    }

    public static class GeometryHelper
    {
        /// <summary>
        /// 図形の見た目（回転後）の外接矩形を返す。
        /// Left/Top/Width/Height の矩形を中心回りに Rotation 度回した軸平行の箱:
        /// 幅 w·|cos θ| + h·|sin θ|、高さ h·|cos θ| + w·|sin θ|。中心は回転しても変わらない。
        /// </summary>
        public static VisualBounds GetVisualBounds(Shape shape)
        {
            double w = shape.Width;
            double h = shape.Height;
            double angleRad = shape.Rotation * (Math.PI / 180.0);
            // Absolute values keep both extents positive in every quadrant: at 135° sin and cos
            // are both about 0.707 in size, so a 100 x 50 shape covers about 106 x 106.
            double sinTheta = Math.Abs(Math.Sin(angleRad));
            double cosTheta = Math.Abs(Math.Cos(angleRad));

            // Example: w = 100, h = 50 and Rotation = 90 give sin 1 and cos near 0, so visualW =
            // 50 and visualH = 100. With Left 0 and Top 0 the centre is (50, 25), and the box is
            // Left 25, Top -25.
            double visualW = w * cosTheta + h * sinTheta;
            double visualH = h * cosTheta + w * sinTheta;
            // The centre comes from the unrotated frame because the shape turns about that point.
            double centerX = shape.Left + w / 2.0;
            double centerY = shape.Top + h / 2.0;

            return new VisualBounds(centerX - visualW / 2.0, centerY - visualH / 2.0, visualW, visualH);
        }

        // 以下は Left または Top だけを動かし、見た目の辺・中心を指定位置に合わせる（サイズは変えない）

        public static void SetVisualLeft(Shape shape, double left)
        {
            // Moving Left moves the whole box by the same amount and leaves its size alone, so the
            // gap between the target and the current edge is exactly the shift needed. The Right
            // and centre versions below work the same way.
            MoveX(shape, left - GetVisualBounds(shape).Left);
        }

        public static void SetVisualRight(Shape shape, double right)
        {
            MoveX(shape, right - GetVisualBounds(shape).Right);
        }

        public static void SetVisualCenterX(Shape shape, double centerX)
        {
            MoveX(shape, centerX - GetVisualBounds(shape).CenterX);
        }

        public static void SetVisualTop(Shape shape, double top)
        {
            MoveY(shape, top - GetVisualBounds(shape).Top);
        }

        public static void SetVisualBottom(Shape shape, double bottom)
        {
            MoveY(shape, bottom - GetVisualBounds(shape).Bottom);
        }

        public static void SetVisualCenterY(Shape shape, double centerY)
        {
            MoveY(shape, centerY - GetVisualBounds(shape).CenterY);
        }

        private static void MoveX(Shape shape, double dx)
        {
            // Shape.Left holds a float, so the sum is narrowed and can land a fraction away from
            // the exact target.
            shape.Left = (float)(shape.Left + dx);
        }

        private static void MoveY(Shape shape, double dy)
        {
            shape.Top = (float)(shape.Top + dy);
        }
    }
}
