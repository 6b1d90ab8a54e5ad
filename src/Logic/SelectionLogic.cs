/*
 * Replaces or extends the current PowerPoint shape selection by edge position, line type, stacking
 * order or style. SelectNotLines, SelectOnlyLines and SelectExtremeObjects filter only the shapes
 * already selected: they read the ShapeRange, clear the selection, then add back the shapes that
 * qualify. The slide-wide commands compare every shape on the active slide against each selected
 * shape and add a slide shape as soon as one selected shape matches. IsSameShape compares by Id,
 * so each shape is skipped when compared with itself. These slide-wide commands copy the selected
 * shapes into a list that is released in a finally block, and release each slide shape after
 * comparing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using AltShift_VSTO;
using System.Runtime.InteropServices;

namespace WelbeLix.VSTO.Logic
{
    /// <summary>
    /// 图形选择逻辑类，封装AltShift_App.bas中的选择功能
    /// </summary>
    public static class SelectionLogic
    {
        /// <summary>
        /// The selection is fetched anew on each access, so it always reflects the live selection
        /// in the active window.
        /// </summary>
        private static Selection Selection => Globals.ThisAddIn.Application.ActiveWindow.Selection;

        /// <summary>
        /// Returns the slide shown in the active window's view. It returns null when the view has
        /// no readable Slide property or that property is not a Slide, and in that case the
        /// slide-wide commands return without change.
        /// </summary>
        private static Slide ActiveSlide
        {
            get
            {
                try
                {
                    dynamic view = Globals.ThisAddIn.Application.ActiveWindow.View;
                    return view.Slide as Slide;
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// 选中幻灯片中非线条的其他图形对象
        /// </summary>
        public static void SelectNotLines()
        {
            // Only a shape selection is filtered.
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            // The range is read before Unselect, so it still lists the originally selected shapes
            // while the selection is rebuilt from them.
            ShapeRange shapeRange = Selection.ShapeRange;
            int count = shapeRange.Count;
            Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();

            for (int i = 1; i <= count; i++)
            {
                Shape sh = shapeRange[i];
                // Each qualifying shape is added without replacing the selection; if none
                // qualifies, the selection ends up empty.
                if (!IsPureLine(sh))
                {
                    sh.Select(MsoTriState.msoFalse);
                }
            }
        }

        /// <summary>
        /// 选中幻灯片中纯线条的图形对象
        /// </summary>
        public static void SelectOnlyLines()
        {
            // Mirror of SelectNotLines: it keeps only the shapes IsPureLine accepts, that is, a
            // line or a group whose leaves are all lines.
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            ShapeRange shapeRange = Selection.ShapeRange;
            int count = shapeRange.Count;
            Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();

            for (int i = 1; i <= count; i++)
            {
                Shape sh = shapeRange[i];
                if (IsPureLine(sh))
                {
                    sh.Select(MsoTriState.msoFalse);
                }
            }
        }

        /// <summary>
        /// 判断是否为纯线条对象
        /// </summary>
        private static bool IsPureLine(Shape shape)
        {
            // 如果是直线类型，返回true
            if (shape.Type == MsoShapeType.msoLine)
                return true;

            // 如果是组合对象，检查组合中的所有子对象
            if (shape.Type == MsoShapeType.msoGroup)
            {
                // 使用 ShapeIterator 递归检查所有叶子节点（无论几层嵌套）
                foreach (Shape childShape in ShapeIterator.IterateLeafShapes(shape))
                {
                    // Returns false at the first leaf that is not a line, and the finally still
                    // releases that leaf. A group that yields no leaves counts as pure lines,
                    // because the loop never runs and the method reaches return true.
                    try
                    {
                        // 只要有一个子对象不是线条，整个组合就不是纯线条
                        if (childShape.Type != MsoShapeType.msoLine)
                            return false;
                    }
                    finally
                    {
                        // Each leaf from ShapeIterator is released after its Type is read, whether
                        // or not the check ended the search.
                        Marshal.ReleaseComObject(childShape);
                    }
                }
                // 所有叶子节点都是线条，返回true
                return true;
            }

            // 其他情况返回false
            return false;
        }

        /// <summary>
        /// 选中幻灯片中位置最靠左的图形对象
        /// </summary>
        public static void SelectLeftObjects()
        {
            // Leftmost means the smallest Left. Because of the 1-point tolerance in
            // SelectExtremeObjects, every shape whose left edge is within 1 point of that minimum
            // stays selected.
            SelectExtremeObjects(s => s.Left, (a, b) => a < b);
        }

        /// <summary>
        /// 选中幻灯片中位置最靠右的图形对象
        /// </summary>
        public static void SelectRightObjects()
        {
            // The right edge is Left + Width, and the largest value wins. For example, a shape at
            // Left 10 with Width 50 (right edge 60) and one at Left 20 with Width 39.5 (right edge
            // 59.5) both stay selected, since 59.5 is within 1 point of 60.
            SelectExtremeObjects(s => s.Left + s.Width, (a, b) => a > b);
        }

        /// <summary>
        /// 选中幻灯片中位置最靠上的图形对象
        /// </summary>
        public static void SelectTopObjects()
        {
            // Topmost means the smallest Top, within the same 1-point tolerance.
            SelectExtremeObjects(s => s.Top, (a, b) => a < b);
        }

        /// <summary>
        /// 选中幻灯片中位置最靠下的图形对象
        /// </summary>
        public static void SelectBottomObjects()
        {
            // The bottom edge is Top + Height, and the largest value wins.
            SelectExtremeObjects(s => s.Top + s.Height, (a, b) => a > b);
        }

        /// <summary>
        /// 通用方法：根据属性选择极值对象
        /// </summary>
        private static void SelectExtremeObjects(Func<Shape, float> valueSelector, Func<float, float, bool> isBetter)
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            ShapeRange shapeRange = Selection.ShapeRange;
            // An empty range leaves the selection unchanged.
            if (shapeRange.Count == 0) return;

            // 初始化为第一个对象
            float bestValue = valueSelector(shapeRange[1]);

            // 找到极值
            for (int i = 2; i <= shapeRange.Count; i++)
            {
                // isBetter is strict, so a tie keeps the earlier value; this does not change the
                // result, since the second pass selects by tolerance.
                float currentValue = valueSelector(shapeRange[i]);
                if (isBetter(currentValue, bestValue))
                {
                    bestValue = currentValue;
                }
            }

            // 重置选择
            Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();

            // 容差
            float tolerance = 1.0f;

            // In the second pass, every shape whose value lies within 1 point of the extreme is
            // added back. Values come from the shape's own Left, Top, Width and Height.
            for (int i = 1; i <= shapeRange.Count; i++)
            {
                float val = valueSelector(shapeRange[i]);
                if (Math.Abs(val - bestValue) < tolerance)
                {
                    // The shape is selected by index from the range captured before Unselect.
                    shapeRange[i].Select(MsoTriState.msoFalse);
                }
            }
        }

        // --- Same in Slide Logic ---

        public static void SelectSameLeftObjectsInSlide()
        {
            // Adds every slide shape whose left edge is within 1 point of any selected shape's
            // left edge. The existing selection is kept, because this path never calls Unselect.
            SelectSimilarPosInSlide(s => s.Left, (target, candidate) => Math.Abs(target - candidate) < 1.0f);
        }

        public static void SelectSameRightObjectsInSlide()
        {
            // The right edge is computed as Left + Width for both sides of the comparison.
            SelectSimilarPosInSlide(s => s.Left + s.Width, (target, candidate) => Math.Abs(target - candidate) < 1.0f); // Check Right
        }

        public static void SelectSameTopObjectsInSlide()
        {
            // Top-edge variant with the same 1-point tolerance.
            SelectSimilarPosInSlide(s => s.Top, (target, candidate) => Math.Abs(target - candidate) < 1.0f);
        }

        public static void SelectSameBottomObjectsInSlide()
        {
            // The bottom edge is computed as Top + Height.
            SelectSimilarPosInSlide(s => s.Top + s.Height, (target, candidate) => Math.Abs(target - candidate) < 1.0f); // Check Bottom
        }

        // --- Border/Directional "In Slide" Logic ---

        /// <summary>
        /// 选中左侧贴边的类似对象（下方方向）
        /// 条件：左边界相同 且 在目标对象下方（候选对象Top >= 目标对象Top）
        /// </summary>
        public static void SelectSameLeftObjectsInSlideBelow()
        {
            // The filter receives the selected shape first and the candidate second. For example,
            // with a selected shape at Left 50 and Top 100, a shape at Left 50.4 and Top 300 is
            // added, while one at Left 50 and Top 40 is not.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Left,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => candidateShp.Top >= targetShp.Top
            );
        }

        /// <summary>
        /// 选中左侧贴边的类似对象（上方方向）
        /// 条件：左边界相同 且 在目标对象上方（候选对象Bottom <= 目标对象Bottom）
        /// </summary>
        public static void SelectSameLeftObjectsInSlideAbove()
        {
            // Above means the candidate's bottom edge is at or above the selected shape's bottom
            // edge, so a taller candidate that starts higher can still qualify.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Left,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => (candidateShp.Top + candidateShp.Height) <= (targetShp.Top + targetShp.Height)
            );
        }

        /// <summary>
        /// 选中右侧贴边的类似对象（下方方向）
        /// 条件：右边界相同 且 在目标对象下方（候选对象Top >= 目标对象Top）
        /// </summary>
        public static void SelectSameRightObjectsInSlideBelow()
        {
            // Right-edge counterpart of the Below filter; an equal Top also passes, because the
            // comparison is >=.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Left + s.Width,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => candidateShp.Top >= targetShp.Top
            );
        }

        /// <summary>
        /// 选中右侧贴边的类似对象（上方方向）
        /// 条件：右边界相同 且 在目标对象上方（候选对象Bottom <= 目标对象Bottom）
        /// </summary>
        public static void SelectSameRightObjectsInSlideAbove()
        {
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Left + s.Width,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => (candidateShp.Top + candidateShp.Height) <= (targetShp.Top + targetShp.Height)
            );
        }

        /// <summary>
        /// 选中上侧贴边的类似对象（右边方向）
        /// 条件：上边界相同 且 在目标对象右边（候选对象Left >= 目标对象Left）
        /// </summary>
        public static void SelectSameTopObjectsInSlideRight()
        {
            // Matches along a row: top edges within 1 point, and the candidate's left edge at or
            // to the right of the selected shape's left edge.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Top,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => candidateShp.Left >= targetShp.Left
            );
        }

        /// <summary>
        /// 选中上侧贴边的类似对象（左边方向）
        /// 条件：上边界相同 且 在目标对象左边（候选对象Right <= 目标对象Right）
        /// </summary>
        public static void SelectSameTopObjectsInSlideLeft()
        {
            // Leftward is judged by right edges: the candidate's Left + Width must not exceed the
            // selected shape's.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Top,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => (candidateShp.Left + candidateShp.Width) <= (targetShp.Left + targetShp.Width)
            );
        }

        /// <summary>
        /// 选中下侧贴边的类似对象（右边方向）
        /// 条件：下边界相同 且 在目标对象右边（候选对象Left >= 目标对象Left）
        /// </summary>
        public static void SelectSameBottomObjectsInSlideRight()
        {
            // Bottom edges aligned, with the candidate starting at or to the right of the selected
            // shape's left edge.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Top + s.Height,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => candidateShp.Left >= targetShp.Left
            );
        }

        /// <summary>
        /// 选中下侧贴边的类似对象（左边方向）
        /// 条件：下边界相同 且 在目标对象左边（候选对象Right <= 目标对象Right）
        /// </summary>
        public static void SelectSameBottomObjectsInSlideLeft()
        {
            // Bottom edges aligned, with the candidate's right edge at or left of the selected
            // shape's right edge.
            SelectSimilarPosInSlideWithFilter(
                propSelector: s => s.Top + s.Height,
                valueComparator: (t, c) => Math.Abs(t - c) < 1.0f,
                shapeFilter: (targetShp, candidateShp) => (candidateShp.Left + candidateShp.Width) <= (targetShp.Left + targetShp.Width)
            );
        }

        /// <summary>
        /// 选中被遮挡的图形
        /// 条件：幻灯片层级在选中对象之后 且 图形完全位于选中对象的边界之内
        /// </summary>
        public static void SelectBehindObjectsInSlide()
        {
            // Needs both a shape selection and a slide view; otherwise the method returns without
            // change.
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            ShapeRange currentSelection = Selection.ShapeRange;
            Slide slide = ActiveSlide;
            if (slide == null) return;

            // 保存当前选中对象列表
            var slideSelectedObjects = new List<Shape>();
            // References are copied into a list because the selection is cleared below while each
            // selected shape is still compared many times; the list is released in the outer
            // finally.
            foreach (Shape shape in currentSelection)
            {
                slideSelectedObjects.Add(shape);
            }

            try
            {
                // Unlike the other slide-wide commands, this one clears the selection first, so
                // only the covered shapes end up selected and the originals are dropped.
                Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();

                // 遍历幻灯片上的每个对象
                foreach (Shape slideShp in slide.Shapes)
                {
                    try
                    {
                        // 遍历当前选中的对象
                        foreach (Shape selectedShp in slideSelectedObjects)
                        {
                            // 跳过自身
                            if (IsSameShape(slideShp, selectedShp))
                                continue;

                            // 检查：幻灯片对象的Z轴序号小于选中对象（层级更靠后）
                            if (slideShp.ZOrderPosition < selectedShp.ZOrderPosition)
                            {
                                // 取两者的边界
                                float selectedLeft = selectedShp.Left;
                                // This branch is reached only when the slide shape has a lower
                                // ZOrderPosition and therefore sits behind the selected shape; the
                                // bounds used are each shape's Left/Top plus Width/Height.
                                float selectedRight = selectedShp.Left + selectedShp.Width;
                                float selectedTop = selectedShp.Top;
                                float selectedBottom = selectedShp.Top + selectedShp.Height;

                                float slideLeft = slideShp.Left;
                                float slideRight = slideShp.Left + slideShp.Width;
                                float slideTop = slideShp.Top;
                                float slideBottom = slideShp.Top + slideShp.Height;

                                // 判断是否完全位于选中对象范围内
                                bool horizontalMatch = slideLeft >= selectedLeft && slideRight <= selectedRight;
                                bool verticalMatch = slideTop >= selectedTop && slideBottom <= selectedBottom;

                                // Containment is inclusive. For example, a selected shape at 0,0
                                // sized 100×100 covers a shape at 10,10 sized 50×50, which is
                                // added when its ZOrderPosition is lower.
                                if (horizontalMatch && verticalMatch)
                                {
                                    slideShp.Select(MsoTriState.msoFalse); // 不替换选择
                                    // One covering selected shape is enough; breaking out avoids
                                    // comparing this slide shape with the remaining selected
                                    // shapes.
                                    break; // 找到一个满足条件的选中对象就跳出
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Each enumerated slide shape is released once all selected shapes have
                        // been compared with it, including when the comparison throws.
                        Marshal.ReleaseComObject(slideShp);
                    }
                }
            }
            finally
            {
                // 释放保存的选中对象
                foreach (Shape shape in slideSelectedObjects)
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 通用方法：寻找与选中对象在给定属性上相似的对象
        /// </summary>
        private static void SelectSimilarPosInSlide(Func<Shape, float> propSelector, Func<float, float, bool> comparator)
        {
            // Passes a filter that accepts every pair, so only the property comparison decides.
            SelectSimilarPosInSlideWithFilter(propSelector, comparator, (targetShp, candidateShp) => true);
        }

        /// <summary>
        /// 通用方法：寻找与选中对象在给定属性上相似的对象，可加入额外的图形筛选条件
        /// </summary>
        /// <param name="propSelector">属性选择器（如取左边界、右边界等）</param>
        /// <param name="valueComparator">属性值比较器（如判断是否相等）</param>
        /// <param name="shapeFilter">图形对象筛选器（如判断位置关系等）</param>
        private static void SelectSimilarPosInSlideWithFilter(
            Func<Shape, float> propSelector,
            Func<float, float, bool> valueComparator,
            Func<Shape, Shape, bool> shapeFilter)
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            ShapeRange sourceRange = Selection.ShapeRange;
            Slide slide = ActiveSlide;
            if (slide == null) return;

            // 保存当前选中的对象列表
            var selectedObjects = new List<Shape>();
            // The selection is copied into a list so the shapes can be compared repeatedly while
            // Select calls change the live selection.
            foreach (Shape shape in sourceRange)
            {
                selectedObjects.Add(shape);
            }

            try
            {
                // 为了实现"添加"功能而不是"替换"，匹配的对象调用 Select(MsoTriState.msoFalse)

                // 遍历幻灯片上的每一个对象
                foreach (Shape shp in slide.Shapes)
                {
                    try
                    {
                        // 遍历我们选中的所有对象
                        foreach (Shape selectedShp in selectedObjects)
                        {
                            // 跳过自身（按 Id 比较）
                            if (IsSameShape(shp, selectedShp)) continue;

                            // 获取属性值比较
                            float selProp = propSelector(selectedShp);
                            // Both values are recomputed for each pair, and valueComparator
                            // receives the selected shape's value first and the candidate's value
                            // second.
                            float shpProp = propSelector(shp);

                            // 值比较 && 筛选条件
                            if (valueComparator(selProp, shpProp) && shapeFilter(selectedShp, shp))
                            {
                                // 找到一个匹配，选中幻灯片上的对象
                                shp.Select(MsoTriState.msoFalse);
                                // Stops at the first matching selected shape, so the slide shape
                                // is added only once.
                                break; // 一个匹配即可跳出
                            }
                        }
                    }
                    finally
                    {
                        // The slide shape's reference is released even if a property read or
                        // Select throws.
                        Marshal.ReleaseComObject(shp);
                    }
                }
            }
            finally
            {
                // 释放列表中的COM对象引用
                foreach (Shape shape in selectedObjects)
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// 选中幻灯片中类似样式的图形对象
        /// 条件：类型相同 且 内部颜色相同 且 线条颜色相同
        /// </summary>
        public static void SelectSimilarObjectsInSlide()
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            ShapeRange currentSelection = Selection.ShapeRange;
            Slide slide = ActiveSlide;
            // Without a slide view there is nothing to scan, so the selection is left as is.
            if (slide == null) return;

            // 保存当前选中对象列表
            var slideSelectedObjects = new List<Shape>();
            foreach (Shape shape in currentSelection)
            {
                slideSelectedObjects.Add(shape);
            }

            try
            {
                // 这里没有清除之前的选择，而是作为"添加选择"的操作

                // 遍历幻灯片上的每个对象
                foreach (Shape slideShp in slide.Shapes)
                {
                    try
                    {
                        // 遍历当前选中的对象
                        foreach (Shape selectedShp in slideSelectedObjects)
                        {
                            // 跳过自身
                            if (IsSameShape(slideShp, selectedShp))
                                continue;

                            // 检查类型
                            if (slideShp.Type == selectedShp.Type)
                            {
                                // Colors are compared as the RGB values of the fill and line fore
                                // colors. If any of these reads throws for this pair, the pair is
                                // skipped and the next selected shape is tried.
                                try
                                {
                                    // 检查内部颜色
                                    bool fillMatch = slideShp.Fill.ForeColor.RGB == selectedShp.Fill.ForeColor.RGB;

                                    // 检查线条颜色
                                    bool lineMatch = slideShp.Line.ForeColor.RGB == selectedShp.Line.ForeColor.RGB;

                                    if (fillMatch && lineMatch)
                                    {
                                        slideShp.Select(MsoTriState.msoFalse); // 不替换选择
                                        // The first selected shape with the same type and colors
                                        // is enough to add this slide shape.
                                        break; // 找到一个满足条件的选中对象就跳出
                                    }
                                }
                                catch
                                {
                                    // 某些对象可能没有填充或线条属性，忽略错误
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Released after all comparisons, matching or not.
                        Marshal.ReleaseComObject(slideShp);
                    }
                }
            }
            finally
            {
                // 释放保存的选中对象
                foreach (Shape shape in slideSelectedObjects)
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
        }

        // Helper to safe check shape identity
        private static bool IsSameShape(Shape a, Shape b)
        {
            // Compares by Id; if Id cannot be read from either shape, it falls back to reference
            // equality of the two COM wrapper objects.
            try
            {
                // 使用 Id 属性比较
                return a.Id == b.Id;
            }
            catch
            {
                return a == b;
            }
        }
    }
}
