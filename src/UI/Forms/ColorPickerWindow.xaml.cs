/*
 * Edits an ordered list of custom colors that the caller passes in and reads back as OLE color
 * integers. The caller fills the list with SetExistingColors before showing the window, then
 * checks IsSaved and SavedOleColors after it closes. The hex box and the R/G/B boxes mirror each
 * other through their TextChanged handlers, and _updating stops each update from echoing back.
 * Clicking a swatch selects it and loads its value into the boxes; add, delete and move mark the
 * list dirty, and closing with unsaved changes asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrawingColor = System.Drawing.Color;
using DrawingColorTranslator = System.Drawing.ColorTranslator;
using MediaColor = System.Windows.Media.Color;
using MediaColors = System.Windows.Media.Colors;

namespace WelbeLix.VSTO.UI.Forms
{
    /// <summary>
    /// Pairs the WPF color shown in a swatch with the OLE integer that is handed back to the caller
    /// on save.
    /// </summary>
    public class CustomColorItem
    {
        public MediaColor Color { get; set; }
        public int OleColor { get; set; }
    }

    public partial class ColorPickerWindow : Window
    {
        /// <summary>
        /// Set while a handler writes to the input boxes, so the TextChanged handlers this triggers
        /// return at once instead of rewriting the box that started the change.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Raised by add, delete and move; together with _saved it decides whether Window_Closing
        /// asks before closing.
        /// </summary>
        private bool _dirty;
        private bool _saved;

        private CustomColorItem _selectedItem;
        private Border _selectedBorder;

        public bool IsSaved => _saved;
        /// <summary>
        /// Stays null unless the user saves; then holds the OLE values in the order shown.
        /// </summary>
        public List<int> SavedOleColors { get; private set; }
        public ObservableCollection<CustomColorItem> ExistingColors { get; } = new ObservableCollection<CustomColorItem>();

        public ColorPickerWindow()
        {
            InitializeComponent();
            existingColorsList.ItemsSource = ExistingColors;
        }

        // 外部から既存の色を受け取る
        public void SetExistingColors(IEnumerable<int> oleColors)
        {
            ExistingColors.Clear();
            foreach (int oleColor in oleColors)
            {
                // FromOle returns a System.Drawing color, and only its R, G and B are copied into
                // the media color used for display.
                DrawingColor dc = DrawingColorTranslator.FromOle(oleColor);
                ExistingColors.Add(new CustomColorItem
                {
                    Color = MediaColor.FromRgb(dc.R, dc.G, dc.B),
                    OleColor = oleColor
                });
            }
        }

        // ── Hex 入力 ────────────────────────────────────────────

        private void TxtHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text boxes can raise TextChanged while InitializeComponent is still creating the
            // others, hence the null checks.
            if (_updating || txtR == null || txtG == null || txtB == null) return;
            string hex = txtHex.Text.Trim();
            // Input is accepted with or without the leading '#', but only the full six-digit form
            // passes: "2D64A0" becomes "#2D64A0" and gives R 45, G 100, B 160.
            if (!hex.StartsWith("#")) hex = "#" + hex;
            if (hex.Length != 7) return;
            try
            {
                // Text that is seven characters long but not valid hex throws here, and the empty
                // catch leaves the other boxes as they were.
                var color = (MediaColor)ColorConverter.ConvertFromString(hex);
                _updating = true;
                txtR.Text = color.R.ToString();
                txtG.Text = color.G.ToString();
                txtB.Text = color.B.ToString();
                colorPreview.Background = new SolidColorBrush(color);
                _updating = false;
            }
            catch { }
        }

        // ── R/G/B 入力 ──────────────────────────────────────────

        private void TxtRgb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updating || txtHex == null || txtR == null || txtG == null || txtB == null) return;
            // byte.TryParse rejects anything outside 0 to 255, so while a box holds "256" or is
            // empty, the hex box and preview keep their old values.
            if (!byte.TryParse(txtR.Text, out byte r)) return;
            if (!byte.TryParse(txtG.Text, out byte g)) return;
            if (!byte.TryParse(txtB.Text, out byte b)) return;
            var color = MediaColor.FromRgb(r, g, b);
            _updating = true;
            // Formats each channel as two uppercase hex digits: 45, 100, 160 gives "#2D64A0".
            txtHex.Text = $"#{r:X2}{g:X2}{b:X2}";
            colorPreview.Background = new SolidColorBrush(color);
            _updating = false;
        }

        // ── スウォッチクリック → 選択＋入力欄に反映 ─────────────

        private void ColorSwatch_Click(object sender, MouseButtonEventArgs e)
        {
            // 前の選択を解除
            if (_selectedBorder != null)
                _selectedBorder.BorderBrush = new SolidColorBrush(MediaColors.Transparent);

            var border = sender as Border;
            var item = border?.Tag as CustomColorItem;
            if (item == null) return;

            _selectedItem = item;
            _selectedBorder = border;
            border.BorderBrush = new SolidColorBrush(MediaColor.FromRgb(45, 100, 160));

            UpdateSelectionButtons();

            // All four boxes are filled under _updating so their TextChanged handlers do not
            // recompute each other from half-written values.
            _updating = true;
            txtR.Text = item.Color.R.ToString();
            txtG.Text = item.Color.G.ToString();
            txtB.Text = item.Color.B.ToString();
            txtHex.Text = $"#{item.Color.R:X2}{item.Color.G:X2}{item.Color.B:X2}";
            colorPreview.Background = new SolidColorBrush(item.Color);
            _updating = false;
        }

        private void UpdateSelectionButtons()
        {
            bool hasSel = _selectedItem != null;
            btnDelete.IsEnabled = hasSel;
            if (hasSel)
            {
                // With three colors, index 0 enables only move-right and index 2 only move-left; a
                // single color disables both.
                int idx = ExistingColors.IndexOf(_selectedItem);
                btnMoveLeft.IsEnabled = idx > 0;
                btnMoveRight.IsEnabled = idx < ExistingColors.Count - 1;
            }
            else
            {
                btnMoveLeft.IsEnabled = false;
                btnMoveRight.IsEnabled = false;
            }
        }

        private void BtnMoveLeft_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem == null) return;
            int idx = ExistingColors.IndexOf(_selectedItem);
            if (idx <= 0) return;
            // Move keeps the same item object, so _selectedItem still points at the moved color,
            // and the buttons are recomputed from its new index.
            ExistingColors.Move(idx, idx - 1);
            _dirty = true;
            UpdateSelectionButtons();
        }

        private void BtnMoveRight_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem == null) return;
            int idx = ExistingColors.IndexOf(_selectedItem);
            if (idx < 0 || idx >= ExistingColors.Count - 1) return;
            ExistingColors.Move(idx, idx + 1);
            _dirty = true;
            UpdateSelectionButtons();
        }

        // ── 追加・削除 ───────────────────────────────────────────

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!byte.TryParse(txtR.Text, out byte r) ||
                !byte.TryParse(txtG.Text, out byte g) ||
                !byte.TryParse(txtB.Text, out byte b))
            {
                MessageBox.Show("RGB の値は 0〜255 の整数で入力してください。",
                    "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var mediaColor = MediaColor.FromRgb(r, g, b);

            // 重複チェック（R-G-B のみ）
            foreach (var existing in ExistingColors)
            {
                if (existing.Color.R == r && existing.Color.G == g && existing.Color.B == b)
                {
                    MessageBox.Show("この色は既に追加されています。",
                        "重複", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // ToOle packs the channels as R + G×256 + B×65536, so 45, 100, 160 becomes 10511405.
            // The new item is not selected.
            int ole = DrawingColorTranslator.ToOle(DrawingColor.FromArgb(r, g, b));
            ExistingColors.Add(new CustomColorItem { Color = mediaColor, OleColor = ole });
            _dirty = true;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem == null) return;
            ExistingColors.Remove(_selectedItem);
            _selectedItem = null;
            _selectedBorder = null;
            _dirty = true;
            UpdateSelectionButtons();
        }

        // ── 登録（変更を保存してダイアログを閉じる）─────────────

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SavedOleColors = new List<int>();
            foreach (var item in ExistingColors)
                SavedOleColors.Add(item.OleColor);
            // _saved is set before closing so that Window_Closing, raised by the close, does not
            // ask about unsaved changes.
            _saved = true;
            _dirty = false;
            DialogResult = true;
            Close();
        }

        // ── 閉じる（変更を保存せずに閉じる）───────────────

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        // ESC でキャンセル（Closing ハンドラ経由で未保存チェックあり）
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        // 閉じるとき未保存の変更があれば確認
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs for every way of closing, including ESC and the title bar; answering No cancels
            // the close and keeps the edits.
            if (_dirty && !_saved)
            {
                var result = MessageBox.Show(
                    "変更内容が登録されていません。閉じてもよろしいですか？",
                    "確認", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No) e.Cancel = true;
            }
        }
    }
}
