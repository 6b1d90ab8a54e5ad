/*
 * Runs a WPF settings dialog that copies the values held by SettingsManager.Instance into form
 * controls, lets the user edit them, and writes them back only when Save is clicked. Lengths shown
 * in centimetres are stored in points, so loading divides by PointsPerCm and saving multiplies by
 * it. Body ranges and margin presets are edited in private working lists that replace the stored
 * lists on Save. Guard flags stop handlers from re-entering while one control updates another. A
 * window-level key hook records new keyboard shortcut combinations into rows that are copied back
 * to KeyboardShortcutManager when saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeLix.VSTO.Core;
using MessageBox = System.Windows.MessageBox;
using ListBox = System.Windows.Controls.ListBox;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace WelbeLix.VSTO.UI.Forms
{
    public partial class SettingsWindow : Window
    {
        /// <summary>インストール済みフォント名の一覧（System.Drawing から取得）</summary>
        private string[] installedFonts;

        /// <summary>フォント名の絞り込み処理中の再入を防ぐフラグ</summary>
        private bool _isFontFiltering;

        /// <summary>矢印キーによるコンボボックス移動中のフィルタリングを抑止するフラグ</summary>
        private bool _isFontNavigating;

        /// <summary>RGB ⇔ 16進数同期処理中のイベント連鎖を防ぐフラグ</summary>
        private bool _isColorSyncing;

        /// <summary>
        /// Working copy of the stored body ranges. LoadSettings and Initialize_Click always leave
        /// at least one entry, and RemoveBodyRange_Click refuses to drop the last one, so index 0
        /// is always valid.
        /// </summary>
        private List<BodyRangeEntry> _workingBodyRanges;

        /// <summary>
        /// Set while code rebuilds or refills the body range list, combo or boxes, so the selection
        /// and name handlers skip the changes the code makes itself.
        /// </summary>
        private bool _suppressBodyRangeEvents;

        /// <summary>
        /// Working copy of the margin presets, kept non-empty in the same way as
        /// _workingBodyRanges. Value edits reach it through SaveCurrentMarginValues.
        /// </summary>
        private List<MarginEntry> _workingMargins;

        /// <summary>
        /// Margin counterpart of _suppressBodyRangeEvents. Checked by the list selection, name and
        /// value-focus handlers.
        /// </summary>
        private bool _suppressMarginEvents;

        /// <summary>
        /// Rows bound to the shortcut grid. Built from KeyboardShortcutManager in LoadShortcutsPage
        /// and copied back by Id in SaveShortcutsPage.
        /// </summary>
        private ObservableCollection<ShortcutRowData> _shortcutRows;

        /// <summary>
        /// Row waiting for a key combination. While it is non-null, OnPreviewKeyDown treats key
        /// presses as capture input. Null means no capture is active.
        /// </summary>
        private ShortcutRowData _capturingRow;

        /// <summary>
        /// Conversion factor between centimetres and points, read from SettingsManager.PointsPerCm
        /// when the window is created. Every cm box divides by it on load and multiplies by it on
        /// save.
        /// </summary>
        private float PointsPerCm = SettingsManager.PointsPerCm;

        /// <summary>
        /// The call order matters. Fonts must be loaded before the combo boxes get their items.
        /// Items must exist before LoadSettings can select values. Event handlers are attached
        /// last, so filling the boxes does not trigger sync cascades, and LoadSettings fills the
        /// hex boxes by calling SyncHexFromRgb directly.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            LoadInstalledFonts();
            InitializeComboBoxes();
            LoadSettings();
            InitializeEventHandlers();
        }

        /// <summary>RGB 入力値が正しければプレビュー色を更新する</summary>
        private void UpdateColorPreview(TextBox r, TextBox g, TextBox b, Border preview)
        {
            // Each channel must parse as an integer from 0 to 255. If any channel fails, the
            // preview keeps its previous colour rather than showing a partial one.
            if (preview == null) return;

            if (int.TryParse(r.Text, out int red) && red >= 0 && red <= 255
                && int.TryParse(g.Text, out int green) && green >= 0 && green <= 255
                && int.TryParse(b.Text, out int blue) && blue >= 0 && blue <= 255)
            {
                preview.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue));
            }
        }

        /// <summary>RGB 入力欄から16進数欄を更新する</summary>
        private void SyncHexFromRgb(TextBox r, TextBox g, TextBox b, TextBox hex, Border preview = null)
        {
            // Writing hex.Text raises hex's TextChanged, which calls SyncRgbFromHex. That call
            // would write the RGB boxes again, so the flag ends the loop on its first bounce.
            if (_isColorSyncing) return;
            _isColorSyncing = true;
            try
            {
                if (int.TryParse(r.Text, out int red) && red >= 0 && red <= 255
                    && int.TryParse(g.Text, out int green) && green >= 0 && green <= 255
                    && int.TryParse(b.Text, out int blue) && blue >= 0 && blue <= 255)
                {
                    // X2 gives two upper-case hex digits per channel. For example, R=255, G=128,
                    // B=0 becomes "FF8000". If any channel is invalid, the hex box is left as it
                    // was.
                    hex.Text = $"{red:X2}{green:X2}{blue:X2}";
                }
                UpdateColorPreview(r, g, b, preview);
            }
            finally
            {
                // The flag is reset in finally, so an exception in a nested TextChanged handler
                // cannot leave both sync directions disabled.
                _isColorSyncing = false;
            }
        }

        /// <summary>16進数欄から RGB 入力欄を更新する</summary>
        private void SyncRgbFromHex(TextBox r, TextBox g, TextBox b, TextBox hex, Border preview = null)
        {
            if (_isColorSyncing) return;
            _isColorSyncing = true;
            try
            {
                // A leading '#' is optional. Only exactly six hex digits are applied. For example,
                // "#1A2B3C" sets 26, 43 and 60, while a shorter string during typing, such as
                // "1A2B", leaves the RGB boxes unchanged.
                string value = hex.Text.TrimStart('#');
                if (value.Length == 6
                    && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out int red)
                    && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out int green)
                    && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out int blue))
                {
                    r.Text = red.ToString();
                    g.Text = green.ToString();
                    b.Text = blue.ToString();
                }
                // The preview is refreshed from the RGB boxes, so it shows the new colour when the
                // hex was valid and the old one otherwise.
                UpdateColorPreview(r, g, b, preview);
            }
            finally
            {
                _isColorSyncing = false;
            }
        }

        /// <summary>
        /// Links three RGB boxes and one hex box in both directions. An edit in any channel
        /// rewrites the hex, and a hex edit rewrites the channels, all guarded by _isColorSyncing.
        /// The handlers are lambdas with nothing stored to detach them, so this should be called
        /// once per group.
        /// </summary>
        private void RegisterRgbHexSync(TextBox r, TextBox g, TextBox b, TextBox hex, Border preview = null)
        {
            r.TextChanged += (s, e) => SyncHexFromRgb(r, g, b, hex, preview);
            g.TextChanged += (s, e) => SyncHexFromRgb(r, g, b, hex, preview);
            b.TextChanged += (s, e) => SyncHexFromRgb(r, g, b, hex, preview);
            hex.TextChanged += (s, e) => SyncRgbFromHex(r, g, b, hex, preview);
        }

        /// <summary>
        /// Fills installedFonts with the family names of all installed fonts, as reported by
        /// System.Drawing. The collection is disposed once the names are copied into the array.
        /// </summary>
        private void LoadInstalledFonts()
        {
            using (var collection = new InstalledFontCollection())
            {
                var names = new List<string>();
                foreach (var family in collection.Families)
                {
                    names.Add(family.Name);
                }
                installedFonts = names.ToArray();
            }
        }

        /// <summary>Enter キーでラジオボタンを選択する</summary>
        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter only ever sets IsChecked to true. Pressing it again on a checked radio button
            // changes nothing. Marking the event handled stops Enter from reaching other handlers.
            if (e.Key == Key.Enter)
            {
                (sender as RadioButton)?.SetCurrentValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, true);
                e.Handled = true;
            }
        }

        /// <summary>Enter キーでチェックボックスを切り替える</summary>
        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (sender is CheckBox checkBox)
                {
                    // A null (indeterminate) state counts as unchecked, so Enter moves it to
                    // checked.
                    checkBox.IsChecked = !checkBox.IsChecked.GetValueOrDefault();
                }
                e.Handled = true;
            }
        }

        /// <summary>矢印上下キーで閉じているドロップダウンを開く</summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down only open a closed drop-down. When the drop-down is already open, the
            // event is not handled, so the combo box moves between items as usual.
            if (!(sender is ComboBox combo)) return;

            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                if (!combo.IsDropDownOpen)
                {
                    combo.IsDropDownOpen = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>テキストボックスにフォーカスが入った時に全選択する</summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox)?.SelectAll();
        }

        /// <summary>
        /// When an unfocused text box is clicked, the click is swallowed and focus is set in code.
        /// The mouse press then cannot place the caret and undo the select-all that
        /// TextBox_GotFocus performs when it is attached. Clicks inside a box that already has
        /// focus behave normally.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox tb && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        /// <summary>フォント名入力欄での矢印上下キーでリスト項目を移動する</summary>
        private void FontComboBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // This runs in the tunnelling phase, before the combo box's own key handling. Marking
            // the event handled replaces the default movement with movement through the filtered
            // items only.
            if (!(sender is System.Windows.Controls.ComboBox combo)) return;

            // ドロップダウンリストが開いている状態でのみ動作
            if (!combo.IsDropDownOpen) return;

            if (e.Key != System.Windows.Input.Key.Down && e.Key != System.Windows.Input.Key.Up) return;

            // 現在のフィルタ済みリストを取得
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(combo.ItemsSource);
            if (view == null) return;

            // The default view of ItemsSource is the view FontComboBox_TextChanged filters, so
            // this list holds only the fonts that match the current text.
            var visibleItems = view.Cast<string>().ToList();
            if (visibleItems.Count == 0) return;

            string currentText = combo.Text;
            // If the typed text is not exactly one of the visible names, currentIndex is -1. Down
            // then goes to index 0 and Up goes to the last item.
            int currentIndex = visibleItems.IndexOf(currentText);

            int newIndex;
            if (e.Key == System.Windows.Input.Key.Down)
            {
                // The movement wraps around. With 5 visible items, Down from index 4 goes to 0,
                // and Up from index 0 goes to 4.
                newIndex = (currentIndex < visibleItems.Count - 1) ? currentIndex + 1 : 0;
            }
            else // Key.Up
            {
                newIndex = (currentIndex > 0) ? currentIndex - 1 : visibleItems.Count - 1;
            }

            string newItem = visibleItems[newIndex];
            // Setting SelectedItem and the text below raises TextChanged. This flag makes
            // FontComboBox_TextChanged skip it, so moving through the list does not narrow the
            // filter to the chosen name.
            _isFontNavigating = true;
            try
            {
                combo.SelectedItem = newItem;
                // テキスト入力欄も同期し、リストの選択位置が見えるようにする
                var textBox = combo.Template?.FindName("PART_EditableTextBox", combo) as System.Windows.Controls.TextBox;
                if (textBox != null)
                {
                    textBox.Text = newItem;
                    // A zero-length selection at the end leaves the caret after the name, so
                    // typing continues from there instead of replacing the whole name.
                    textBox.Select(newItem.Length, 0); // カーソルを末尾に
                }
            }
            finally
            {
                _isFontNavigating = false;
            }

            // フォーカスがコンボボックスの外れた場合に戻す
            var editableBox = combo.Template?.FindName("PART_EditableTextBox", combo) as System.Windows.Controls.TextBox;
            editableBox?.Focus();
            // Marked handled so the combo box's own Up/Down handling does not move the selection a
            // second time.
            e.Handled = true;
        }

        /// <summary>フォント名入力欄に文字を入力した時、その文字を含むフォント名を絞り込み、ドロップダウンが閉じている場合は開く</summary>
        private void FontComboBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // _isFontFiltering blocks re-entry from the text and drop-down changes made below.
            // _isFontNavigating blocks the text writes made by FontComboBox_PreviewKeyDown.
            if (_isFontFiltering || _isFontNavigating) return;
            if (!(sender is System.Windows.Controls.ComboBox combo)) return;

            // The editable text box inside the template holds the live typed text. If the template
            // does not provide one, the combo's Text is used instead.
            var textBox = combo.Template?.FindName("PART_EditableTextBox", combo) as System.Windows.Controls.TextBox;
            _isFontFiltering = true;
            try
            {
                // The early returns below still pass through the finally block, so
                // _isFontFiltering is always cleared.
                string text = textBox != null ? textBox.Text : combo.Text;
                
                // 確定アイテムと同じなら絞り込みはしない
                if (combo.SelectedItem is string selected && selected == text) return;

                // The filter is placed on the default view of the combo's own list.
                // InitializeComboBoxes gives each font combo a separate list copy, so filtering
                // one combo does not change the others.
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(combo.ItemsSource);
                if (view == null) return;

                if (string.IsNullOrEmpty(text))
                {
                    // An empty box removes the filter so that every installed font is listed
                    // again.
                    view.Filter = null;
                }
                else
                {
                    // 半角・全角スペースを除いて部分一致を確認
                    string key = text.Replace(" ", "").Replace("\u3000", "");
                    // The match is a case-insensitive substring test after removing half-width and
                    // full-width spaces from both strings. For example, typing "ab c" becomes
                    // "abc" and matches a name such as "X ABC Y".
                    view.Filter = obj =>
                    {
                        var s = obj as string;
                        if (s == null) return false;
                        var sKey = s.Replace(" ", "").Replace("\u3000", "");
                        return sKey.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
                    };
                }

                // IsEmpty is read after the filter is set, so it reflects the matches for the
                // current text.
                bool hasVisibleItems = !view.IsEmpty;

                // ドロップダウンが閉じていて候補があれば開き、候補がなければ閉じる
                if (!combo.IsDropDownOpen && hasVisibleItems && !string.IsNullOrEmpty(text))
                {
                    // The drop-down opens only for non-empty text. Clearing the box removes the
                    // filter but does not pop the list open.
                    combo.IsDropDownOpen = true;
                }
                else if (!hasVisibleItems)
                {
                    combo.IsDropDownOpen = false;
                }

                // カーソルを末尾に戻す
                if (textBox != null)
                {
                    // Moves the caret to the end of the typed text, so the next keystroke appends
                    // to it rather than replacing any selection made while the list changed.
                    textBox.Select(text.Length, 0);
                }
            }
            finally
            {
                _isFontFiltering = false;
            }
        }

        /// <summary>
        /// Fills every combo box with its items. It must run after LoadInstalledFonts and before
        /// LoadSettings, because LoadSettings selects stored strings by matching them against these
        /// items.
        /// </summary>
        private void InitializeComboBoxes()
        {
            var fontCombos = new[] { cmbShaftFont, cmbStickyFont, cmbChartFont, cmbTAFont, cmbFavFontJp, cmbFavFontEn };

            // installedFonts is set by LoadInstalledFonts in the constructor. If it is null, the
            // font combos get no items but still receive the filter and key handlers.
            if (installedFonts != null)
            {
                foreach (var combo in fontCombos)
                {
                    // Each combo gets its own List copy. WPF keys the default collection view on
                    // the collection instance, so a shared list would share one filter across all
                    // six combos.
                    combo.ItemsSource = new List<string>(installedFonts);
                }
            }

            foreach (var combo in fontCombos)
            {
                // TextChanged is raised by the inner editable text box and bubbles up. AddHandler
                // on the combo catches it, because ComboBox has no TextChanged event of its own.
                combo.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler(FontComboBox_TextChanged));
                combo.PreviewKeyDown += FontComboBox_PreviewKeyDown;
            }

            // These strings are both the items shown and the values saved. Save_Click stores the
            // combo's Text, and LoadSettings selects an item by equal string, so the stored
            // alignment values must match these strings exactly.
            var alignH = new[] { "左揃え", "左右中央揃え", "右揃え" };
            var alignV = new[] { "上揃え", "上下中央揃え", "下揃え" };
            cmbShaftAlignH.ItemsSource = alignH;
            cmbShaftAlignV.ItemsSource = alignV;
            cmbStickyAlignH.ItemsSource = alignH;
            cmbStickyAlignV.ItemsSource = alignV;
            cmbChartAlignH.ItemsSource = alignH;
            cmbChartAlignV.ItemsSource = alignV;
            cmbTAAlignH.ItemsSource = alignH;
            cmbTAAlignV.ItemsSource = alignV;

            var bodyH = new[] { "左端", "左右中央", "右端" };
            cmbShaftPosLB.ItemsSource = bodyH;
            cmbDashPosLB.ItemsSource = bodyH;
            cmbTAPosLB.ItemsSource = bodyH;

            var bodyV = new[] { "上端", "上下中央", "下端" };
            cmbShaftPosTB.ItemsSource = bodyV;
            cmbDashPosTB.ItemsSource = bodyV;
            cmbTAPosTB.ItemsSource = bodyV;

            // The sticky-note bullet flag is shown as one of these two strings. LoadSettings maps
            // true to "あり", and Save_Click turns only "あり" back into true.
            cmbStickyBullet.ItemsSource = new[] { "あり", "なし" };
        }

        /// <summary>
        /// Copies every stored setting into its control. Assigning a string to SelectedItem only
        /// selects an item equal to it. A font name or alignment string not in the list leaves the
        /// combo unselected, and Save_Click then reads the combo's Text as it stands.
        /// </summary>
        private void LoadSettings()
        {
            var settings = SettingsManager.Instance;

            // シャフト
            var shaft = settings.Shaft;
            cmbShaftFont.SelectedItem = shaft.Font_Name;
            chkShaftFontAuto.IsChecked = shaft.Font_Name_Auto;
            cmbShaftFont.IsEnabled = !shaft.Font_Name_Auto;
            txtShaftFontSize.Text = shaft.Font_Size.ToString();
            txtShaftFontR.Text = shaft.Font_Color_R.ToString();
            txtShaftFontG.Text = shaft.Font_Color_G.ToString();
            txtShaftFontB.Text = shaft.Font_Color_B.ToString();
            chkShaftFillNone.IsChecked = shaft.Fill_Color_None;
            txtShaftFillR.Text = shaft.Fill_Color_R.ToString();
            txtShaftFillG.Text = shaft.Fill_Color_G.ToString();
            txtShaftFillB.Text = shaft.Fill_Color_B.ToString();
            txtShaftFillR.IsEnabled = !shaft.Fill_Color_None;
            txtShaftFillG.IsEnabled = !shaft.Fill_Color_None;
            txtShaftFillB.IsEnabled = !shaft.Fill_Color_None;
            cmbShaftAlignH.SelectedItem = shaft.Alignment_Horizontal;
            cmbShaftAlignV.SelectedItem = shaft.Alignment_Vertical;
            txtShaftMarginL.Text = shaft.Margin_Left.ToString();
            txtShaftMarginR.Text = shaft.Margin_Right.ToString();
            txtShaftMarginT.Text = shaft.Margin_Top.ToString();
            txtShaftMarginB.Text = shaft.Margin_Bottom.ToString();
            txtShaftUlR.Text = shaft.Underline_Color_R.ToString();
            txtShaftUlG.Text = shaft.Underline_Color_G.ToString();
            txtShaftUlB.Text = shaft.Underline_Color_B.ToString();
            // Thickness items are matched by their text in "0.##" form. A stored 0.75 matches
            // "0.75", and 1.0 matches "1". If no item matches, the previous selection stays.
            SelectComboByContent(cmbShaftUlThick, shaft.Underline_Thickness.ToString("0.##"));
            // Stored lengths are in points and shown in centimetres with at most two decimals. For
            // example, a value of 1.2345 cm shows as "1.23", and 2.0 shows as "2".
            txtShaftHeight.Text = (shaft.Height / PointsPerCm).ToString("0.##");
            txtShaftWidth.Text = (shaft.Width / PointsPerCm).ToString("0.##");
            // The two radio buttons get opposite values, so exactly one of "fixed position" and
            // "relative to body" starts checked for each axis.
            rdoShaftPosLF.IsChecked = shaft.DisplayPosition_Left_Flag;
            rdoShaftPosLB.IsChecked = !shaft.DisplayPosition_Left_Flag;
            txtShaftPosL.Text = (shaft.DisplayPosition_Left / PointsPerCm).ToString("0.##");
            cmbShaftPosLB.SelectedItem = shaft.DisplayPosition_Body_Horizontal;
            rdoShaftPosTF.IsChecked = shaft.DisplayPosition_Top_Flag;
            rdoShaftPosTB.IsChecked = !shaft.DisplayPosition_Top_Flag;
            txtShaftPosT.Text = (shaft.DisplayPosition_Top / PointsPerCm).ToString("0.##");
            cmbShaftPosTB.SelectedItem = shaft.DisplayPosition_Body_Vertical;

            // 点線
            var dash = settings.DashedLine;
            txtDashR.Text = dash.Color_R.ToString();
            txtDashG.Text = dash.Color_G.ToString();
            txtDashB.Text = dash.Color_B.ToString();
            SelectComboByContent(cmbDashThick, dash.Thickness.ToString("0.##"));
            // The dash style is matched against each item's Tag rather than its displayed content.
            // Save_Click reads the Tag back as an integer.
            SelectComboByTag(cmbDashStyle, dash.DashStyle.ToString());
            txtDashWidth.Text = (dash.Width / PointsPerCm).ToString("0.##");
            rdoDashPosLF.IsChecked = dash.DisplayPosition_Left_Flag;
            rdoDashPosLB.IsChecked = !dash.DisplayPosition_Left_Flag;
            txtDashPosL.Text = (dash.DisplayPosition_Left / PointsPerCm).ToString("0.##");
            cmbDashPosLB.SelectedItem = dash.DisplayPosition_Body_Horizontal;
            rdoDashPosTF.IsChecked = dash.DisplayPosition_Top_Flag;
            rdoDashPosTB.IsChecked = !dash.DisplayPosition_Top_Flag;
            txtDashPosT.Text = (dash.DisplayPosition_Top / PointsPerCm).ToString("0.##");
            cmbDashPosTB.SelectedItem = dash.DisplayPosition_Body_Vertical;

            // 付箋
            var sticky = settings.StickyNote;
            cmbStickyFont.SelectedItem = sticky.Font_Name;
            chkStickyFontAuto.IsChecked = sticky.Font_Name_Auto;
            cmbStickyFont.IsEnabled = !sticky.Font_Name_Auto;
            txtStickyFontSize.Text = sticky.Font_Size.ToString();
            cmbStickyBullet.SelectedItem = sticky.Bullet_Flag ? "あり" : "なし";
            txtStickyFontR.Text = sticky.Font_Color_R.ToString();
            txtStickyFontG.Text = sticky.Font_Color_G.ToString();
            txtStickyFontB.Text = sticky.Font_Color_B.ToString();
            chkStickyFillNone.IsChecked = sticky.Fill_Color_None;
            txtStickyFillR.Text = sticky.Fill_Color_R.ToString();
            txtStickyFillG.Text = sticky.Fill_Color_G.ToString();
            txtStickyFillB.Text = sticky.Fill_Color_B.ToString();
            txtStickyFillR.IsEnabled = !sticky.Fill_Color_None;
            txtStickyFillG.IsEnabled = !sticky.Fill_Color_None;
            txtStickyFillB.IsEnabled = !sticky.Fill_Color_None;
            chkStickyOutNone.IsChecked = sticky.Outline_None_Flag;
            txtStickyOutR.Text = sticky.Outline_Color_R.ToString();
            txtStickyOutG.Text = sticky.Outline_Color_G.ToString();
            txtStickyOutB.Text = sticky.Outline_Color_B.ToString();
            SelectComboByContent(cmbStickyOutThick, sticky.Outline_Thickness.ToString("0.##"));
            bool stickyOutEnabled = !sticky.Outline_None_Flag;
            txtStickyOutR.IsEnabled = stickyOutEnabled;
            txtStickyOutG.IsEnabled = stickyOutEnabled;
            txtStickyOutB.IsEnabled = stickyOutEnabled;
            cmbStickyOutThick.IsEnabled = stickyOutEnabled;
            cmbStickyAlignH.SelectedItem = sticky.Alignment_Horizontal;
            cmbStickyAlignV.SelectedItem = sticky.Alignment_Vertical;
            txtStickyHeight.Text = (sticky.Height / PointsPerCm).ToString("0.##");
            txtStickyWidth.Text = (sticky.Width / PointsPerCm).ToString("0.##");
            // The four corner flags are assigned independently, so the starting checked button
            // depends on which of these flags are true.
            rdoStickyPosLT.IsChecked = sticky.DisplayPosition_LeftTop;
            rdoStickyPosRT.IsChecked = sticky.DisplayPosition_RightTop;
            rdoStickyPosLB.IsChecked = sticky.DisplayPosition_LeftBottom;
            rdoStickyPosRB.IsChecked = sticky.DisplayPosition_RightBottom;

            // チャート
            var chart = settings.Chart;
            cmbChartFont.SelectedItem = chart.TextLabel_Font_Name;
            chkChartFontAuto.IsChecked = chart.TextLabel_Font_Name_Auto;
            cmbChartFont.IsEnabled = !chart.TextLabel_Font_Name_Auto;
            txtChartFontSize.Text = chart.TextLabel_Font_Size.ToString();
            txtChartFontR.Text = chart.TextLabel_Font_Color_R.ToString();
            txtChartFontG.Text = chart.TextLabel_Font_Color_G.ToString();
            txtChartFontB.Text = chart.TextLabel_Font_Color_B.ToString();
            chkChartFillNone.IsChecked = chart.TextLabel_Fill_Color_None;
            txtChartFillR.Text = chart.TextLabel_Fill_Color_R.ToString();
            txtChartFillG.Text = chart.TextLabel_Fill_Color_G.ToString();
            txtChartFillB.Text = chart.TextLabel_Fill_Color_B.ToString();
            txtChartFillR.IsEnabled = !chart.TextLabel_Fill_Color_None;
            txtChartFillG.IsEnabled = !chart.TextLabel_Fill_Color_None;
            txtChartFillB.IsEnabled = !chart.TextLabel_Fill_Color_None;
            chkChartOutNone.IsChecked = chart.TextLabel_Outline_Color_None;
            txtChartOutR.Text = chart.TextLabel_Outline_Color_R.ToString();
            txtChartOutG.Text = chart.TextLabel_Outline_Color_G.ToString();
            txtChartOutB.Text = chart.TextLabel_Outline_Color_B.ToString();
            SelectComboByContent(cmbChartOutThick, chart.TextLabel_Outline_Thickness.ToString("0.##"));
            bool chartOutEnabled = !chart.TextLabel_Outline_Color_None;
            txtChartOutR.IsEnabled = chartOutEnabled;
            txtChartOutG.IsEnabled = chartOutEnabled;
            txtChartOutB.IsEnabled = chartOutEnabled;
            cmbChartOutThick.IsEnabled = chartOutEnabled;
            cmbChartAlignH.SelectedItem = chart.TextLabel_Alignment_Horizontal;
            cmbChartAlignV.SelectedItem = chart.TextLabel_Alignment_Vertical;
            // Margin boxes are shown in the stored unit without the cm conversion that is applied
            // to sizes and positions.
            txtChartMarginL.Text = chart.TextLabel_Margin_Left.ToString();
            txtChartMarginR.Text = chart.TextLabel_Margin_Right.ToString();
            txtChartMarginT.Text = chart.TextLabel_Margin_Top.ToString();
            txtChartMarginB.Text = chart.TextLabel_Margin_Bottom.ToString();
            chkChartDash.IsChecked = chart.DashedLine_True;

            // テイクアウェイ
            var takeAway = settings.TakeAway;
            cmbTAFont.SelectedItem = takeAway.Font_Name;
            chkTAFontAuto.IsChecked = takeAway.Font_Name_Auto;
            cmbTAFont.IsEnabled = !takeAway.Font_Name_Auto;
            txtTAFontSize.Text = takeAway.Font_Size.ToString();
            txtTAFontR.Text = takeAway.Font_Color_R.ToString();
            txtTAFontG.Text = takeAway.Font_Color_G.ToString();
            txtTAFontB.Text = takeAway.Font_Color_B.ToString();
            chkTAFillNone.IsChecked = takeAway.Fill_Color_None;
            txtTAFillR.Text = takeAway.Fill_Color_R.ToString();
            txtTAFillG.Text = takeAway.Fill_Color_G.ToString();
            txtTAFillB.Text = takeAway.Fill_Color_B.ToString();
            txtTAFillR.IsEnabled = !takeAway.Fill_Color_None;
            txtTAFillG.IsEnabled = !takeAway.Fill_Color_None;
            txtTAFillB.IsEnabled = !takeAway.Fill_Color_None;
            chkTAOutNone.IsChecked = takeAway.Outline_Color_None;
            txtTAOutR.Text = takeAway.Outline_Color_R.ToString();
            txtTAOutG.Text = takeAway.Outline_Color_G.ToString();
            txtTAOutB.Text = takeAway.Outline_Color_B.ToString();
            SelectComboByContent(cmbTAOutThick, takeAway.Outline_Thickness.ToString("0.##"));
            bool taOutEnabled = !takeAway.Outline_Color_None;
            txtTAOutR.IsEnabled = taOutEnabled;
            txtTAOutG.IsEnabled = taOutEnabled;
            txtTAOutB.IsEnabled = taOutEnabled;
            cmbTAOutThick.IsEnabled = taOutEnabled;
            cmbTAAlignH.SelectedItem = takeAway.Alignment_Horizontal;
            cmbTAAlignV.SelectedItem = takeAway.Alignment_Vertical;
            txtTAMarginL.Text = takeAway.Margin_Left.ToString();
            txtTAMarginR.Text = takeAway.Margin_Right.ToString();
            txtTAMarginT.Text = takeAway.Margin_Top.ToString();
            txtTAMarginB.Text = takeAway.Margin_Bottom.ToString();
            txtTAHeight.Text = (takeAway.Height / PointsPerCm).ToString("0.##");
            txtTAWidth.Text = (takeAway.Width / PointsPerCm).ToString("0.##");
            rdoTAPosLF.IsChecked = takeAway.DisplayPosition_Left_Flag;
            rdoTAPosLB.IsChecked = !takeAway.DisplayPosition_Left_Flag;
            txtTAPosL.Text = (takeAway.DisplayPosition_Left / PointsPerCm).ToString("0.##");
            cmbTAPosLB.SelectedItem = takeAway.DisplayPosition_Body_Horizontal;
            rdoTAPosTF.IsChecked = takeAway.DisplayPosition_Top_Flag;
            rdoTAPosTB.IsChecked = !takeAway.DisplayPosition_Top_Flag;
            txtTAPosT.Text = (takeAway.DisplayPosition_Top / PointsPerCm).ToString("0.##");
            cmbTAPosTB.SelectedItem = takeAway.DisplayPosition_Body_Vertical;

            // ハーベイボール
            var harveyBall = settings.HarveyBall;
            txtHBDia.Text = (harveyBall.Diameter / PointsPerCm).ToString("0.##");
            SelectComboByContent(cmbHBOutThick, harveyBall.Outline_Thickness.ToString("0.##"));
            txtHBR.Text = harveyBall.Color_R.ToString();
            txtHBG.Text = harveyBall.Color_G.ToString();
            txtHBB.Text = harveyBall.Color_B.ToString();

            rdoRefFirst.IsChecked = settings.ReferenceObject_FirstSelected;
            rdoRefLast.IsChecked = settings.ReferenceObject_LastSelected;

            // ボディ範囲（編集用コピー）
            _workingBodyRanges = settings.BodyRanges
                .Select(r => new BodyRangeEntry { Name = r.Name, Left_px = r.Left_px, Right_px = r.Right_px, Top_px = r.Top_px, Bottom_px = r.Bottom_px })
                .ToList();
            if (_workingBodyRanges.Count == 0)
            {
                // An empty stored list is replaced by one default entry, so the list and the
                // active-range combo always have an item at index 0.
                _workingBodyRanges.Add(new BodyRangeEntry());
            }
            RefreshBodyRangeList();
            int activeBody = settings.ActiveBodyRangeIndex;
            // An out-of-range stored index falls back to the first entry. For example, a stored
            // index of 5 with 3 entries selects entry 0.
            cmbActiveBodyRange.SelectedIndex = (activeBody >= 0 && activeBody < _workingBodyRanges.Count) ? activeBody : 0;
            lstBodyRanges.SelectedIndex = 0;
            LoadBodyRangeValues(0);

            // 余白設定（編集用コピー）
            _workingMargins = settings.Margins != null
                ? settings.Margins.Select(m => new MarginEntry { Name = m.Name, Left = m.Left, Right = m.Right, Top = m.Top, Bottom = m.Bottom }).ToList()
                : new List<MarginEntry>();
            if (_workingMargins.Count == 0)
            {
                _workingMargins.Add(new MarginEntry());
            }
            RefreshMarginList();
            int activeMargin = settings.ActiveMarginIndex;
            cmbActiveMargin.SelectedIndex = (activeMargin >= 0 && activeMargin < _workingMargins.Count) ? activeMargin : 0;
            lstMargins.SelectedIndex = 0;
            LoadMarginValues(0);

            cmbFavFontJp.SelectedItem = settings.FavoriteFont_Japanese;
            cmbFavFontEn.SelectedItem = settings.FavoriteFont_English;
            chkPosLeft.IsChecked = settings.ObjectPosition_Left;
            chkPosCenter.IsChecked = settings.ObjectPosition_Center;
            chkPosRight.IsChecked = settings.ObjectPosition_Right;
            chkPosTop.IsChecked = settings.ObjectPosition_Top;
            chkPosMid.IsChecked = settings.ObjectPosition_Middle;
            chkPosBot.IsChecked = settings.ObjectPosition_Bottom;
            rdoSerialLT.IsChecked = settings.SerialNumber_Order_LeftTop;
            rdoSerialSel.IsChecked = settings.SerialNumber_Order_Selection;
            rdoSerialFill.IsChecked = settings.SerialNumber_Style_FillIn;
            rdoSerialReplace.IsChecked = settings.SerialNumber_Style_Replace;

            // 16進数欄とプレビューの初期表示
            SyncHexFromRgb(txtShaftFontR, txtShaftFontG, txtShaftFontB, txtShaftFontHex, prvShaftFont);
            SyncHexFromRgb(txtShaftFillR, txtShaftFillG, txtShaftFillB, txtShaftFillHex, prvShaftFill);
            SyncHexFromRgb(txtShaftUlR, txtShaftUlG, txtShaftUlB, txtShaftUlHex, prvShaftUl);
            SyncHexFromRgb(txtDashR, txtDashG, txtDashB, txtDashHex, prvDash);
            SyncHexFromRgb(txtStickyFontR, txtStickyFontG, txtStickyFontB, txtStickyFontHex, prvStickyFont);
            SyncHexFromRgb(txtStickyFillR, txtStickyFillG, txtStickyFillB, txtStickyFillHex, prvStickyFill);
            SyncHexFromRgb(txtStickyOutR, txtStickyOutG, txtStickyOutB, txtStickyOutHex, prvStickyOut);
            SyncHexFromRgb(txtChartFontR, txtChartFontG, txtChartFontB, txtChartFontHex, prvChartFont);
            SyncHexFromRgb(txtChartFillR, txtChartFillG, txtChartFillB, txtChartFillHex, prvChartFill);
            SyncHexFromRgb(txtChartOutR, txtChartOutG, txtChartOutB, txtChartOutHex, prvChartOut);
            SyncHexFromRgb(txtTAFontR, txtTAFontG, txtTAFontB, txtTAFontHex, prvTAFont);
            SyncHexFromRgb(txtTAFillR, txtTAFillG, txtTAFillB, txtTAFillHex, prvTAFill);
            SyncHexFromRgb(txtTAOutR, txtTAOutG, txtTAOutB, txtTAOutHex, prvTAOut);
            SyncHexFromRgb(txtHBR, txtHBG, txtHBB, txtHBHex, prvHB);

            // Enable states depend on the checkboxes and radio buttons set above, so they are
            // computed only after all values are in place.
            UpdateControlStates();
            LoadShortcutsPage();
        }

        /// <summary>
        /// Builds one bindable row per registered shortcut, copying its fields so that grid edits
        /// stay local until SaveShortcutsPage copies them back by Id.
        /// </summary>
        private void LoadShortcutsPage()
        {
            _shortcutRows = new ObservableCollection<ShortcutRowData>();
            foreach (var entry in KeyboardShortcutManager.Instance.Shortcuts)
            {
                var row = new ShortcutRowData
                {
                    Id = entry.Id,
                    Category = entry.Category,
                    Label = entry.Label,
                    Enabled = entry.Enabled,
                    UseAlt = entry.UseAlt,
                    UseShift = entry.UseShift,
                    UseCtrl = entry.UseCtrl,
                    Key = entry.Key
                };
                // KeyDisplay is not derived automatically, so each row's label text is built once
                // here.
                row.RefreshKeyDisplay();
                _shortcutRows.Add(row);
            }
            dgShortcuts.ItemsSource = _shortcutRows;
        }

        /// <summary>
        /// Reads the selected item's text as a thickness. If nothing is selected, the given
        /// fallback text is parsed instead. float.Parse uses the current culture, so the item texts
        /// must use its decimal separator.
        /// </summary>
        private static float ParseThickness(ComboBox combo, string fallback)
        {
            return float.Parse((combo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? fallback);
        }

        /// <summary>
        /// Every field is written straight into SettingsManager.Instance in page order. Parse and
        /// int.Parse throw on text that is not a number, and the outer catch reports any failure
        /// with one general message.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var settings = SettingsManager.Instance;

                // シャフト
                var shaft = settings.Shaft;
                // The font combo's Text is stored rather than its SelectedItem, so a name typed
                // without picking it from the list is saved as typed.
                shaft.Font_Name = cmbShaftFont.Text;
                shaft.Font_Name_Auto = chkShaftFontAuto.IsChecked.GetValueOrDefault();
                shaft.Font_Size = float.Parse(txtShaftFontSize.Text);
                shaft.Font_Color_R = int.Parse(txtShaftFontR.Text);
                shaft.Font_Color_G = int.Parse(txtShaftFontG.Text);
                shaft.Font_Color_B = int.Parse(txtShaftFontB.Text);
                shaft.Fill_Color_None = chkShaftFillNone.IsChecked.GetValueOrDefault();
                shaft.Fill_Color_R = int.Parse(txtShaftFillR.Text);
                shaft.Fill_Color_G = int.Parse(txtShaftFillG.Text);
                shaft.Fill_Color_B = int.Parse(txtShaftFillB.Text);
                shaft.Alignment_Horizontal = cmbShaftAlignH.Text;
                shaft.Alignment_Vertical = cmbShaftAlignV.Text;
                shaft.Margin_Left = float.Parse(txtShaftMarginL.Text);
                shaft.Margin_Right = float.Parse(txtShaftMarginR.Text);
                shaft.Margin_Top = float.Parse(txtShaftMarginT.Text);
                shaft.Margin_Bottom = float.Parse(txtShaftMarginB.Text);
                shaft.Underline_Color_R = int.Parse(txtShaftUlR.Text);
                shaft.Underline_Color_G = int.Parse(txtShaftUlG.Text);
                shaft.Underline_Color_B = int.Parse(txtShaftUlB.Text);
                shaft.Underline_Thickness = ParseThickness(cmbShaftUlThick, "0.75");
                // The cm value typed in the box is converted back to points. For example, 0.9
                // becomes 0.9 × PointsPerCm.
                shaft.Height = float.Parse(txtShaftHeight.Text) * PointsPerCm;
                shaft.Width = float.Parse(txtShaftWidth.Text) * PointsPerCm;
                shaft.DisplayPosition_Left_Flag = rdoShaftPosLF.IsChecked.GetValueOrDefault();
                shaft.DisplayPosition_Left = float.Parse(txtShaftPosL.Text) * PointsPerCm;
                shaft.DisplayPosition_Body_Horizontal = cmbShaftPosLB.Text;
                shaft.DisplayPosition_Top_Flag = rdoShaftPosTF.IsChecked.GetValueOrDefault();
                shaft.DisplayPosition_Top = float.Parse(txtShaftPosT.Text) * PointsPerCm;
                shaft.DisplayPosition_Body_Vertical = cmbShaftPosTB.Text;

                // 点線
                var dash = settings.DashedLine;
                dash.Color_R = int.Parse(txtDashR.Text);
                dash.Color_G = int.Parse(txtDashG.Text);
                dash.Color_B = int.Parse(txtDashB.Text);
                dash.Thickness = ParseThickness(cmbDashThick, "0.75");
                // The dash style changes only when the selected item has an integer Tag. Otherwise
                // the stored style is left as it was.
                if (cmbDashStyle.SelectedItem is ComboBoxItem styleItem && int.TryParse(styleItem.Tag?.ToString(), out int dashStyle))
                {
                    dash.DashStyle = dashStyle;
                }
                dash.Width = float.Parse(txtDashWidth.Text) * PointsPerCm;
                dash.DisplayPosition_Left_Flag = rdoDashPosLF.IsChecked.GetValueOrDefault();
                dash.DisplayPosition_Left = float.Parse(txtDashPosL.Text) * PointsPerCm;
                dash.DisplayPosition_Body_Horizontal = cmbDashPosLB.Text;
                dash.DisplayPosition_Top_Flag = rdoDashPosTF.IsChecked.GetValueOrDefault();
                dash.DisplayPosition_Top = float.Parse(txtDashPosT.Text) * PointsPerCm;
                dash.DisplayPosition_Body_Vertical = cmbDashPosTB.Text;

                // 付箋
                var sticky = settings.StickyNote;
                sticky.Font_Name = cmbStickyFont.Text;
                sticky.Font_Name_Auto = chkStickyFontAuto.IsChecked.GetValueOrDefault();
                sticky.Font_Size = float.Parse(txtStickyFontSize.Text);
                // Compared as text with the "あり" item, so any other text, including an empty one,
                // saves false.
                sticky.Bullet_Flag = cmbStickyBullet.Text == "あり";
                sticky.Font_Color_R = int.Parse(txtStickyFontR.Text);
                sticky.Font_Color_G = int.Parse(txtStickyFontG.Text);
                sticky.Font_Color_B = int.Parse(txtStickyFontB.Text);
                sticky.Fill_Color_None = chkStickyFillNone.IsChecked.GetValueOrDefault();
                sticky.Fill_Color_R = int.Parse(txtStickyFillR.Text);
                sticky.Fill_Color_G = int.Parse(txtStickyFillG.Text);
                sticky.Fill_Color_B = int.Parse(txtStickyFillB.Text);
                sticky.Outline_None_Flag = chkStickyOutNone.IsChecked.GetValueOrDefault();
                sticky.Outline_Color_R = int.Parse(txtStickyOutR.Text);
                sticky.Outline_Color_G = int.Parse(txtStickyOutG.Text);
                sticky.Outline_Color_B = int.Parse(txtStickyOutB.Text);
                sticky.Outline_Thickness = ParseThickness(cmbStickyOutThick, "0.75");
                sticky.Alignment_Horizontal = cmbStickyAlignH.Text;
                sticky.Alignment_Vertical = cmbStickyAlignV.Text;
                sticky.Height = float.Parse(txtStickyHeight.Text) * PointsPerCm;
                sticky.Width = float.Parse(txtStickyWidth.Text) * PointsPerCm;
                sticky.DisplayPosition_LeftTop = rdoStickyPosLT.IsChecked.GetValueOrDefault();
                sticky.DisplayPosition_RightTop = rdoStickyPosRT.IsChecked.GetValueOrDefault();
                sticky.DisplayPosition_LeftBottom = rdoStickyPosLB.IsChecked.GetValueOrDefault();
                sticky.DisplayPosition_RightBottom = rdoStickyPosRB.IsChecked.GetValueOrDefault();

                // チャート
                var chart = settings.Chart;
                chart.TextLabel_Font_Name = cmbChartFont.Text;
                chart.TextLabel_Font_Name_Auto = chkChartFontAuto.IsChecked.GetValueOrDefault();
                chart.TextLabel_Font_Size = float.Parse(txtChartFontSize.Text);
                chart.TextLabel_Font_Color_R = int.Parse(txtChartFontR.Text);
                chart.TextLabel_Font_Color_G = int.Parse(txtChartFontG.Text);
                chart.TextLabel_Font_Color_B = int.Parse(txtChartFontB.Text);
                chart.TextLabel_Fill_Color_None = chkChartFillNone.IsChecked.GetValueOrDefault();
                chart.TextLabel_Fill_Color_R = int.Parse(txtChartFillR.Text);
                chart.TextLabel_Fill_Color_G = int.Parse(txtChartFillG.Text);
                chart.TextLabel_Fill_Color_B = int.Parse(txtChartFillB.Text);
                chart.TextLabel_Outline_Color_None = chkChartOutNone.IsChecked.GetValueOrDefault();
                chart.TextLabel_Outline_Color_R = int.Parse(txtChartOutR.Text);
                chart.TextLabel_Outline_Color_G = int.Parse(txtChartOutG.Text);
                chart.TextLabel_Outline_Color_B = int.Parse(txtChartOutB.Text);
                chart.TextLabel_Outline_Thickness = ParseThickness(cmbChartOutThick, "0.75");
                chart.TextLabel_Alignment_Horizontal = cmbChartAlignH.Text;
                chart.TextLabel_Alignment_Vertical = cmbChartAlignV.Text;
                chart.TextLabel_Margin_Left = float.Parse(txtChartMarginL.Text);
                chart.TextLabel_Margin_Right = float.Parse(txtChartMarginR.Text);
                chart.TextLabel_Margin_Top = float.Parse(txtChartMarginT.Text);
                chart.TextLabel_Margin_Bottom = float.Parse(txtChartMarginB.Text);
                chart.DashedLine_True = chkChartDash.IsChecked.GetValueOrDefault();

                // テイクアウェイ
                var takeAway = settings.TakeAway;
                takeAway.Font_Name = cmbTAFont.Text;
                takeAway.Font_Name_Auto = chkTAFontAuto.IsChecked.GetValueOrDefault();
                takeAway.Font_Size = float.Parse(txtTAFontSize.Text);
                takeAway.Font_Color_R = int.Parse(txtTAFontR.Text);
                takeAway.Font_Color_G = int.Parse(txtTAFontG.Text);
                takeAway.Font_Color_B = int.Parse(txtTAFontB.Text);
                takeAway.Fill_Color_None = chkTAFillNone.IsChecked.GetValueOrDefault();
                takeAway.Fill_Color_R = int.Parse(txtTAFillR.Text);
                takeAway.Fill_Color_G = int.Parse(txtTAFillG.Text);
                takeAway.Fill_Color_B = int.Parse(txtTAFillB.Text);
                takeAway.Outline_Color_None = chkTAOutNone.IsChecked.GetValueOrDefault();
                takeAway.Outline_Color_R = int.Parse(txtTAOutR.Text);
                takeAway.Outline_Color_G = int.Parse(txtTAOutG.Text);
                takeAway.Outline_Color_B = int.Parse(txtTAOutB.Text);
                takeAway.Outline_Thickness = ParseThickness(cmbTAOutThick, "0.75");
                takeAway.Alignment_Horizontal = cmbTAAlignH.Text;
                takeAway.Alignment_Vertical = cmbTAAlignV.Text;
                takeAway.Margin_Left = float.Parse(txtTAMarginL.Text);
                takeAway.Margin_Right = float.Parse(txtTAMarginR.Text);
                takeAway.Margin_Top = float.Parse(txtTAMarginT.Text);
                takeAway.Margin_Bottom = float.Parse(txtTAMarginB.Text);
                takeAway.Height = float.Parse(txtTAHeight.Text) * PointsPerCm;
                takeAway.Width = float.Parse(txtTAWidth.Text) * PointsPerCm;
                takeAway.DisplayPosition_Left_Flag = rdoTAPosLF.IsChecked.GetValueOrDefault();
                takeAway.DisplayPosition_Left = float.Parse(txtTAPosL.Text) * PointsPerCm;
                takeAway.DisplayPosition_Body_Horizontal = cmbTAPosLB.Text;
                takeAway.DisplayPosition_Top_Flag = rdoTAPosTF.IsChecked.GetValueOrDefault();
                takeAway.DisplayPosition_Top = float.Parse(txtTAPosT.Text) * PointsPerCm;
                takeAway.DisplayPosition_Body_Vertical = cmbTAPosTB.Text;

                // ハーベイボール
                var harveyBall = settings.HarveyBall;
                harveyBall.Diameter = float.Parse(txtHBDia.Text) * PointsPerCm;
                harveyBall.Outline_Thickness = ParseThickness(cmbHBOutThick, "0.5");
                harveyBall.Color_R = int.Parse(txtHBR.Text);
                harveyBall.Color_G = int.Parse(txtHBG.Text);
                harveyBall.Color_B = int.Parse(txtHBB.Text);

                settings.ReferenceObject_FirstSelected = rdoRefFirst.IsChecked.GetValueOrDefault();
                settings.ReferenceObject_LastSelected = rdoRefLast.IsChecked.GetValueOrDefault();

                // Margin value edits reach _workingMargins only on LostFocus.
                // Clicking Save straight from a value box may not have committed it yet, so the
                // current box values are saved first.
                SaveCurrentMarginValues();
                // The working list itself is assigned, not a copy. Later edits in this still-open
                // window change the same objects that settings.Margins now holds.
                settings.Margins = _workingMargins;
                settings.ActiveMarginIndex = cmbActiveMargin.SelectedIndex >= 0 ? cmbActiveMargin.SelectedIndex : 0;

                settings.FavoriteFont_Japanese = cmbFavFontJp.Text;
                settings.FavoriteFont_English = cmbFavFontEn.Text;
                settings.ObjectPosition_Left = chkPosLeft.IsChecked.GetValueOrDefault();
                settings.ObjectPosition_Center = chkPosCenter.IsChecked.GetValueOrDefault();
                settings.ObjectPosition_Right = chkPosRight.IsChecked.GetValueOrDefault();
                settings.ObjectPosition_Top = chkPosTop.IsChecked.GetValueOrDefault();
                settings.ObjectPosition_Middle = chkPosMid.IsChecked.GetValueOrDefault();
                settings.ObjectPosition_Bottom = chkPosBot.IsChecked.GetValueOrDefault();
                settings.SerialNumber_Order_LeftTop = rdoSerialLT.IsChecked.GetValueOrDefault();
                settings.SerialNumber_Order_Selection = rdoSerialSel.IsChecked.GetValueOrDefault();
                settings.SerialNumber_Style_FillIn = rdoSerialFill.IsChecked.GetValueOrDefault();
                settings.SerialNumber_Style_Replace = rdoSerialReplace.IsChecked.GetValueOrDefault();

                // ボディ範囲: 選択中の項目に初期化・入力・取得を反映
                int bodyIndex = lstBodyRanges.SelectedIndex;
                if (bodyIndex < 0) bodyIndex = 0;
                var body = _workingBodyRanges[bodyIndex];

                if (rdoBodyInit.IsChecked.GetValueOrDefault())
                {
                    // Init sets fixed distances from the slide edges: 1 cm on the left, right and
                    // bottom, and 4 cm at the top, each converted to points.
                    body.Left_px = 1f * PointsPerCm;
                    body.Right_px = 1f * PointsPerCm;
                    body.Top_px = 4f * PointsPerCm;
                    body.Bottom_px = 1f * PointsPerCm;
                }
                else if (rdoBodyInput.IsChecked.GetValueOrDefault())
                {
                    // Input mode is the only mode that reads the four body boxes. In Keep mode the
                    // entry's stored values are left unchanged.
                    body.Left_px = float.Parse(txtBodyL.Text) * PointsPerCm;
                    body.Right_px = float.Parse(txtBodyR.Text) * PointsPerCm;
                    body.Top_px = float.Parse(txtBodyT.Text) * PointsPerCm;
                    body.Bottom_px = float.Parse(txtBodyB.Text) * PointsPerCm;
                }
                else if (rdoBodySelect.IsChecked.GetValueOrDefault())
                {
                    try
                    {
                        // Select mode measures the one shape selected in PowerPoint. A text
                        // selection is accepted, because its ShapeRange gives the shape that holds
                        // the text.
                        var sel = AltShift_VSTO.Globals.ThisAddIn.Application.ActiveWindow.Selection;
                        if (sel.Type == PowerPoint.PpSelectionType.ppSelectionShapes || sel.Type == PowerPoint.PpSelectionType.ppSelectionText)
                        {
                            var range = sel.ShapeRange;
                            if (range.Count == 1)
                            {
                                // PowerPoint collections are 1-based, so range[1] is the only
                                // selected shape.
                                var shape = range[1];
                                float slideW = AltShift_VSTO.Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideWidth;
                                float slideH = AltShift_VSTO.Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideHeight;
                                body.Left_px = shape.Left;
                                body.Top_px = shape.Top;
                                // Right and bottom are distances from the slide edges. For
                                // example, on a slide 960 wide, a shape at left 50 with width 800
                                // gives right = 960 − 850 = 110.
                                body.Right_px = slideW - (shape.Left + shape.Width);
                                body.Bottom_px = slideH - (shape.Top + shape.Height);
                            }
                            else
                            {
                                MessageBox.Show("ボディ範囲を設定する場合、図形を1つだけ選択してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                                // This return comes before SettingsManager.Save, so nothing is
                                // written to storage and the window stays open for another try.
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("ボディ範囲を設定するための図形が選択されていません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    catch
                    {
                        // Any COM failure while reading the selection, such as having no active
                        // window, ends up here and also returns before saving.
                        MessageBox.Show("図形の取得に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                settings.BodyRanges = _workingBodyRanges;
                settings.ActiveBodyRangeIndex = cmbActiveBodyRange.SelectedIndex >= 0 ? cmbActiveBodyRange.SelectedIndex : 0;

                // Shortcuts are copied into settings before SettingsManager.Save, so they are
                // stored in the same save.
                SaveShortcutsPage();
                SettingsManager.Save();
                // Pushes the saved choice of reference object into the running app state right
                // away. A value that is not FirstSelected becomes LastSelected.
                AppState.Instance.CurrentReferenceMode = settings.ReferenceObject_FirstSelected ? ReferenceMode.FirstSelected : ReferenceMode.LastSelected;
                MessageBox.Show("保存しました", "設定", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception)
            {
                MessageBox.Show("設定の保存中にエラーが発生しました。操作をやり直してください。", "保存エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the settings through SettingsManager.Load before closing, so whatever it
            // loads replaces the in-memory settings.
            SettingsManager.Load();
            DialogResult = false;
            Close();
        }

        private void Initialize_Click(object sender, RoutedEventArgs e)
        {
            // Only the controls are reset here. Nothing is written to settings until Save_Click
            // runs, as the confirmation text tells the user.
            if (MessageBox.Show("すべての設定を初期値に戻しますか？\n（[保存]を押すまでは確定しません）", "初期化の確認",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // シャフト
            cmbShaftFont.Text = "";
            chkShaftFontAuto.IsChecked = true;
            cmbShaftFont.IsEnabled = false;
            txtShaftFontSize.Text = "14";
            txtShaftFontR.Text = "0";
            txtShaftFontG.Text = "0";
            txtShaftFontB.Text = "0";
            chkShaftFillNone.IsChecked = true;
            txtShaftFillR.Text = "255";
            txtShaftFillG.Text = "255";
            txtShaftFillB.Text = "255";
            // These texts must be exactly the strings in the items set by InitializeComboBoxes, so
            // that the reset values match list items.
            cmbShaftAlignH.Text = "左右中央揃え";
            cmbShaftAlignV.Text = "下揃え";
            txtShaftMarginL.Text = "0.1";
            txtShaftMarginR.Text = "0.1";
            txtShaftMarginT.Text = "0.1";
            txtShaftMarginB.Text = "0.1";
            txtShaftUlR.Text = "127";
            txtShaftUlG.Text = "127";
            txtShaftUlB.Text = "127";
            SelectComboByContent(cmbShaftUlThick, "0.75");
            txtShaftHeight.Text = "0.9";
            txtShaftWidth.Text = "3.0";
            rdoShaftPosLB.IsChecked = true;
            cmbShaftPosLB.Text = "左端";
            rdoShaftPosTB.IsChecked = true;
            cmbShaftPosTB.Text = "上端";

            // 点線
            txtDashR.Text = "127";
            txtDashG.Text = "127";
            txtDashB.Text = "127";
            SelectComboByContent(cmbDashThick, "0.75");
            // Dash style is reset by Tag, the same key that Save_Click parses into an integer.
            SelectComboByTag(cmbDashStyle, "4");
            txtDashWidth.Text = "5.0";
            rdoDashPosLB.IsChecked = true;
            cmbDashPosLB.Text = "左端";
            rdoDashPosTB.IsChecked = true;
            cmbDashPosTB.Text = "上下中央";

            // 付箋
            cmbStickyFont.Text = "";
            chkStickyFontAuto.IsChecked = true;
            cmbStickyFont.IsEnabled = false;
            txtStickyFontSize.Text = "14";
            cmbStickyBullet.Text = "あり";
            txtStickyFontR.Text = "0";
            txtStickyFontG.Text = "0";
            txtStickyFontB.Text = "0";
            chkStickyFillNone.IsChecked = false;
            txtStickyFillR.Text = "255";
            txtStickyFillG.Text = "255";
            txtStickyFillB.Text = "0";
            chkStickyOutNone.IsChecked = false;
            txtStickyOutR.Text = "0";
            txtStickyOutG.Text = "0";
            txtStickyOutB.Text = "0";
            SelectComboByContent(cmbStickyOutThick, "0.75");
            cmbStickyAlignH.Text = "左揃え";
            cmbStickyAlignV.Text = "上下中央揃え";
            txtStickyHeight.Text = "2.0";
            txtStickyWidth.Text = "4.0";
            rdoStickyPosRT.IsChecked = true;

            // チャート
            cmbChartFont.Text = "";
            chkChartFontAuto.IsChecked = true;
            cmbChartFont.IsEnabled = false;
            txtChartFontSize.Text = "12";
            txtChartFontR.Text = "0";
            txtChartFontG.Text = "0";
            txtChartFontB.Text = "0";
            chkChartFillNone.IsChecked = true;
            txtChartFillR.Text = "255";
            txtChartFillG.Text = "255";
            txtChartFillB.Text = "255";
            chkChartOutNone.IsChecked = true;
            txtChartOutR.Text = "255";
            txtChartOutG.Text = "255";
            txtChartOutB.Text = "255";
            SelectComboByContent(cmbChartOutThick, "0.75");
            cmbChartAlignH.Text = "左右中央揃え";
            cmbChartAlignV.Text = "上下中央揃え";
            txtChartMarginL.Text = "0.25";
            txtChartMarginR.Text = "0.25";
            txtChartMarginT.Text = "0.25";
            txtChartMarginB.Text = "0.25";
            chkChartDash.IsChecked = true;

            // テイクアウェイ
            cmbTAFont.Text = "";
            chkTAFontAuto.IsChecked = true;
            cmbTAFont.IsEnabled = false;
            txtTAFontSize.Text = "16";
            txtTAFontR.Text = "255";
            txtTAFontG.Text = "255";
            txtTAFontB.Text = "255";
            chkTAFillNone.IsChecked = false;
            txtTAFillR.Text = "0";
            txtTAFillG.Text = "0";
            txtTAFillB.Text = "0";
            chkTAOutNone.IsChecked = true;
            txtTAOutR.Text = "0";
            txtTAOutG.Text = "0";
            txtTAOutB.Text = "0";
            SelectComboByContent(cmbTAOutThick, "0.75");
            cmbTAAlignH.Text = "左右中央揃え";
            cmbTAAlignV.Text = "上下中央揃え";
            txtTAMarginL.Text = "0.25";
            txtTAMarginR.Text = "0.25";
            txtTAMarginT.Text = "0.25";
            txtTAMarginB.Text = "0.25";
            txtTAHeight.Text = "2.0";
            txtTAWidth.Text = "20.0";
            rdoTAPosLB.IsChecked = true;
            cmbTAPosLB.Text = "左右中央";
            rdoTAPosTB.IsChecked = true;
            cmbTAPosTB.Text = "下端";

            // ハーベイボール
            txtHBDia.Text = "1.0";
            SelectComboByContent(cmbHBOutThick, "0.5");
            txtHBR.Text = "0";
            txtHBG.Text = "0";
            txtHBB.Text = "0";

            rdoRefFirst.IsChecked = true;

            // Both working lists are replaced by a single default entry, which discards every
            // range and preset added so far.
            _workingBodyRanges = new List<BodyRangeEntry> { new BodyRangeEntry() };
            RefreshBodyRangeList();
            cmbActiveBodyRange.SelectedIndex = 0;
            lstBodyRanges.SelectedIndex = 0;
            LoadBodyRangeValues(0);
            // Set after LoadBodyRangeValues, which also checks Keep, so that Keep is checked even
            // if the load returned early.
            rdoBodyKeep.IsChecked = true;

            _workingMargins = new List<MarginEntry> { new MarginEntry() };
            RefreshMarginList();
            cmbActiveMargin.SelectedIndex = 0;
            lstMargins.SelectedIndex = 0;
            LoadMarginValues(0);
            // These texts are set after LoadMarginValues. The default entry holds its own values
            // until SaveCurrentMarginValues copies these boxes into it on Save or LostFocus.
            txtMarginL.Text = "0.25";
            txtMarginR.Text = "0.25";
            txtMarginT.Text = "0.13";
            txtMarginB.Text = "0.13";

            cmbFavFontJp.Text = "";
            cmbFavFontEn.Text = "";
            chkPosLeft.IsChecked = true;
            chkPosCenter.IsChecked = false;
            chkPosRight.IsChecked = false;
            chkPosTop.IsChecked = true;
            chkPosMid.IsChecked = false;
            chkPosBot.IsChecked = false;
            rdoSerialLT.IsChecked = true;
            rdoSerialFill.IsChecked = true;

            UpdateControlStates();
        }

        /// <summary>左側のナビゲーションに応じて表示ページを切り替える</summary>
        private void Nav_Checked(object sender, RoutedEventArgs e)
        {
            // Checked events can fire while InitializeComponent is still building the tree, before
            // every page field is set, so the handler does nothing until all pages exist.
            if (page1 == null || page3 == null || page4 == null) return;

            page1.Visibility = Visibility.Collapsed;
            page3.Visibility = Visibility.Collapsed;
            page4.Visibility = Visibility.Collapsed;

            if (navObj.IsChecked.GetValueOrDefault()) page1.Visibility = Visibility.Visible;
            if (navOthers.IsChecked.GetValueOrDefault()) page3.Visibility = Visibility.Visible;
            if (navShortcuts.IsChecked.GetValueOrDefault()) page4.Visibility = Visibility.Visible;

            // Leaving the shortcuts page cancels any pending key capture, so keystrokes on other
            // pages are not taken as a new shortcut.
            if (!navShortcuts.IsChecked.GetValueOrDefault())
            {
                EndCapture();
            }
        }

        /// <summary>
        /// Recomputes every enable state. chkShaftFontAuto is not one of the toggles subscribed in
        /// InitializeEventHandlers, so it depends on this handler.
        /// </summary>
        private void ShaftFontAuto_Changed(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// Recomputes enable states and the body preview when the Input radio changes. rdoBodyInput
        /// is not one of the subscribed toggles either.
        /// </summary>
        private void BodyInput_Changed(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// Builds a 1-based label for a list entry. For example, index 0 with a blank name gives
        /// "1: ボディ範囲 1", and with the name "Wide" gives "1: Wide".
        /// </summary>
        private string BuildBodyRangeDisplay(int i)
        {
            var entry = _workingBodyRanges[i];
            string name = string.IsNullOrWhiteSpace(entry.Name) ? $"ボディ範囲 {i + 1}" : entry.Name;
            return $"{i + 1}: {name}";
        }

        /// <summary>
        /// Rebuilds both the list and the active-range combo from the working list. Clearing the
        /// items removes their selections, so every caller sets both selected indexes again
        /// afterwards.
        /// </summary>
        private void RefreshBodyRangeList()
        {
            _suppressBodyRangeEvents = true;
            try
            {
                lstBodyRanges.Items.Clear();
                cmbActiveBodyRange.Items.Clear();
                for (int i = 0; i < _workingBodyRanges.Count; i++)
                {
                    string display = BuildBodyRangeDisplay(i);
                    lstBodyRanges.Items.Add(display);
                    cmbActiveBodyRange.Items.Add(display);
                }
            }
            finally
            {
                _suppressBodyRangeEvents = false;
            }
        }

        /// <summary>
        /// Indexes outside the list are ignored, including the -1 that comes from an empty
        /// selection.
        /// </summary>
        private void LoadBodyRangeValues(int idx)
        {
            if (idx < 0 || idx >= _workingBodyRanges.Count) return;

            var entry = _workingBodyRanges[idx];
            // Suppression keeps BodyRangeName_TextChanged from writing the loaded name back and
            // redrawing the list.
            _suppressBodyRangeEvents = true;
            try
            {
                txtBodyRangeName.Text = entry.Name;
                txtBodyL.Text = (entry.Left_px / PointsPerCm).ToString("0.##");
                txtBodyR.Text = (entry.Right_px / PointsPerCm).ToString("0.##");
                txtBodyT.Text = (entry.Top_px / PointsPerCm).ToString("0.##");
                txtBodyB.Text = (entry.Bottom_px / PointsPerCm).ToString("0.##");
            }
            finally
            {
                _suppressBodyRangeEvents = false;
            }
            // Keep is checked after suppression ends. When this changes its state, the toggle
            // handler calls UpdateBodyRangePreview, which shows the same stored values.
            rdoBodyKeep.IsChecked = true;
        }

        /// <summary>
        /// Only loads the newly selected entry. Numbers typed in the body boxes are not saved per
        /// entry; Save_Click applies the chosen mode only to the entry selected at save time.
        /// </summary>
        private void BodyRangeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressBodyRangeEvents) return;
            LoadBodyRangeValues(lstBodyRanges.SelectedIndex);
        }

        private void ActiveBodyRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The active choice is read before the list is rebuilt, because the rebuild clears it.
        /// Math.Max turns "no selection" (-1) into 0.
        /// </summary>
        private void AddBodyRange_Click(object sender, RoutedEventArgs e)
        {
            int active = Math.Max(0, cmbActiveBodyRange.SelectedIndex);
            _workingBodyRanges.Add(new BodyRangeEntry());
            RefreshBodyRangeList();
            cmbActiveBodyRange.SelectedIndex = active;
            lstBodyRanges.SelectedIndex = _workingBodyRanges.Count - 1;
            LoadBodyRangeValues(lstBodyRanges.SelectedIndex);
            txtBodyRangeName.Focus();
        }

        /// <summary>
        /// The minimum of one entry is enforced here, so every other body-range method can assume
        /// index 0 exists.
        /// </summary>
        private void RemoveBodyRange_Click(object sender, RoutedEventArgs e)
        {
            if (_workingBodyRanges.Count <= 1)
            {
                MessageBox.Show("ボディ範囲は最低1つ必要です。", "削除不可", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            int idx = lstBodyRanges.SelectedIndex;
            if (idx < 0) return;

            int active = cmbActiveBodyRange.SelectedIndex;
            _workingBodyRanges.RemoveAt(idx);
            // Removing an entry before the active one shifts the active index with it. If the
            // active entry was the last one and got removed, the active choice moves to the new
            // last entry.
            if (idx < active) active--;
            // Example: with 4 entries, removing index 0 while entry 2 is active moves the active
            // index to 1. Removing index 3 while entry 3 is active leaves 3, which is then clamped
            // to 2.
            if (active >= _workingBodyRanges.Count) active = _workingBodyRanges.Count - 1;

            RefreshBodyRangeList();
            cmbActiveBodyRange.SelectedIndex = active;
            // The list selection stays at the same position, or moves to the new last entry when
            // the last one was removed.
            int next = Math.Min(idx, _workingBodyRanges.Count - 1);
            lstBodyRanges.SelectedIndex = next;
            LoadBodyRangeValues(next);
        }

        /// <summary>
        /// Each keystroke in the name box is written into the selected entry, and that entry's
        /// label is updated in both the list and the active combo.
        /// </summary>
        private void BodyRangeName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressBodyRangeEvents) return;

            int idx = lstBodyRanges.SelectedIndex;
            if (idx < 0 || idx >= _workingBodyRanges.Count) return;

            _workingBodyRanges[idx].Name = txtBodyRangeName.Text;
            string display = BuildBodyRangeDisplay(idx);

            _suppressBodyRangeEvents = true;
            try
            {
                // Replacing an item's text can clear the selection that points at it, so both
                // indexes are saved first and restored afterwards under suppression.
                int active = cmbActiveBodyRange.SelectedIndex;
                lstBodyRanges.Items[idx] = display;
                cmbActiveBodyRange.Items[idx] = display;
                lstBodyRanges.SelectedIndex = idx;
                cmbActiveBodyRange.SelectedIndex = active;
            }
            finally
            {
                _suppressBodyRangeEvents = false;
            }
        }

        /// <summary>
        /// Rebuilds both margin item lists. Callers must set both selected indexes again
        /// afterwards, as with RefreshBodyRangeList.
        /// </summary>
        private void RefreshMarginList()
        {
            _suppressMarginEvents = true;
            try
            {
                cmbActiveMargin.Items.Clear();
                lstMargins.Items.Clear();
                for (int i = 0; i < _workingMargins.Count; i++)
                {
                    string display = BuildMarginDisplay(i);
                    cmbActiveMargin.Items.Add(display);
                    lstMargins.Items.Add(display);
                }
            }
            finally
            {
                _suppressMarginEvents = false;
            }
        }

        /// <summary>
        /// Builds the same "n: name" label as BuildBodyRangeDisplay, with a numbered default for a
        /// blank name.
        /// </summary>
        private string BuildMarginDisplay(int i)
        {
            var entry = _workingMargins[i];
            string name = string.IsNullOrWhiteSpace(entry.Name) ? $"余白設定 {i + 1}" : entry.Name;
            return $"{i + 1}: {name}";
        }

        /// <summary>
        /// Fills the name and value boxes from one preset, using plain ToString. Margin values have
        /// no cm conversion.
        /// </summary>
        private void LoadMarginValues(int idx)
        {
            if (idx < 0 || idx >= _workingMargins.Count) return;

            _suppressMarginEvents = true;
            try
            {
                var entry = _workingMargins[idx];
                txtMarginName.Text = entry.Name;
                txtMarginL.Text = entry.Left.ToString();
                txtMarginR.Text = entry.Right.ToString();
                txtMarginT.Text = entry.Top.ToString();
                txtMarginB.Text = entry.Bottom.ToString();
            }
            finally
            {
                _suppressMarginEvents = false;
            }
        }

        /// <summary>
        /// Copies the boxes into the entry selected in the list. The name is always copied. Each
        /// value changes only if its text parses, so for example "abc" in the left box keeps the
        /// previous left value without any message.
        /// </summary>
        private void SaveCurrentMarginValues()
        {
            int idx = lstMargins.SelectedIndex;
            if (idx < 0 || idx >= _workingMargins.Count) return;

            var entry = _workingMargins[idx];
            entry.Name = txtMarginName.Text;
            if (float.TryParse(txtMarginL.Text, out float value)) entry.Left = value;
            if (float.TryParse(txtMarginR.Text, out value)) entry.Right = value;
            if (float.TryParse(txtMarginT.Text, out value)) entry.Top = value;
            if (float.TryParse(txtMarginB.Text, out value)) entry.Bottom = value;
        }

        private void ActiveMargin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The selection has already moved when this runs. Any values left unsaved in the boxes
        /// were committed earlier by MarginValue_LostFocus, or are lost.
        /// </summary>
        private void MarginList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressMarginEvents) return;
            // The value boxes commit their own edits, so the newly selected entry is only loaded.
            LoadMarginValues(lstMargins.SelectedIndex);
        }

        /// <summary>
        /// Called both on every keystroke and on focus loss, which gives the name a second chance
        /// to be committed, for example after text was set while suppression was on.
        /// </summary>
        private void MarginName_LostFocus(object sender, RoutedEventArgs e)
        {
            MarginName_Update();
        }

        private void MarginName_TextChanged(object sender, TextChangedEventArgs e)
        {
            MarginName_Update();
        }

        /// <summary>
        /// Writes the name and refreshes the label for one preset, preserving both selections in
        /// the same way as BodyRangeName_TextChanged.
        /// </summary>
        private void MarginName_Update()
        {
            if (_suppressMarginEvents) return;

            int idx = lstMargins.SelectedIndex;
            if (idx < 0 || idx >= _workingMargins.Count) return;

            _workingMargins[idx].Name = txtMarginName.Text;
            string display = BuildMarginDisplay(idx);

            _suppressMarginEvents = true;
            try
            {
                int active = cmbActiveMargin.SelectedIndex;
                lstMargins.Items[idx] = display;
                cmbActiveMargin.Items[idx] = display;
                lstMargins.SelectedIndex = idx;
                cmbActiveMargin.SelectedIndex = active;
            }
            finally
            {
                _suppressMarginEvents = false;
            }
        }

        /// <summary>
        /// Commits all four value boxes of the selected preset when any one of them loses focus.
        /// Save_Click calls SaveCurrentMarginValues too, for a box that still has focus.
        /// </summary>
        private void MarginValue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_suppressMarginEvents) return;
            SaveCurrentMarginValues();
        }

        /// <summary>
        /// Adds a blank preset, keeps the active choice, and selects the new entry with its name
        /// box focused for typing.
        /// </summary>
        private void AddMargin_Click(object sender, RoutedEventArgs e)
        {
            int active = Math.Max(0, cmbActiveMargin.SelectedIndex);
            _workingMargins.Add(new MarginEntry());
            RefreshMarginList();
            cmbActiveMargin.SelectedIndex = active;
            lstMargins.SelectedIndex = _workingMargins.Count - 1;
            LoadMarginValues(lstMargins.SelectedIndex);
            txtMarginName.Focus();
        }

        /// <summary>
        /// Margin counterpart of RemoveBodyRange_Click, with the same rule of keeping at least one
        /// preset and the same adjustment of the active index.
        /// </summary>
        private void RemoveMargin_Click(object sender, RoutedEventArgs e)
        {
            if (_workingMargins.Count <= 1)
            {
                MessageBox.Show("余白設定は最低1つ必要です。", "削除不可");
                return;
            }

            int idx = lstMargins.SelectedIndex;
            if (idx < 0) return;

            int active = cmbActiveMargin.SelectedIndex;
            _workingMargins.RemoveAt(idx);
            if (idx < active) active--;
            if (active >= _workingMargins.Count) active = _workingMargins.Count - 1;

            RefreshMarginList();
            cmbActiveMargin.SelectedIndex = active;
            int next = Math.Min(idx, _workingMargins.Count - 1);
            lstMargins.SelectedIndex = next;
            LoadMarginValues(next);
        }

        /// <summary>
        /// Attaches enable-state refreshes to the toggles and links each colour group's RGB and hex
        /// boxes. The constructor calls this once, after LoadSettings, so loading does not fire
        /// these handlers.
        /// </summary>
        private void InitializeEventHandlers()
        {
            SubscribeToggle(chkStickyFontAuto, chkChartFontAuto, chkTAFontAuto);
            SubscribeToggle(chkShaftFillNone, chkStickyFillNone, chkChartFillNone, chkTAFillNone);
            SubscribeToggle(chkStickyOutNone, chkChartOutNone, chkTAOutNone);
            SubscribeToggle(rdoShaftPosLF, rdoShaftPosLB, rdoShaftPosTF, rdoShaftPosTB,
                            rdoDashPosLF, rdoDashPosLB, rdoDashPosTF, rdoDashPosTB,
                            rdoTAPosLF, rdoTAPosLB, rdoTAPosTF, rdoTAPosTB);
            SubscribeToggle(rdoBodyInit, rdoBodyKeep, rdoBodySelect);

            RegisterRgbHexSync(txtShaftFontR, txtShaftFontG, txtShaftFontB, txtShaftFontHex, prvShaftFont);
            RegisterRgbHexSync(txtShaftFillR, txtShaftFillG, txtShaftFillB, txtShaftFillHex, prvShaftFill);
            RegisterRgbHexSync(txtShaftUlR, txtShaftUlG, txtShaftUlB, txtShaftUlHex, prvShaftUl);
            RegisterRgbHexSync(txtDashR, txtDashG, txtDashB, txtDashHex, prvDash);
            RegisterRgbHexSync(txtStickyFontR, txtStickyFontG, txtStickyFontB, txtStickyFontHex, prvStickyFont);
            RegisterRgbHexSync(txtStickyFillR, txtStickyFillG, txtStickyFillB, txtStickyFillHex, prvStickyFill);
            RegisterRgbHexSync(txtStickyOutR, txtStickyOutG, txtStickyOutB, txtStickyOutHex, prvStickyOut);
            RegisterRgbHexSync(txtChartFontR, txtChartFontG, txtChartFontB, txtChartFontHex, prvChartFont);
            RegisterRgbHexSync(txtChartFillR, txtChartFillG, txtChartFillB, txtChartFillHex, prvChartFill);
            RegisterRgbHexSync(txtChartOutR, txtChartOutG, txtChartOutB, txtChartOutHex, prvChartOut);
            RegisterRgbHexSync(txtTAFontR, txtTAFontG, txtTAFontB, txtTAFontHex, prvTAFont);
            RegisterRgbHexSync(txtTAFillR, txtTAFillG, txtTAFillB, txtTAFillHex, prvTAFill);
            RegisterRgbHexSync(txtTAOutR, txtTAOutG, txtTAOutB, txtTAOutHex, prvTAOut);
            RegisterRgbHexSync(txtHBR, txtHBG, txtHBB, txtHBHex, prvHB);
        }

        /// <summary>
        /// Both Checked and Unchecked are hooked. A radio button that another button in its group
        /// unchecks also triggers a refresh.
        /// </summary>
        private void SubscribeToggle(params System.Windows.Controls.Primitives.ToggleButton[] controls)
        {
            foreach (var control in controls)
            {
                control.Checked += (s, e) => UpdateControlStates();
                control.Unchecked += (s, e) => UpdateControlStates();
            }
        }

        /// <summary>チェック・選択状態に応じて各入力欄の有効/無効を切り替える</summary>
        private void UpdateControlStates()
        {
            // 自動設定時はフォント選択を無効化
            if (cmbShaftFont != null) cmbShaftFont.IsEnabled = !chkShaftFontAuto.IsChecked.GetValueOrDefault();
            // The null checks let this run safely while controls are still being created during
            // initialization.
            if (cmbStickyFont != null) cmbStickyFont.IsEnabled = !chkStickyFontAuto.IsChecked.GetValueOrDefault();
            if (cmbChartFont != null) cmbChartFont.IsEnabled = !chkChartFontAuto.IsChecked.GetValueOrDefault();
            if (cmbTAFont != null) cmbTAFont.IsEnabled = !chkTAFontAuto.IsChecked.GetValueOrDefault();

            // 色無しのチェック状態によって、色指定・設定を無効化
            SetRgbEnabled(txtShaftFillR, txtShaftFillG, txtShaftFillB, null, !chkShaftFillNone.IsChecked.GetValueOrDefault());
            SetRgbEnabled(txtStickyFillR, txtStickyFillG, txtStickyFillB, null, !chkStickyFillNone.IsChecked.GetValueOrDefault());
            SetRgbEnabled(txtChartFillR, txtChartFillG, txtChartFillB, null, !chkChartFillNone.IsChecked.GetValueOrDefault());
            SetRgbEnabled(txtTAFillR, txtTAFillG, txtTAFillB, null, !chkTAFillNone.IsChecked.GetValueOrDefault());

            SetRgbEnabled(txtStickyOutR, txtStickyOutG, txtStickyOutB, cmbStickyOutThick, !chkStickyOutNone.IsChecked.GetValueOrDefault());
            SetRgbEnabled(txtChartOutR, txtChartOutG, txtChartOutB, cmbChartOutThick, !chkChartOutNone.IsChecked.GetValueOrDefault());
            SetRgbEnabled(txtTAOutR, txtTAOutG, txtTAOutB, cmbTAOutThick, !chkTAOutNone.IsChecked.GetValueOrDefault());

            // 16進数指定欄
            if (txtShaftFillHex != null) txtShaftFillHex.IsEnabled = !chkShaftFillNone.IsChecked.GetValueOrDefault();
            if (txtStickyFillHex != null) txtStickyFillHex.IsEnabled = !chkStickyFillNone.IsChecked.GetValueOrDefault();
            if (txtStickyOutHex != null) txtStickyOutHex.IsEnabled = !chkStickyOutNone.IsChecked.GetValueOrDefault();
            if (txtChartFillHex != null) txtChartFillHex.IsEnabled = !chkChartFillNone.IsChecked.GetValueOrDefault();
            if (txtChartOutHex != null) txtChartOutHex.IsEnabled = !chkChartOutNone.IsChecked.GetValueOrDefault();
            if (txtTAFillHex != null) txtTAFillHex.IsEnabled = !chkTAFillNone.IsChecked.GetValueOrDefault();
            if (txtTAOutHex != null) txtTAOutHex.IsEnabled = !chkTAOutNone.IsChecked.GetValueOrDefault();

            // 表示位置の固定値指定
            SetPosEnabled(txtShaftPosL, cmbShaftPosLB, rdoShaftPosLF.IsChecked.GetValueOrDefault());
            SetPosEnabled(txtShaftPosT, cmbShaftPosTB, rdoShaftPosTF.IsChecked.GetValueOrDefault());
            SetPosEnabled(txtDashPosL, cmbDashPosLB, rdoDashPosLF.IsChecked.GetValueOrDefault());
            SetPosEnabled(txtDashPosT, cmbDashPosTB, rdoDashPosTF.IsChecked.GetValueOrDefault());
            SetPosEnabled(txtTAPosL, cmbTAPosLB, rdoTAPosLF.IsChecked.GetValueOrDefault());
            SetPosEnabled(txtTAPosT, cmbTAPosTB, rdoTAPosTF.IsChecked.GetValueOrDefault());

            // ボディ範囲の初期化・入力・取得
            bool isInput = rdoBodyInput.IsChecked.GetValueOrDefault();
            if (txtBodyL != null)
            {
                txtBodyL.IsEnabled = isInput;
                txtBodyR.IsEnabled = isInput;
                txtBodyT.IsEnabled = isInput;
                txtBodyB.IsEnabled = isInput;

                // The preview runs only once the body boxes exist, because it writes to all four
                // of them.
                UpdateBodyRangePreview();
            }
        }

        /// <summary>ボディ範囲の指定方法に応じて入力欄の表示値を更新する</summary>
        private void UpdateBodyRangePreview()
        {
            // Suppression covers the moments when LoadBodyRangeValues is already filling these
            // boxes.
            if (_suppressBodyRangeEvents) return;

            if (rdoBodyKeep.IsChecked.GetValueOrDefault())
            {
                // 維持: 選択中のボディ範囲の現在の値を表示
                int idx = lstBodyRanges.SelectedIndex;
                if (idx >= 0 && idx < _workingBodyRanges.Count)
                {
                    var current = _workingBodyRanges[idx];
                    txtBodyL.Text = (current.Left_px / PointsPerCm).ToString("0.##");
                    txtBodyR.Text = (current.Right_px / PointsPerCm).ToString("0.##");
                    txtBodyT.Text = (current.Top_px / PointsPerCm).ToString("0.##");
                    txtBodyB.Text = (current.Bottom_px / PointsPerCm).ToString("0.##");
                }
            }
            else if (rdoBodyInit.IsChecked.GetValueOrDefault())
            {
                 // 初期化: 初期値を表示
                 var defaultEntry = new BodyRangeEntry();
                 txtBodyL.Text = (defaultEntry.Left_px / PointsPerCm).ToString("0.##");
                 txtBodyR.Text = (defaultEntry.Right_px / PointsPerCm).ToString("0.##");
                 txtBodyT.Text = (defaultEntry.Top_px / PointsPerCm).ToString("0.##");
                 txtBodyB.Text = (defaultEntry.Bottom_px / PointsPerCm).ToString("0.##");
            }
            else if (rdoBodySelect.IsChecked.GetValueOrDefault())
            {
                // 取得: 現在のスライド・選択オブジェクトから算出
                try
                {
                    var app = AltShift_VSTO.Globals.ThisAddIn.Application;
                    var sel = app.ActiveWindow?.Selection;

                    // This preview needs a shapes selection. A text selection shows "-", whereas
                    // Save_Click's Select branch also accepts text.
                    if (sel != null && sel.Type == PowerPoint.PpSelectionType.ppSelectionShapes && sel.ShapeRange.Count > 0)
                    {
                        // 表示中のスライドが取得できない場合は例外となり "-" 表示になる
                        _ = app.ActivePresentation.Slides[app.ActiveWindow.View.Slide.SlideNumber];
                        
                        float slideW = app.ActivePresentation.PageSetup.SlideWidth;
                        float slideH = app.ActivePresentation.PageSetup.SlideHeight;

                        float minLeft = float.MaxValue, minTop = float.MaxValue;
                        float maxRight = float.MinValue, maxBottom = float.MinValue;

                        // Computes the bounding box of all selected shapes over the 1-based
                        // ShapeRange. For example, shapes at left 100 with width 200 and at left
                        // 250 with width 300 give minLeft 100 and maxRight 550.
                        for (int i = 1; i <= sel.ShapeRange.Count; i++)
                        {
                            var shape = sel.ShapeRange[i];
                            if (shape.Left < minLeft) minLeft = shape.Left;
                            if (shape.Top < minTop) minTop = shape.Top;
                            if (shape.Left + shape.Width > maxRight) maxRight = shape.Left + shape.Width;
                            if (shape.Top + shape.Height > maxBottom) maxBottom = shape.Top + shape.Height;
                        }

                        // Distances are clamped at 0, so a shape that extends past the slide edge
                        // shows 0 rather than a negative value. With the example above on a slide
                        // 960 wide, right = 410.
                        float left_px = Math.Max(0, minLeft);
                        float top_px = Math.Max(0, minTop);
                        float right_px = Math.Max(0, slideW - maxRight);
                        float bottom_px = Math.Max(0, slideH - maxBottom);

                        txtBodyL.Text = (left_px / PointsPerCm).ToString("0.##");
                        txtBodyR.Text = (right_px / PointsPerCm).ToString("0.##");
                        txtBodyT.Text = (top_px / PointsPerCm).ToString("0.##");
                        txtBodyB.Text = (bottom_px / PointsPerCm).ToString("0.##");
                    }
                    else
                    {
                        // "-" marks that there is no measurement. These boxes are disabled in this
                        // mode because isInput is false.
                        txtBodyL.Text = "-";
                        txtBodyR.Text = "-";
                        txtBodyT.Text = "-";
                        txtBodyB.Text = "-";
                    }
                }
                catch
                {
                    txtBodyL.Text = "-";
                    txtBodyR.Text = "-";
                    txtBodyT.Text = "-";
                    txtBodyB.Text = "-";
                }
            }
        }

        /// <summary>
        /// Selects the first item whose text equals content. The foreach cast expects every item to
        /// be a ComboBoxItem. If nothing matches, the selection is unchanged.
        /// </summary>
        private void SelectComboByContent(System.Windows.Controls.ComboBox combo, string content)
        {
            foreach (ComboBoxItem item in combo.Items)
            {
                if (item.Content?.ToString() == content)
                {
                    combo.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Same as SelectComboByContent, but compares each item's Tag text instead of its content.
        /// </summary>
        private void SelectComboByTag(System.Windows.Controls.ComboBox combo, string tag)
        {
            foreach (ComboBoxItem item in combo.Items)
            {
                if (item.Tag?.ToString() == tag)
                {
                    combo.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets one enabled state on up to four controls. Passing null skips that control.
        /// </summary>
        private void SetRgbEnabled(System.Windows.Controls.TextBox r, System.Windows.Controls.TextBox g, System.Windows.Controls.TextBox b,
                                   System.Windows.Controls.Control thick, bool enabled)
        {
            if (r != null) r.IsEnabled = enabled;
            if (g != null) g.IsEnabled = enabled;
            if (b != null) b.IsEnabled = enabled;
            if (thick != null) thick.IsEnabled = enabled;
        }

        /// <summary>
        /// Enables the fixed-position box when useFixed is true, and otherwise the body-relative
        /// combo.
        /// </summary>
        private void SetPosEnabled(System.Windows.Controls.TextBox fixedTxt, System.Windows.Controls.ComboBox bodyCmb, bool useFixed)
        {
            if (fixedTxt != null) fixedTxt.IsEnabled = useFixed;
            if (bodyCmb != null) bodyCmb.IsEnabled = !useFixed;
        }

        /// <summary>
        /// Copies the grid's edits onto the manager's entries, matched by Id. A row whose Id has no
        /// entry is skipped. The manager's converted state is then stored in settings for
        /// SettingsManager.Save to write.
        /// </summary>
        private void SaveShortcutsPage()
        {
            if (_shortcutRows == null) return;

            var manager = KeyboardShortcutManager.Instance;
            foreach (var row in _shortcutRows)
            {
                var entry = manager.Shortcuts.FirstOrDefault(s => s.Id == row.Id);
                if (entry != null)
                {
                    entry.Enabled = row.Enabled;
                    entry.UseAlt = row.UseAlt;
                    entry.UseShift = row.UseShift;
                    entry.UseCtrl = row.UseCtrl;
                    entry.Key = row.Key;
                }
            }
            SettingsManager.Instance.Shortcuts = manager.ToSettings();
        }

        /// <summary>ショートカット行の編集ボタン: キー入力待ちを開始する</summary>
        private void ShortcutEdit_Click(object sender, RoutedEventArgs e)
        {
            // Each edit button's Tag holds the Id of its row, which is used to find the row to
            // capture.
            if (!(sender is Button button)) return;

            string id = button.Tag as string;
            if (string.IsNullOrEmpty(id)) return;

            var row = _shortcutRows?.FirstOrDefault(r => r.Id == id);
            if (row == null) return;

            _capturingRow = row;
            txtCaptureHint.Text = "「" + row.Label + "」のキーを押してください... (Esc でキャンセル)";
            captureBorder.Visibility = Visibility.Visible;
            // Focus goes to the shortcuts page while the hint is visible. The window-level
            // OnPreviewKeyDown handles the capture itself.
            page4.Focus();
        }

        private void CaptureCancel_Click(object sender, RoutedEventArgs e)
        {
            EndCapture();
        }

        /// <summary>
        /// Clears the capture row and hides the hint. Nav_Checked can call this before
        /// captureBorder exists, hence the null check.
        /// </summary>
        private void EndCapture()
        {
            _capturingRow = null;
            if (captureBorder != null)
            {
                captureBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The window-level tunnelling handler sees every key before any control does. When no
        /// capture is active, it returns after the base call and changes nothing.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (_capturingRow == null) return;

            if (e.Key == Key.Escape)
            {
                EndCapture();
                e.Handled = true;
                return;
            }

            // Alt 押下中は実際のキーが SystemKey に入る
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // 修飾キー単独の押下は無視
            if (key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift
                || key == Key.LeftCtrl || key == Key.RightCtrl
                || key == Key.System)
            {
                return;
            }

            bool alt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            // A key without Alt, Shift or Ctrl is not captured and passes through unhandled. The
            // capture keeps waiting.
            if (!alt && !shift && !ctrl) return;

            System.Windows.Forms.Keys wfKey;
            try
            {
                // WinForms Keys values are Windows virtual-key codes, so the WPF key is mapped to
                // its virtual-key number and cast. If the mapping throws, the key press is
                // ignored.
                wfKey = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key);
            }
            catch
            {
                return;
            }

            // 他の有効なショートカットとの重複チェック
            var conflict = _shortcutRows.FirstOrDefault(r =>
                r.Id != _capturingRow.Id && r.Enabled && r.Key == wfKey
                && r.UseAlt == alt && r.UseShift == shift && r.UseCtrl == ctrl);
            if (conflict != null)
            {
                MessageBox.Show("そのキー組み合わせは「" + conflict.Label + "」に既に割り当てられています。", "重複", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Handled = true;
                // After a conflict the capture stays active, so the user can press another
                // combination or Esc.
                return;
            }

            _capturingRow.UseAlt = alt;
            _capturingRow.UseShift = shift;
            _capturingRow.UseCtrl = ctrl;
            _capturingRow.Key = wfKey;
            // The modifier and key setters do not notify the grid, so RefreshKeyDisplay is what
            // updates the shown text.
            _capturingRow.RefreshKeyDisplay();
            EndCapture();
            e.Handled = true;
        }

        /// <summary>ショートカット一覧の1行分の表示データ</summary>
        private class ShortcutRowData : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing fields for the two properties that notify the grid. The other properties are
            /// plain auto-properties and raise no change events.
            /// </summary>
            private bool _enabled;
            private string _keyDisplay;

            public event PropertyChangedEventHandler PropertyChanged;

            private void Notify(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public string Id { get; set; }

            public string Category { get; set; }

            public string Label { get; set; }

            /// <summary>
            /// Raises PropertyChanged on every set, even when the value is unchanged, so a bound
            /// grid checkbox sees each change.
            /// </summary>
            public bool Enabled
            {
                get { return _enabled; }
                set
                {
                    _enabled = value;
                    Notify(nameof(Enabled));
                }
            }

            public bool UseAlt { get; set; }

            public bool UseShift { get; set; }

            public bool UseCtrl { get; set; }

            public System.Windows.Forms.Keys Key { get; set; }

            /// <summary>
            /// The setter is private, so the text changes only through RefreshKeyDisplay.
            /// </summary>
            public string KeyDisplay
            {
                get { return _keyDisplay; }
                private set
                {
                    _keyDisplay = value;
                    Notify(nameof(KeyDisplay));
                }
            }

            /// <summary>
            /// Builds the label in a fixed order: Ctrl, Alt, Shift, then the key. For example,
            /// Shift+Ctrl+A shows as "Ctrl+Shift+A". Keys.None shows "未設定" whatever the modifier
            /// flags are.
            /// </summary>
            public void RefreshKeyDisplay()
            {
                if (Key == System.Windows.Forms.Keys.None)
                {
                    KeyDisplay = "未設定";
                    return;
                }

                var parts = new List<string>();
                if (UseCtrl) parts.Add("Ctrl");
                if (UseAlt) parts.Add("Alt");
                if (UseShift) parts.Add("Shift");
                parts.Add(Key.ToString());
                KeyDisplay = string.Join("+", parts);
            }
        }
    }
}
