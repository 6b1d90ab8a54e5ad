/*
 * Dialog that numbers the selected shapes, either filling each with a number or replacing a given
 * text with it, in left-top or selection order. The order and mode are loaded from the
 * SettingsManager singleton on open, and they are written back and saved only after a run
 * succeeds. The replace-target box is enabled only in replace mode, and the radio buttons' change
 * handler keeps it in step.
 */
using System;
using System.Windows;
using System.Windows.Media;
using WelbeLix.VSTO.Core;
using WelbeLix.VSTO.Logic;
using Microsoft.Office.Interop.PowerPoint;

namespace WelbeLix.VSTO.UI.Forms
{
    public partial class SerialNumberWindow : System.Windows.Window
    {
        // 有効/無効時のラベル文字色
        private static readonly Brush EnabledForeground =
            new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
        /// <summary>
        /// Static, so every window shares these two brushes rather than creating new ones on each
        /// toggle.
        /// </summary>
        private static readonly Brush DisabledForeground =
            new SolidColorBrush(Color.FromRgb(0xAA, 0xAA, 0xAA));

        public SerialNumberWindow()
        {
            InitializeComponent();
            LoadSettings();
        }

        // 設定を読み込み、UIに反映する
        private void LoadSettings()
        {
            var settings = SettingsManager.Instance;

            // 順序
            rdoLeftTop.IsChecked = settings.SerialNumber_Order_LeftTop;
            // Each pair is set from one stored flag, so exactly one radio button of the pair
            // starts checked.
            rdoSelection.IsChecked = !settings.SerialNumber_Order_LeftTop;

            // 方式
            rdoFillIn.IsChecked = settings.SerialNumber_Style_FillIn;
            rdoReplace.IsChecked = !settings.SerialNumber_Style_FillIn;

            UpdateStyleControls();
        }

        // ラジオボタンのチェック/解除時に表示を更新する
        private void StyleRadio_Changed(object sender, RoutedEventArgs e)
        {
            UpdateStyleControls();
        }

        // 連番方式に応じて、置換対象欄の使用可否・ラベル文字色を切り替える
        private void UpdateStyleControls()
        {
            // StyleRadio_Changed fires while InitializeComponent sets the radios' initial state,
            // before this box exists; LoadSettings calls this again once everything is built.
            if (txtReplaceNum == null) return;

            bool isReplace = rdoReplace.IsChecked == true;
            txtReplaceNum.IsEnabled = isReplace;
            lblReplaceNum.Foreground = isReplace ? EnabledForeground : DisabledForeground;
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            // 入力チェック (開始番号は共通)
            if (!int.TryParse(txtStartNum.Text, out int startNum))
            {
                MessageBox.Show("開始番号には有効な数値を入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // 選択範囲の取得 (図形選択 または 枠選択)
                Selection sel = AltShift_VSTO.Globals.ThisAddIn.Application.ActiveWindow.Selection;
                // A text selection still exposes ShapeRange for the shape holding the text, so
                // both selection types can be numbered.
                if (sel.Type != PpSelectionType.ppSelectionShapes &&
                    sel.Type != PpSelectionType.ppSelectionText)
                {
                    MessageBox.Show("図形を選択してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var shapeRange = sel.ShapeRange;

                // A null radio state falls back to left-top order.
                bool isLeftTop = rdoLeftTop.IsChecked ?? true;

                if (rdoFillIn.IsChecked == true)
                {
                    // ========================================
                    // 方式1: 塗りつぶし
                    // ========================================
                    TextLogic.FillInNumbers(shapeRange, startNum, isLeftTop);
                }
                else
                {
                    // ========================================
                    // 方式2: 置き換え
                    // ========================================
                    if (string.IsNullOrEmpty(txtReplaceNum.Text))
                    {
                        // The replace target is checked only in replace mode, and only after the
                        // selection check.
                        MessageBox.Show("置換対象のテキストを入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    TextLogic.ReplaceNumbers(shapeRange, startNum, txtReplaceNum.Text, isLeftTop);
                }

                // 設定の保存
                var settings = SettingsManager.Instance;
                // Stores both flags of each pair, although LoadSettings reads only the LeftTop and
                // FillIn ones.
                settings.SerialNumber_Order_LeftTop = rdoLeftTop.IsChecked ?? false;
                settings.SerialNumber_Order_Selection = rdoSelection.IsChecked ?? false;
                settings.SerialNumber_Style_FillIn = rdoFillIn.IsChecked ?? false;
                settings.SerialNumber_Style_Replace = rdoReplace.IsChecked ?? false;
                // Reached only when numbering did not throw; cancelling or a failed run leaves the
                // stored settings unchanged.
                SettingsManager.Save();

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception)
            {
                // Any exception from the selection or numbering calls lands here and keeps the
                // window open.
                MessageBox.Show("実行中にエラーが発生しました。操作をやり直してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
