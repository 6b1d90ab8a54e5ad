/*
 * Groups or ungroups the shapes selected in the active PowerPoint window. The two public grouping
 * commands pass GroupByCoordinate a selector that reads one edge of a shape's visual bounds and a
 * matcher that accepts shapes within 1 point of a reference value. GroupByCoordinate filters the
 * selection, clusters it in ascending order of that value, groups each cluster of two or more
 * shapes, and leaves the new groups selected. UngroupAll first records the leaf shapes under the
 * selection, then ungroups one nesting level per pass and reselects those recorded leaves. Each
 * command starts its own undo entry, swallows any exception, and releases the Shape references it
 * collects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
using Selection = Microsoft.Office.Interop.PowerPoint.Selection;
using AltShift_VSTO;

namespace WelbeLix.VSTO.Logic
{
    public static class GroupLogic
    {
        /// <summary>
        /// The selection is fetched again on every access, so after Unselect, Select or Group calls
        /// it reflects the live state rather than the state at method entry.
        /// </summary>
        private static Selection Selection => Globals.ThisAddIn.Application.ActiveWindow.Selection;

        /// <summary>
        /// 水平组合：将上侧边界位置相同的对象组合在一起
        /// </summary>
        public static void HorizontallyGroup()
        {
            try
            {
                // Clusters by top edge: a shape joins a cluster when its visual top is within 1
                // point of the cluster's smallest top. For example, tops 100, 100.8 and 101.5 give
                // one group of the first two, because 1.5 is not below 1; the shape at 101.5 then
                // stands alone and stays ungrouped.
                GroupByCoordinate(
                    s => (float)GeometryHelper.GetVisualBounds(s).Top,
                    (s, val) => Math.Abs((float)GeometryHelper.GetVisualBounds(s).Top - val) < 1.0f
                );
            }
            catch (Exception)
            {
                // 忽略所有错误
            }
        }

        /// <summary>
        /// 垂直组合：将左侧边界位置相同的对象组合在一起
        /// </summary>
        public static void VerticallyGroup()
        {
            try
            {
                // Same clustering as HorizontallyGroup, applied to the left edge of the visual
                // bounds, so shapes whose left sides line up into a column become one group.
                GroupByCoordinate(
                    s => (float)GeometryHelper.GetVisualBounds(s).Left,
                    (s, val) => Math.Abs((float)GeometryHelper.GetVisualBounds(s).Left - val) < 1.0f
                );
            }
            catch (Exception)
            {
                // 忽略所有错误
            }
        }

        /// <summary>
        /// 取消组合组合对象：允许内部组合被取消掉
        /// </summary>
        public static void UngroupAll()
        {
            try
            {
                // Only a shape selection is acted on; any other selection type leaves the slide
                // untouched.
                if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

                // Starts a new undo entry before anything on the slide changes.
                Globals.ThisAddIn.Application.StartNewUndoEntry();

                // 步骤1：先递归收集所有叶子节点（普通对象，非组合）
                List<Shape> leafShapes = CollectLeafShapes(Selection.ShapeRange);

                // 步骤2：获取当前选中对象列表
                var currentSelection = new List<Shape>();
                // Takes a second, independent set of references to the top-level selection. The
                // ungroup loop consumes and releases these, while leafShapes is kept for
                // reselection at the end.
                ShapeRange currentRange = Selection.ShapeRange;
                for (int i = 1; i <= currentRange.Count; i++)
                {
                    Shape shape = null;
                    try
                    {
                        shape = currentRange[i];
                        currentSelection.Add(shape);
                    }
                    catch
                    {
                        // If reading an item fails, any reference already obtained is released and
                        // the item is skipped.
                        if (shape != null)
                            Marshal.ReleaseComObject(shape);
                    }
                }

                // 步骤3：递归展开所有组合对象
                while (currentSelection.Count > 0)
                {
                    // Each pass ungroups every group in the current list and collects the shapes
                    // Ungroup returns; non-group shapes yield nothing, so the loop ends once a
                    // pass meets no group. Example: for a group holding a rectangle and an inner
                    // group of two lines, the first two passes each ungroup one level and the
                    // third finds no group.
                    var newSelection = new List<Shape>();

                    foreach (Shape shape in currentSelection)
                    {
                        try
                        {
                            if (shape.Type == MsoShapeType.msoGroup)
                            {
                                // 展开组合
                                ShapeRange ungrouped = shape.Ungroup();
                                for (int i = 1; i <= ungrouped.Count; i++)
                                {
                                    try
                                    {
                                        newSelection.Add(ungrouped[i]);
                                    }
                                    catch
                                    {
                                        // 忽略
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // 忽略错误
                        }
                        finally
                        {
                            // Every shape handled in a pass is released here, group or not,
                            // because the next pass works only on the shapes returned by Ungroup.
                            Marshal.ReleaseComObject(shape);
                        }
                    }

                    // 使用新选中对象继续展开（处理可能的嵌套组合）
                    currentSelection = newSelection;
                }

                // 步骤4：重新选中收集到的叶子节点
                if (leafShapes.Count > 0)
                {
                    try
                    {
                        // Clears whatever remains selected after ungrouping before the recorded
                        // leaves are reselected.
                        Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();
                    }
                    catch { }

                    // 重新选中所有收集到的叶子节点
                    for (int i = 0; i < leafShapes.Count; i++)
                    {
                        // The first leaf replaces the selection (msoTrue) and each later leaf is
                        // added (msoFalse); a leaf that cannot be selected is skipped without
                        // stopping the rest.
                        try
                        {
                            // 对象已引用，直接选中（不匹配名称）
                            leafShapes[i].Select(i == 0 ? MsoTriState.msoTrue : MsoTriState.msoFalse);
                        }
                        catch
                        {
                            // 忽略
                        }
                    }

                    // 释放COM对象引用
                    foreach (Shape shape in leafShapes)
                    {
                        try
                        {
                            // These references came from CollectLeafShapes, which leaves their
                            // release to the caller.
                            Marshal.ReleaseComObject(shape);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
                // 忽略所有错误
            }
        }

        /// <summary>
        /// 递归收集所有叶子节点（非组合对象）
        /// 组合的组合也会被递归收集
        /// </summary>
        private static List<Shape> CollectLeafShapes(ShapeRange shapeRange)
        {
            // Returns leaves in breadth-first order: top-level non-group shapes first, then
            // children of top-level groups, then deeper levels. The caller must release each
            // returned Shape, while every group shape is released here once it has been traversed.
            var leafShapes = new List<Shape>();
            var queue = new Queue<Shape>();

            // 将所有根节点加入队列
            for (int i = 1; i <= shapeRange.Count; i++)
            {
                Shape shape = null;
                try
                {
                    shape = shapeRange[i];
                    // Groups go to the queue to be expanded; every other shape type, placeholders
                    // included, counts as a leaf.
                    if (shape.Type == MsoShapeType.msoGroup)
                    {
                        queue.Enqueue(shape);
                    }
                    else
                    {
                        leafShapes.Add(shape);
                    }
                }
                catch
                {
                    if (shape != null)
                        Marshal.ReleaseComObject(shape);
                }
            }

            // 广度优先遍历所有组合对象
            while (queue.Count > 0)
            {
                Shape current = queue.Dequeue();
                try
                {
                    // 获取组合的子项
                    GroupShapes groupItems = current.GroupItems;
                    // GroupItems is a 1-based COM collection whose count is read once, before the
                    // children are fetched by index.
                    int childCount = groupItems.Count;

                    for (int i = 1; i <= childCount; i++)
                    {
                        Shape child = null;
                        try
                        {
                            child = groupItems[i];

                            // A nested group is queued rather than recursed into, so nesting depth
                            // does not grow the call stack.
                            if (child.Type == MsoShapeType.msoGroup)
                            {
                                // 该子项本身也是组合，继续入队
                                queue.Enqueue(child);
                            }
                            else
                            {
                                // 叶子节点，添加到列表
                                leafShapes.Add(child);
                            }
                        }
                        catch
                        {
                            if (child != null)
                                Marshal.ReleaseComObject(child);
                        }
                    }
                    Marshal.ReleaseComObject(groupItems);
                }
                catch
                {
                    // 忽略
                }
                finally
                {
                    // The group itself is never returned, so its reference is released whether or
                    // not its children could be read.
                    Marshal.ReleaseComObject(current);
                }
            }

            return leafShapes;
        }

        /// <summary>
        /// Returns false for placeholders and for any shape whose Type cannot be read; every other
        /// type is treated as groupable.
        /// </summary>
        private static bool CanGroup(Shape s)
        {
            try
            {
                // 获取Shape的Type属性
                MsoShapeType type = s.Type;

                // 排除占位符
                if (type == MsoShapeType.msoPlaceholder)
                {
                    return false;
                }

                // 其他可以安全组合的类型
                return true;
            }
            catch
            {
                // 如果无法获取Type属性或发生其他错误，保守地返回false
                return false;
            }
        }

        /// <summary>
        /// valueSelector gives the coordinate a shape is clustered on, and valueMatcher decides
        /// whether a shape belongs to a cluster with a given reference value. Both may throw, which
        /// only drops the affected shape from that step.
        /// </summary>
        private static void GroupByCoordinate(Func<Shape, float> valueSelector, Func<Shape, float, bool> valueMatcher)
        {
            try
            {
                if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

                Globals.ThisAddIn.Application.StartNewUndoEntry();

                // 确保只选中能安全组合的适合组合的对象
                var safeShapes = new List<Shape>();
                ShapeRange currentSelection = Selection.ShapeRange;
                // Fewer than two selected shapes cannot form a group, so the method returns before
                // taking any Shape reference.
                if (currentSelection.Count < 2) return;

                for (int i = 1; i <= currentSelection.Count; i++)
                {
                    Shape shape = null;
                    try
                    {
                        shape = currentSelection[i];
                        // Shapes that fail CanGroup, or throw while being read, are released at
                        // once and take no further part.
                        if (CanGroup(shape))
                        {
                            safeShapes.Add(shape);
                        }
                        else
                        {
                            // 安全释放不适合组合的对象
                            Marshal.ReleaseComObject(shape);
                        }
                    }
                    catch
                    {
                        if (shape != null)
                            Marshal.ReleaseComObject(shape);
                    }
                }

                // 如果没有足够的对象进行组合，直接返回
                if (safeShapes.Count < 2) return;

                // Sorting ascending makes each target the smallest remaining value, so a cluster
                // effectively spans [target, target + 1). A shape whose value cannot be read sorts
                // as 0 and is skipped below if reading fails again.
                var sortedShapes = safeShapes.OrderBy(s =>
                {
                    try { return valueSelector(s); }
                    catch { return 0f; }
                }).ToList();

                // 清除选择
                try
                {
                    // Clears the user's selection; from here on, the selection serves only to feed
                    // Group.
                    Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();
                }
                catch { }

                // Shapes are tracked by Id, as ResizeLogic.IsSameShape does, since a copied shape
                // keeps its name.
                var processedShapeIds = new HashSet<int>();
                // Holds the group shapes created by Group, so they can be selected together and
                // released at the end.
                var groupedShapes = new List<Shape>();

                // 按目标属性值分组
                foreach (var targetShp in sortedShapes)
                {
                    try
                    {
                        // A shape already placed in a group is skipped, both as a target and as a
                        // candidate.
                        if (processedShapeIds.Contains(targetShp.Id)) continue;

                        float targetValue;
                        try
                        {
                            targetValue = valueSelector(targetShp);
                        }
                        catch
                        {
                            continue; // 跳过无法获取属性值的形状
                        }

                        // 找到属性值相同的形状
                        var toGroup = new List<Shape>();
                        // The target normally matches itself with a difference of 0, so a cluster
                        // that has nobody else has Count 1.
                        foreach (var shp in sortedShapes)
                        {
                            try
                            {
                                if (!processedShapeIds.Contains(shp.Id) &&
                                    valueMatcher(shp, targetValue))
                                {
                                    toGroup.Add(shp);
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        // Only clusters of two or more are grouped. A lone shape is not marked
                        // processed, but it cannot match any later target, since any value within
                        // 1 point of it would already have joined its cluster.
                        if (toGroup.Count > 1)
                        {
                            try
                            {
                                // 清除以前的选择
                                Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();
                            }
                            catch { }

                            // 选择形状准备组合
                            foreach (var shp in toGroup)
                            {
                                try
                                {
                                    shp.Select(MsoTriState.msoFalse); // Add to selection
                                    // A shape is marked processed only after it was actually
                                    // selected, so a shape that failed to select can still join a
                                    // later cluster.
                                    processedShapeIds.Add(shp.Id);
                                }
                                catch
                                {
                                    // 忽略选择错误
                                }
                            }

                            // 执行组合
                            try
                            {
                                // Groups exactly what is selected now, which is this cluster's
                                // successfully selected shapes.
                                Shape groupShape = Globals.ThisAddIn.Application.ActiveWindow.Selection.ShapeRange.Group();
                                groupedShapes.Add(groupShape);
                            }
                            catch
                            {
                                // 忽略组合错误
                            }
                        }
                    }
                    catch
                    {
                        // 忽略处理错误
                    }
                }

                // 选中所有新组合的对象
                if (groupedShapes.Count > 0)
                {
                    try
                    {
                        // 清除旧选择
                        Globals.ThisAddIn.Application.ActiveWindow.Selection.Unselect();
                    }
                    catch { }

                    // 第一个对象用Replace，其余用Add
                    for (int i = 0; i < groupedShapes.Count; i++)
                    {
                        try
                        {
                            // The first new group replaces the selection and the rest are added,
                            // so the groups created end up selected together.
                            groupedShapes[i].Select(i == 0 ? MsoTriState.msoTrue : MsoTriState.msoFalse);
                        }
                        catch
                        {
                            // 忽略选择错误
                        }
                    }
                }

                // 释放safeShapes和groupedShapes中的对象
                foreach (var shp in safeShapes)
                {
                    try
                    {
                        // Releases the references to every groupable shape taken from the
                        // selection, whether or not it ended up in a group.
                        Marshal.ReleaseComObject(shp);
                    }
                    catch { }
                }
                foreach (var shp in groupedShapes)
                {
                    try
                    {
                        Marshal.ReleaseComObject(shp);
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
                // 忽略所有错误
            }
        }
    }
}
