/*
 * Collects a license key through a 5×5 grid of single-character text boxes, joins it into five
 * hyphen-separated groups, and sends it to LicenseManager for activation once the agreement box is
 * checked. Typing, key presses and pasting are intercepted on every box, so each box holds at most
 * one uppercase letter or digit and focus moves along the grid in reading order. After each edit
 * UpdateActivationButton re-checks IsActivationReady, which reads the grid back through
 * GetLicenseKey together with the checkbox. The window closes with DialogResult true after a
 * successful activation, or false when the user chooses to continue later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeLix.VSTO.Core;

namespace WelbeLix.VSTO.UI.Forms
{
    /// <summary>
    /// Nhap ma ban quyen & xac nhan dong y dieu khoan truoc khi kich hoat.
    /// </summary>
    public partial class ActivationWindow : Window
    {
        /// <summary>
        /// Opened in the default browser through the shell by BtnBuy_Click, the same way as the
        /// terms and privacy links.
        /// </summary>
        private const string PurchaseUrl = "https://vendor.example/purchase";
        private const string TermsUrl = "https://vendor.example/terms";
        private const string PrivacyUrl = "https://vendor.example/privacy";

        /// <summary>
        /// Boxes in reading order, row by row, so box j of group i sits at index i * 5 + j;
        /// GetLicenseKey and every focus move depend on this order, and the list is null until
        /// InitKeyBoxes runs in the constructor.
        /// </summary>
        private List<TextBox> _keyBoxes;

        public ActivationWindow()
        {
            InitializeComponent();
            InitKeyBoxes();
            UpdateTrialInfo();
        }

        // =====================================================
        // O NHAP MA: Khoi tao va thiet lap su kien
        // =====================================================

        private void InitKeyBoxes()
        {
            _keyBoxes = new List<TextBox>
            {
                kb00, kb01, kb02, kb03, kb04,
                kb10, kb11, kb12, kb13, kb14,
                kb20, kb21, kb22, kb23, kb24,
                kb30, kb31, kb32, kb33, kb34,
                kb40, kb41, kb42, kb43, kb44,
            };

            foreach (var box in _keyBoxes)
            {
                box.PreviewTextInput += KeyBox_PreviewTextInput;
                box.PreviewKeyDown += KeyBox_PreviewKeyDown;
                box.GotFocus += (s, _) => ((TextBox)s).SelectAll();
                // A paste handler lets a whole copied key spread across all boxes instead of
                // landing in the single box that has focus.
                DataObject.AddPastingHandler(box, KeyBox_Pasting);
            }
        }

        // Xu Ly Nhap Chu (Input Tu Dong Nhay O)
        private void KeyBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var box = (TextBox)sender;
            // Only the first character of the composed text is kept, uppercased; empty text yields
            // '\0', which fails the letter-or-digit check.
            char c = e.Text.ToUpperInvariant().FirstOrDefault();

            if (char.IsLetterOrDigit(c))
            {
                // The box's text is replaced rather than appended to, and focus then moves on; the
                // last box keeps focus.
                box.Text = c.ToString();
                int index = _keyBoxes.IndexOf(box);
                if (index < _keyBoxes.Count - 1)
                {
                    _keyBoxes[index + 1].Focus();
                }
            }
            // The input is marked handled even when it is rejected, so WPF never inserts text
            // itself and spaces or symbols never reach a box.
            e.Handled = true;
            UpdateActivationButton();
        }

        // Bắt phím Xóa, Enter & Mũi tên
        private void KeyBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var box = (TextBox)sender;
            int index = _keyBoxes.IndexOf(box);

            switch (e.Key)
            {
                case Key.Back:
                    // Backspace first clears the current box; on an already empty box it steps
                    // back and clears the previous one, so repeated presses erase the key from the
                    // end. On an empty first box nothing happens.
                    if (box.Text.Length > 0) box.Text = "";
                    else if (index > 0)
                    {
                        _keyBoxes[index - 1].Focus();
                        _keyBoxes[index - 1].Text = "";
                    }
                    e.Handled = true;
                    UpdateActivationButton();
                    break;

                case Key.Delete:
                    box.Text = "";
                    e.Handled = true;
                    UpdateActivationButton();
                    break;

                // Arrow keys are handled so the caret does not move inside a one-character box;
                // they stop at either end of the grid rather than wrapping.
                case Key.Left:
                    if (index > 0) _keyBoxes[index - 1].Focus();
                    e.Handled = true;
                    break;

                case Key.Right:
                    if (index < _keyBoxes.Count - 1) _keyBoxes[index + 1].Focus();
                    e.Handled = true;
                    break;

                // Return activates only when the button is enabled, so it obeys the same readiness
                // rule as a click.
                case Key.Return:
                    if (btnActivate.IsEnabled) BtnActivate_Click(sender, null);
                    break;
            }
        }

        // Xu Ly Dan Ma Ban Quyen (Paste Toan Bo Ma Dai 25 Ky Tu)
        private void KeyBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Clipboard content that is not text is ignored, and the paste is still cancelled
            // below.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string raw = (string)e.DataObject.GetData(typeof(string));
                // Separators and spaces are stripped, so "ab12-cd34" becomes "AB12CD34", which
                // fills the first eight boxes.
                string cleaned = new string(raw.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
                if (cleaned.Length > 0)
                {
                    FillKeyBoxes(cleaned);
                }
            }
            // The default paste is always cancelled so raw clipboard text never lands in the
            // single box.
            e.CancelCommand();
        }

        private void FillKeyBoxes(string text)
        {
            for (int i = 0; i < _keyBoxes.Count; i++)
            {
                // Filling always starts at the first box, whichever box received the paste;
                // characters beyond the 25th are dropped and boxes past the end of the text are
                // cleared.
                _keyBoxes[i].Text = i < text.Length ? text[i].ToString() : "";
            }
            // Focus goes to the first empty box, such as index 8 for eight characters, and is
            // clamped to the last box when 25 or more arrive.
            int lastFilled = Math.Min(text.Length, _keyBoxes.Count - 1);
            _keyBoxes[lastFilled].Focus();
            UpdateActivationButton();
        }

        // Lay Ma Key Ghep Noi Hoan Chinh
        private string GetLicenseKey()
        {
            // Empty boxes add nothing, so a partial key keeps all four hyphens: three filled boxes
            // give "ABC----".
            string[] segments = new string[5];
            for (int i = 0; i < 5; i++)
            {
                var sb = new System.Text.StringBuilder();
                for (int j = 0; j < 5; j++)
                {
                    sb.Append(_keyBoxes[i * 5 + j].Text);
                }
                segments[i] = sb.ToString();
            }
            return string.Join("-", segments);
        }

        private void UpdateActivationButton()
        {
            btnActivate.IsEnabled = IsActivationReady();
            // Any edit also hides the previous activation error.
            txtError.Visibility = Visibility.Collapsed;
        }

        // =====================================================
        // HIEN THI THONG TIN TRANG THAI BAN QUYEN
        // =====================================================

        private void UpdateTrialInfo()
        {
            // Trial shows the remaining days; TrialExpired also hides the Later button, leaving
            // activation as the only way forward in this window.
            var status = LicenseManager.Instance.Status;

            switch (status)
            {
                case LicenseStatus.Trial:
                    int days = LicenseManager.Instance.DaysRemainingInTrial;
                    txtTrialInfo.Text = $"現在、無料試用期間中です（残り {days} 日）。ライセンスキーを入力して製品版に切り替えてください。";
                    break;

                case LicenseStatus.TrialExpired:
                    txtTrialInfo.Text = "無料試用期間が終了しました。ご利用を継続するにはライセンスキーが必要です。";
                    btnLater.Visibility = Visibility.Collapsed;
                    break;

                default:
                    txtTrialInfo.Text = "ライセンスキーを入力してアドインを有効化してください。";
                    break;
            }
        }

        private bool IsActivationReady()
        {
            string key = GetLicenseKey();
            // Hyphens are removed before counting, so readiness needs at least 10 filled boxes out
            // of 25.
            bool validLength = key.Replace("-", "").Length >= 10;
            bool agreed = chkAgree.IsChecked == true;
            
            return validLength && agreed;
        }

        private void ChkAgree_Changed(object sender, RoutedEventArgs e)
        {
            // Unlike UpdateActivationButton, toggling the checkbox leaves any visible error
            // message in place.
            btnActivate.IsEnabled = IsActivationReady();
        }

        private void Hyperlink_Terms_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(TermsUrl) { UseShellExecute = true });
        }

        private void Hyperlink_Privacy_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(PrivacyUrl) { UseShellExecute = true });
        }

        /// <summary>
        /// Inputs are locked while the request is awaited; on failure the message is shown inline
        /// and the entered key stays in place so it can be corrected.
        /// </summary>
        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            SetBusy(true);
            txtError.Visibility = Visibility.Collapsed;

            var (success, message) = await LicenseManager.Instance.ActivateAsync(GetLicenseKey());

            SetBusy(false);

            if (success)
            {
                MessageBox.Show("ライセンスの認証が完了しました。", "認証成功", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            else
            {
                txtError.Text = message;
                txtError.Visibility = Visibility.Visible;
            }
        }

        private void BtnLater_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(PurchaseUrl) { UseShellExecute = true });
        }

        private void SetBusy(bool busy)
        {
            progressBar.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            txtProgress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            foreach (var box in _keyBoxes)
            {
                box.IsEnabled = !busy;
            }
            // After a busy period the button comes back only if the key and agreement still pass
            // IsActivationReady.
            btnActivate.IsEnabled = !busy && IsActivationReady();
            btnLater.IsEnabled = !busy;
            chkAgree.IsEnabled = !busy;
        }
    }
}
