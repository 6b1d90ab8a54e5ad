/*
 * Supplies the side bar's color groups and the commands bound to its swatches. LoadColors gathers
 * basic, theme, standard and custom colors from ThemeColorHelper and settings into groups, then
 * orders them by the saved group order. MoveGroup reorders them and writes the new order back.
 * Custom colors live in settings as OLE integers; they are added through a picker dialog or
 * removed one by one, and settings and the custom group are updated together. The apply commands
 * color the current PowerPoint text selection or every leaf shape in the shape selection, using a
 * theme index with brightness when the swatch has one and plain RGB otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Linq;
using Microsoft.Office.Core;
using WelbeLix.VSTO.Models;
using WelbeLix.VSTO.Logic;
using System.Windows.Media;
using Microsoft.Office.Interop.PowerPoint;
using AltShift_VSTO;

namespace WelbeLix.VSTO.UI.TaskPanes
{
    /// <summary>
    /// One named run of swatches shown as a group; Items starts empty so a group can be filled with
    /// Add right away.
    /// </summary>
    public class ColorGroupViewModel
    {
        public string GroupName { get; set; }
        public ObservableCollection<ColorModel> Items { get; set; }
        public bool IsCustomGroup { get; set; }

        public ColorGroupViewModel()
        {
            Items = new ObservableCollection<ColorModel>();
        }
    }

    public class SideBarViewModel : INotifyPropertyChanged
    {
        private ColorModel _selectedCustomColor;
        /// <summary>
        /// Fallback target for removal when the command parameter isn't a ColorModel; cleared after
        /// each removal.
        /// </summary>
        public ColorModel SelectedCustomColor
        {
            get { return _selectedCustomColor; }
            set { _selectedCustomColor = value; OnPropertyChanged("SelectedCustomColor"); }
        }

        /// <summary>
        /// This class only changes the collection's contents and never reassigns it, so bound views
        /// keep one collection across reloads.
        /// </summary>
        public ObservableCollection<ColorGroupViewModel> ColorGroups { get; set; } = new ObservableCollection<ColorGroupViewModel>();
        /// <summary>
        /// Signature of the theme the current groups were built for; null until the first load.
        /// </summary>
        private string _lastThemeSignature;

        public SideBarViewModel()
        {
            // Any exception from loading is swallowed so construction never fails because of it.
            try { LoadColors(); } catch { }
        }

        /// <summary>
        /// Rebuilds every group from its sources unless the theme is unchanged, then applies the
        /// saved order.
        /// </summary>
        public void LoadColors()
        {
            try
            {
                // テーマ签名が変わっていなければ再生成しない（UI のちらつき防止）
                string currentSig = ThemeColorHelper.GetThemeSignature();
                // A null or empty signature never matches, so the groups are rebuilt in that case.
                // With an unchanged signature this returns at once, so custom colors changed
                // elsewhere in settings are not picked up by this call.
                if (!string.IsNullOrEmpty(currentSig) && currentSig == _lastThemeSignature)
                {
                    // テーマ変わらず → 何もしない
                    return;
                }
                // The signature is stored before the groups are built, so a later call with the
                // same signature returns early even if this build failed partway.
                _lastThemeSignature = currentSig;

                // Each section below has its own try block, so a failing source drops only its own
                // group and the rest still load.
                var allGroups = new List<ColorGroupViewModel>();

                // 1. Basic
                try
                {
                    var basicList = WelbeLix.VSTO.Logic.ThemeColorHelper.GetBasicColors();
                    var basicGroup = new ColorGroupViewModel { GroupName = "Basic Colors" };
                    foreach (var c in basicList)
                    {
                        basicGroup.Items.Add(c);
                    }
                    allGroups.Add(basicGroup);
                }
                catch { }

                // 2. Theme
                try
                {
                    var themeList = WelbeLix.VSTO.Logic.ThemeColorHelper.GetThemeColors();
                    var currentGroup = new ColorGroupViewModel();
                    // Theme colors arrive as one flat list in which separator entries end each
                    // group. Separators are never added as items, and a run with no colors
                    // produces no group.
                    foreach (var c in themeList)
                    {
                        if (c.IsSeparator)
                        {
                            if (currentGroup.Items.Count > 0)
                            {
                                allGroups.Add(currentGroup);
                            }
                            currentGroup = new ColorGroupViewModel();
                        }
                        else
                        {
                            if (currentGroup.Items.Count == 0)
                            {
                                // The group name is the first color's name before " (".
                                // Example: "アクセント 1 (+80%)" becomes "アクセント 1".
                                int cut = c.Name.IndexOf(" (");
                                currentGroup.GroupName = cut >= 0 ? c.Name.Substring(0, cut) : c.Name;
                            }
                            currentGroup.Items.Add(c);
                        }
                    }
                    // The last run has no trailing separator to close it, so it is added here.
                    if (currentGroup.Items.Count > 0)
                    {
                        allGroups.Add(currentGroup);
                    }
                }
                catch { }

                // 3. Standard
                try
                {
                    var stdList = WelbeLix.VSTO.Logic.ThemeColorHelper.GetStandardColors();
                    var group = new ColorGroupViewModel { GroupName = "Standard Colors" };
                    foreach (var c in stdList)
                    {
                        group.Items.Add(c);
                    }
                    allGroups.Add(group);
                }
                catch { }

                // 4. Custom
                try
                {
                    // The custom group is added even with no saved colors, so AddCustomColor and
                    // RemoveCustomColor can find it by name.
                    var customGroup = new ColorGroupViewModel { GroupName = "Custom Colors" };
                    if (Core.SettingsManager.Instance.CustomColors != null)
                    {
                        foreach (var ole in Core.SettingsManager.Instance.CustomColors)
                        {
                            // Settings hold custom colors as OLE integers; only R, G and B are
                            // copied, so the WPF color is fully opaque.
                            var drawingColor = System.Drawing.ColorTranslator.FromOle(ole);
                            var mediaColor = System.Windows.Media.Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B);
                            customGroup.Items.Add(new ColorModel
                            {
                                Name = "Custom",
                                Group = "Custom",
                                Color = mediaColor,
                                Brush = new System.Windows.Media.SolidColorBrush(mediaColor),
                                IsCustom = true
                            });
                        }
                    }
                    customGroup.IsCustomGroup = true; // Mark group as custom
                    allGroups.Add(customGroup);
                }
                catch { }

                // 群を反映する（設定保存済み順序で並び替える）
                ColorGroups.Clear();
                // ColorGroups is cleared and refilled in place, so bound views follow through the
                // collection's notifications. Saved names that match no group are skipped, and
                // each match is removed from allGroups so it is added only once.
                if (Core.SettingsManager.Instance.ColorGroupOrder != null
                    && Core.SettingsManager.Instance.ColorGroupOrder.Count > 0)
                {
                    // 保存済みの順序に従って並び替える
                    foreach (var name in Core.SettingsManager.Instance.ColorGroupOrder)
                    {
                        // Lookup is by GroupName. If two groups share a name, the first saved
                        // occurrence picks the first group and a repeated saved name picks the
                        // next one.
                        var found = allGroups.FirstOrDefault(g => g.GroupName == name);
                        if (found != null)
                        {
                            ColorGroups.Add(found);
                            allGroups.Remove(found);
                        }
                    }
                }
                // 保存済みに無かった新規グループ（ThemeColors 等）を末尾に追加する
                foreach (var group in allGroups)
                {
                    ColorGroups.Add(group);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>グループの順番を入れ替える（ドラッグ&ドロップ用）。</summary>
        public void MoveGroup(int oldIndex, int newIndex)
        {
            // Out-of-range indexes are ignored and nothing is saved.
            if (oldIndex < 0 || oldIndex >= ColorGroups.Count) return;
            if (newIndex < 0 || newIndex >= ColorGroups.Count) return;

            // After the move the full current name list replaces the saved order. Example: groups
            // A, B, C with Move(2, 0) become C, A, B, and that list is stored.
            ColorGroups.Move(oldIndex, newIndex);

            // 設定に順序を保存
            var order = new System.Collections.Generic.List<string>();
            foreach (var g in ColorGroups) order.Add(g.GroupName);
            Core.SettingsManager.Instance.ColorGroupOrder = order;
            Core.SettingsManager.Save();
        }

        private RelayCommand _addCustomColorCommand;
        public ICommand AddCustomColorCommand
        {
            get
            {
                // Each command is created on first read and reused afterwards.
                if (_addCustomColorCommand == null) _addCustomColorCommand = new RelayCommand((param) => AddCustomColor());
                return _addCustomColorCommand;
            }
        }

        private RelayCommand _removeCustomColorCommand;
        public ICommand RemoveCustomColorCommand
        {
            get
            {
                // Removal is enabled when the parameter is a ColorModel or a custom color is
                // selected.
                if (_removeCustomColorCommand == null) _removeCustomColorCommand = new RelayCommand((param) => RemoveCustomColor(param), param => (param is ColorModel) || (SelectedCustomColor != null));
                return _removeCustomColorCommand;
            }
        }

        private RelayCommand _applyFillColorCommand;
        public ICommand ApplyFillColorCommand
        {
            get
            {
                // The parameter is cast to ColorModel; anything else becomes null and ApplyColor
                // does nothing.
                if (_applyFillColorCommand == null) _applyFillColorCommand = new RelayCommand((param) => ApplyColor(param as ColorModel, "Fill"));
                return _applyFillColorCommand;
            }
        }

        private RelayCommand _applyOutlineColorCommand;
        public ICommand ApplyOutlineColorCommand
        {
            get
            {
                if (_applyOutlineColorCommand == null) _applyOutlineColorCommand = new RelayCommand((param) => ApplyColor(param as ColorModel, "Outline"));
                return _applyOutlineColorCommand;
            }
        }

        private RelayCommand _applyFontColorCommand;
        public ICommand ApplyFontColorCommand
        {
            get
            {
                if (_applyFontColorCommand == null) _applyFontColorCommand = new RelayCommand((param) => ApplyColor(param as ColorModel, "Font"));
                return _applyFontColorCommand;
            }
        }

        /// <summary>
        /// Opens the picker as a modal dialog seeded with the saved colors. On save it replaces the
        /// saved list with the picker's list and rebuilds the custom group's items from it.
        /// </summary>
        private void AddCustomColor()
        {
            var picker = new WelbeLix.VSTO.UI.Forms.ColorPickerWindow();
            // preserve previously saved custom colors in the native palette
            if (Core.SettingsManager.Instance.CustomColors == null) Core.SettingsManager.Instance.CustomColors = new System.Collections.Generic.List<int>();
            // The saved list is handed to the picker only when it has entries.
            if (Core.SettingsManager.Instance.CustomColors.Count > 0)
            {
                picker.SetExistingColors(Core.SettingsManager.Instance.CustomColors);
            }
            picker.ShowDialog();
            
            // When the picker closes without saving, neither settings nor the groups change.
            if (picker.IsSaved)
            {
                // Reload Custom Colors from saved OLE list
                Core.SettingsManager.Instance.CustomColors = picker.SavedOleColors;
                Core.SettingsManager.Save();

                // If no group is named "Custom Colors", settings are still saved but the side bar
                // shows the new colors only after a later rebuild by LoadColors.
                var customGroup = ColorGroups.FirstOrDefault(g => g.GroupName == "Custom Colors");
                if (customGroup != null)
                {
                    customGroup.Items.Clear();
                    foreach (var ole in picker.SavedOleColors)
                    {
                        var drawingColor = System.Drawing.ColorTranslator.FromOle(ole);
                        var mediaColor = System.Windows.Media.Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B);
                        customGroup.Items.Add(new ColorModel
                        {
                            Name = "Custom",
                            Group = "Custom",
                            Color = mediaColor,
                            Brush = new System.Windows.Media.SolidColorBrush(mediaColor),
                            IsCustom = true
                        });
                    }
                }
            }
        }

        private void RemoveCustomColor(object param)
        {
            // An explicit ColorModel parameter takes priority over SelectedCustomColor.
            var target = param as ColorModel ?? SelectedCustomColor;
            // Non-custom targets are ignored. The settings entry is matched by the OLE value
            // recomputed from the item's RGB, and List.Remove drops only the first equal entry.
            if (target == null || !target.IsCustom) return;
            // Compute OLE value (BGR) used by SettingsManager
            int ole = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(target.Color.A, target.Color.R, target.Color.G, target.Color.B));

            // Remove from settings
            Core.SettingsManager.Instance.CustomColors.Remove(ole);
            Core.SettingsManager.Save();

            // Remove from UI list
            var customGroup = ColorGroups.FirstOrDefault(g => g.GroupName == "Custom Colors");
            if (customGroup != null)
            {
                // ColorModel does not override equality, so Items.Remove matches only this exact
                // instance from the custom group.
                customGroup.Items.Remove(target);
            }

            // Clearing the selection raises PropertyChanged, so bindings to it update.
            SelectedCustomColor = null;
        }

        private void ApplyColor(ColorModel model, string type)
        {
            // A null model, which is also what a non-ColorModel parameter becomes, does nothing.
            if (model == null) return;

            try
            {
                // Any exception while reading the window or selection or applying colors ends in
                // the outer catch, so the command does nothing further.
                Microsoft.Office.Interop.PowerPoint.Selection sel = Globals.ThisAddIn.Application.ActiveWindow.Selection;

                // Only shape and text selections are handled; any other selection type leaves
                // everything unchanged.
                if (sel.Type == Microsoft.Office.Interop.PowerPoint.PpSelectionType.ppSelectionShapes ||
                    sel.Type == Microsoft.Office.Interop.PowerPoint.PpSelectionType.ppSelectionText)
                {
                    // 1. Editing text inside a shape
                    if (type == "Font" && sel.Type == Microsoft.Office.Interop.PowerPoint.PpSelectionType.ppSelectionText)
                    {
                        // Font on a text selection colors only the selected characters. With a
                        // shape selection, Font falls to the branch below and colors each shape's
                        // whole text.
                        var textRange = sel.TextRange;
                        ApplyToTextRange(textRange, model);
                    }
                    // 2. Shape Selection (Fill or Outline)
                    else
                    {
                        if (sel.ShapeRange.Count > 0)
                        {
                            // グループ内の図形も再帰的に取得する
                            var targetShapes = WelbeLix.VSTO.Logic.ShapeIterator.IterateLeafShapes(sel.ShapeRange);
                            // Leaf shapes are used so shapes inside groups are colored one by one.
                            // Each is applied in its own try, so one shape that rejects the format
                            // doesn't stop the rest.
                            foreach (var targetShape in targetShapes)
                            {
                                try
                                {
                                    if (type == "Fill") ApplyToFill(targetShape.Fill, model);
                                    else if (type == "Outline") ApplyToLine(targetShape.Line, model);
                                    else if (type == "Font") ApplyToTextFrame(targetShape.TextFrame, model);
                                }
                                catch { }
                                finally
                                {
                                    // Each returned shape's COM reference is released after use,
                                    // whether or not applying succeeded.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(targetShape);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes the fill visible first so the color shows on shapes that had no fill, then sets
        /// either a theme reference or a fixed RGB.
        /// </summary>
        private void ApplyToFill(Microsoft.Office.Interop.PowerPoint.FillFormat fill, WelbeLix.VSTO.Models.ColorModel model)
        {
            fill.Visible = MsoTriState.msoTrue;
            // ThemeColorIndex 0 means the swatch has no theme color, so its RGB is applied
            // instead. Brightness is rounded to four decimals before the float cast; for example
            // 0.79999 becomes 0.8.
            if (model.ThemeColorIndex != 0)
            {
                fill.ForeColor.ObjectThemeColor = (Microsoft.Office.Core.MsoThemeColorIndex)model.ThemeColorIndex;
                fill.ForeColor.Brightness = (float)Math.Round(model.Brightness, 4);
            }
            else
            {
                // ToOle packs R, G and B into the integer PowerPoint expects and ignores alpha.
                fill.ForeColor.RGB = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(model.Color.A, model.Color.R, model.Color.G, model.Color.B));
            }
        }

        /// <summary>
        /// Same logic as ApplyToFill, applied to the outline: the line is made visible, then a
        /// theme or RGB color is set.
        /// </summary>
        private void ApplyToLine(Microsoft.Office.Interop.PowerPoint.LineFormat line, WelbeLix.VSTO.Models.ColorModel model)
        {
            line.Visible = MsoTriState.msoTrue;
            if (model.ThemeColorIndex != 0)
            {
                line.ForeColor.ObjectThemeColor = (Microsoft.Office.Core.MsoThemeColorIndex)model.ThemeColorIndex;
                line.ForeColor.Brightness = (float)Math.Round(model.Brightness, 4);
            }
            else
            {
                line.ForeColor.RGB = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(model.Color.A, model.Color.R, model.Color.G, model.Color.B));
            }
        }

        private void ApplyToTextRange(Microsoft.Office.Interop.PowerPoint.TextRange text, WelbeLix.VSTO.Models.ColorModel model)
        {
            if (model.ThemeColorIndex != 0)
            {
                // text.Font.Color is an RGBColor object, we can also use ObjectThemeColor on it
                text.Font.Color.ObjectThemeColor = (Microsoft.Office.Core.MsoThemeColorIndex)model.ThemeColorIndex;
                // Rounded the same way as for fills and lines.
                text.Font.Color.Brightness = (float)Math.Round(model.Brightness, 4);
            }
            else
            {
                text.Font.Color.RGB = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(model.Color.A, model.Color.R, model.Color.G, model.Color.B));
            }
        }

        private void ApplyToTextFrame(Microsoft.Office.Interop.PowerPoint.TextFrame frame, WelbeLix.VSTO.Models.ColorModel model)
        {
            // Shapes whose frame reports no text are skipped, so their font color is left as it
            // is.
            if (frame.HasText == MsoTriState.msoTrue)
            {
                ApplyToTextRange(frame.TextRange, model);
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only SelectedCustomColor raises this; ColorGroups relies on its own collection
        /// notifications.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }

    /// <summary>
    /// Wraps delegates as an ICommand; with no predicate the command can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            // A null execute action is rejected at construction, so Execute needs no null check.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF rechecks CanExecute on
        /// its own requery cycles rather than on an explicit raise.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
