/*
 * Code-behind for the side bar view. It creates its own SideBarViewModel as the data context and
 * forwards the width reset to the add-in. It lets the user reorder color groups by dragging one
 * group header onto another. The drag packs the group view model under a "ColorGroup" format, and
 * the drop handler looks up both groups' positions and asks the view model to move the dragged
 * one. Every handler except DragOver swallows exceptions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AltShift_VSTO;

namespace WelbeLix.VSTO.UI.TaskPanes
{
    public partial class SideBarView : UserControl
    {
        public SideBarView()
        {
            InitializeComponent();
            // The view model loads its colors in its constructor, so the groups are built as soon
            // as the view exists.
            this.DataContext = new SideBarViewModel();
        }

        private void ResetWidth_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Globals.ThisAddIn.ResetSideBarWidth();
            }
            catch { }
        }

        /// <summary>グループヘッダーをドラッグ開始する（即ドラッグ）。</summary>
        private void GroupHeader_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (sender is System.Windows.FrameworkElement fe && fe.DataContext is ColorGroupViewModel vm)
                {
                    var data = new System.Windows.DataObject("ColorGroup", vm);
                    // DoDragDrop blocks until the drop ends; marking the event handled afterwards
                    // keeps the header from also treating the press as a click.
                    System.Windows.DragDrop.DoDragDrop(fe, data, System.Windows.DragDropEffects.Move);
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>他のグループにドロップ可能にする。</summary>
        private void GroupHeader_DragOver(object sender, DragEventArgs e)
        {
            // Move is offered for any data, so non-group drags also show a move cursor; Drop
            // filters them out.
            e.Effects = System.Windows.DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>ドロップ → モデル で順番変更する。</summary>
        private void GroupHeader_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("ColorGroup"))
                {
                    var draggedItem = e.Data.GetData("ColorGroup") as ColorGroupViewModel;
                    var targetItem = (sender as System.Windows.FrameworkElement)?.DataContext as ColorGroupViewModel;

                    // Dropping a group onto itself is ignored.
                    if (draggedItem != null && targetItem != null && draggedItem != targetItem)
                    {
                        if (this.DataContext is SideBarViewModel vm)
                        {
                            int oldIndex = vm.ColorGroups.IndexOf(draggedItem);
                            int newIndex = vm.ColorGroups.IndexOf(targetItem);
                            if (oldIndex >= 0 && newIndex >= 0)
                            {
                                // Example: dragging the group at index 3 onto index 0 moves it to
                                // the top and shifts the others down by one.
                                vm.MoveGroup(oldIndex, newIndex);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
