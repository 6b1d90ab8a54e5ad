/*
 * Moves the selected shapes without resizing them, in one of two ways. The edge commands go
 * through MoveOthersToBasis, which reads the basis shape's visual bounds once and moves every
 * other shape to one of its edges or centres. The grid commands read the bounds of every shape
 * before moving any of them. They then cluster the tops into rows and the lefts into columns
 * through GridHelper and snap each shape to its nearest row and column, with the option of
 * spreading those positions evenly. Both paths open a new undo entry once there are at least two
 * shapes.
 */
using WelbeLix.VSTO.Core;
using AltShift_VSTO;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;

namespace WelbeLix.VSTO.Logic
{
    /// <summary>
    /// 整列系コマンド。図形は移動のみで、サイズは変えない。
    /// 位置はすべて回転後の見た目（GeometryHelper）で扱う。
    /// </summary>
    public static class AlignmentLogic
    {
        // ==========================================
        // 基準図形に揃える
        // ==========================================

        /// <summary>左に揃える</summary>
        public static void AlignLeft(ShapeRange shapes)
        {
            // The lambda receives each shape other than the basis, together with the basis bounds
            // read before anything moved.
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualLeft(s, b.Left));
        }

        /// <summary>右に揃える</summary>
        public static void AlignRight(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualRight(s, b.Right));
        }

        /// <summary>上に揃える</summary>
        public static void AlignTop(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualTop(s, b.Top));
        }

        /// <summary>下に揃える</summary>
        public static void AlignBottom(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualBottom(s, b.Bottom));
        }

        /// <summary>左右中央揃え</summary>
        public static void AlignHorizontalCenter(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualCenterX(s, b.CenterX));
        }

        /// <summary>上下中央揃え</summary>
        public static void AlignVerticalCenter(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualCenterY(s, b.CenterY));
        }

        /// <summary>左に合わせる：他の図形の右辺を基準図形の左辺へ</summary>
        public static void AlignRightToLeft(ShapeRange shapes)
        {
            // Puts each other shape just left of the basis, touching it: with a basis at visual
            // left 100, a shape 40 wide ends at visual left 60.
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualRight(s, b.Left));
        }

        /// <summary>右に合わせる：他の図形の左辺を基準図形の右辺へ</summary>
        public static void AlignLeftToRight(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualLeft(s, b.Right));
        }

        /// <summary>上に合わせる：他の図形の下辺を基準図形の上辺へ</summary>
        public static void AlignBottomToTop(ShapeRange shapes)
        {
            // With a basis at visual top 200, a shape 30 high ends with its visual top at 170,
            // sitting directly above the basis.
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualBottom(s, b.Top));
        }

        /// <summary>下に合わせる：他の図形の上辺を基準図形の下辺へ</summary>
        public static void AlignTopToBottom(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) => GeometryHelper.SetVisualTop(s, b.Bottom));
        }

        /// <summary>左上が揃う（左辺と上辺を基準図形に合わせる）</summary>
        public static void AlignCenterToUpperLeft(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) =>
            {
                GeometryHelper.SetVisualLeft(s, b.Left);
                GeometryHelper.SetVisualTop(s, b.Top);
            });
        }

        /// <summary>左と上下中央が揃う</summary>
        public static void AlignCenterToMiddleLeft(ShapeRange shapes)
        {
            MoveOthersToBasis(shapes, (s, b) =>
            {
                GeometryHelper.SetVisualLeft(s, b.Left);
                GeometryHelper.SetVisualCenterY(s, b.CenterY);
            });
        }

        // ==========================================
        // 行・列に揃える
        // ==========================================

        /// <summary>
        /// 異なるオブジェクトを特定の方向に跨るように揃える：
        /// 見た目の上辺・左辺を行・列にクラスタリングし、各図形を最寄りの行・列位置へ移動する
        /// </summary>
        public static void AlignChart(ShapeRange shapes)
        {
            // Passing false keeps each row and column at its cluster average.
            SnapToGrid(shapes, false);
        }

        /// <summary>
        /// グラフを等間隔で配置：AlignChart と同じ行・列を、先頭から末尾まで等間隔に並べ直す
        /// </summary>
        public static void AlignChartEqually(ShapeRange shapes)
        {
            // Passing true keeps the first and last row and column in place and spaces the ones
            // between them evenly.
            SnapToGrid(shapes, true);
        }

        // ==========================================
        // 共通ヘルパーメソッド
        // ==========================================

        /// <summary>
        /// 基準図形の見た目の境界を一度だけ読み、基準図形以外の各図形を move で動かす
        /// </summary>
        private static void MoveOthersToBasis(ShapeRange shapes, Action<Shape, VisualBounds> move)
        {
            // With fewer than two shapes there is nothing to align against, so the method returns
            // before opening an undo entry.
            if (shapes == null || shapes.Count < 2) return;
            // Opened before the first move so the whole command undoes as one step. It is still
            // opened when the basis lookup below returns null.
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // AppState picks the basis from the range, and a null result ends the command with
            // nothing moved.
            Shape basisShape = AppState.Instance.GetBasisShape(shapes);
            if (basisShape == null) return;

            // Read once and reused for every shape, so each shape is measured against the same
            // basis edges.
            VisualBounds basis = GeometryHelper.GetVisualBounds(basisShape);

            // ShapeRange indexes start at 1, so the loop runs from 1 to Count.
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                // The basis is skipped by comparing shapes through ResizeLogic.IsSameShape rather
                // than by index.
                if (ResizeLogic.IsSameShape(shape, basisShape)) continue;
                move(shape, basis);
            }
        }

        /// <summary>
        /// Pairs a shape with the bounds that were read before any shape moved.
        /// </summary>
        private sealed class GridItem
        {
            public Shape Shape;
            public VisualBounds Bounds;
        }

        private static void SnapToGrid(ShapeRange shapes, bool equalSpacing)
        {
            if (shapes == null || shapes.Count < 2) return;
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 移動前にすべての見た目の境界を読んでおく
            var items = new List<GridItem>();
            // Reading every bound before moving anything keeps earlier moves from changing the
            // clustering of later shapes.
            for (int i = 1; i <= shapes.Count; i++)
            {
                Shape shape = shapes[i];
                items.Add(new GridItem { Shape = shape, Bounds = GeometryHelper.GetVisualBounds(shape) });
            }

            // 行は上辺、列は左辺でクラスタリング（最小間隔は高さ・幅の中央値の 1/4）。
            // ターゲットはクラスタ平均で、昇順に並ぶ。
            var (rowTargets, colTargets) = GridHelper.GetClusterTargets(
                items,
                x => x.Bounds.Top,
                x => x.Bounds.Left,
                x => x.Bounds.Height,
                x => x.Bounds.Width);

            // rowTargets stays the lookup list, and rowDest, which has the same length, gives
            // where each row actually goes. When spacing is off, both names refer to the same
            // array.
            double[] rowDest = equalSpacing ? SpreadEvenly(rowTargets) : rowTargets;
            double[] colDest = equalSpacing ? SpreadEvenly(colTargets) : colTargets;

            foreach (var item in items)
            {
                // A shape's row index comes from its own original top measured against rowTargets,
                // and that index then selects its destination in rowDest.
                int r = GridHelper.FindNearest(item.Bounds.Top, rowTargets);
                int c = GridHelper.FindNearest(item.Bounds.Left, colTargets);
                GeometryHelper.SetVisualTop(item.Shape, rowDest[r]);
                // Top and left are set separately, so each shape lands in its grid cell with its
                // size unchanged.
                GeometryHelper.SetVisualLeft(item.Shape, colDest[c]);
            }
        }

        /// <summary>
        /// 先頭と末尾を保ったまま、間の位置を等間隔にする
        /// </summary>
        private static double[] SpreadEvenly(double[] targets)
        {
            int n = targets.Length;
            // Two or fewer targets are returned unchanged, since their ends are the only positions
            // they have.
            if (n < 3) return targets;

            double first = targets[0];
            // Because n is at least 3 here, the divisor is never zero. For example, targets 10, 25
            // and 70 give a step of (70 − 10) / 2 = 30, so the result is 10, 40 and 70, and the
            // middle row moves from 25 to 40.
            double step = (targets[n - 1] - first) / (n - 1);
            var result = new double[n];
            for (int i = 0; i < n; i++)
                result[i] = first + step * i;
            return result;
        }
    }
}
