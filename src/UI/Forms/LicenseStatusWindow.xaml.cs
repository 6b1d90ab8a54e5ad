/*
 * Shows the current license state from LicenseManager.Instance as a coloured badge, detail text,
 * masked key and expiry date, and chooses which action buttons are visible for that state.
 * LoadStatus does all of this in one pass; it runs from the constructor and again after a
 * successful activation dialog. The remaining handlers offer deactivation after a confirmation,
 * activation through an owned ActivationWindow, purchase and subscription-management pages in the
 * browser, and uninstall instructions.
 */
using System;
using WelbeLix.VSTO.Core;

namespace WelbeLix.VSTO.UI.Forms
{
    /// <summary>
    /// Hien thi thong tin ban quyen chi tiet (trang thai, ma key, ngay het han).
    /// </summary>
    public partial class LicenseStatusWindow : System.Windows.Window
    {
        public LicenseStatusWindow()
        {
            InitializeComponent();
            LoadStatus();
        }

        private void LoadStatus()
        {
            var mgr = LicenseManager.Instance;
            // Every branch of the switch assigns all four values, which the compiler requires
            // before SetBadge and the detail text use them.
            string badgeBg, badgeFg, badgeLabel, detail;

            switch (mgr.Status)
            {
                case LicenseStatus.Active:
                    badgeBg = "#D1FAE5"; badgeFg = "#065F46";
                    badgeLabel = "有効 (Active)";
                    // Active shows the next billing date when an expiry date is known, otherwise a
                    // generic message.
                    if (mgr.DisplayExpiresAt.HasValue)
                        detail = "ご契約中。次回課金日: " + FormatDateUtc(mgr.DisplayExpiresAt.Value);
                    else
                        detail = "ライセンスは有効です。すべての機能をご利用いただけます。";
                    break;
                case LicenseStatus.Cancelled:
                    badgeBg = "#FEF3C7"; badgeFg = "#92400E";
                    badgeLabel = "解約済み（有効期間内）";
                    // Cancelled uses the same date as the last day the license stays usable.
                    if (mgr.DisplayExpiresAt.HasValue)
                        detail = "次回課金は停止されています。" + FormatDateUtc(mgr.DisplayExpiresAt.Value) + " まで利用可能です。";
                    else
                        detail = "サブスクリプションが解約されました。";
                    break;
                case LicenseStatus.GracePeriod:
                    badgeBg = "#FEF3C7"; badgeFg = "#92400E";
                    badgeLabel = "更新確認中";
                    detail = "サブスクリプションの更新を確認中です。しばらくお待ちください。";
                    break;
                case LicenseStatus.Trial:
                    int days = mgr.DaysRemainingInTrial;
                    badgeBg = "#DBEAFE"; badgeFg = "#1E40AF";
                    badgeLabel = $"試用期間中 (残り {days} 日)";
                    detail = "無料試用期間中です。ライセンスキーを入力すると製品版に切り替わります。";
                    break;
                case LicenseStatus.Expired:
                    badgeBg = "#FEE2E2"; badgeFg = "#991B1B";
                    badgeLabel = "期限切れ"; detail = "サブスクリプションをご契約ください。";
                    break;
                case LicenseStatus.TrialExpired:
                    badgeBg = "#FEE2E2"; badgeFg = "#991B1B";
                    badgeLabel = "試用期間終了"; detail = "無料試用期間が終了しました。ライセンスをご購入ください。";
                    break;
                // Any status not listed, including a machine without a key, falls here.
                default:
                    badgeBg = "#F3F4F6"; badgeFg = "#374151";
                    badgeLabel = "未認証"; detail = "ライセンスキーが未入力です。";
                    break;
            }

            SetBadge(badgeBg, badgeFg, badgeLabel);
            txtStatusDetail.Text = detail;

            var key = mgr.LicenseKey;
            if (!string.IsNullOrEmpty(key))
            {
                // The first eight characters stay visible and the rest become asterisks of the
                // same length: "ABCDE-FGHIJ-KLMNO" (17 characters) shows as "ABCDE-FG*********".
                // Keys of eight characters or fewer are shown in full.
                txtKeyMasked.Text = key.Length > 8
                    ? key.Substring(0, 8) + new string('*', key.Length - 8)
                    : key;
                // LoadStatus only ever makes the two key buttons visible and never hides them, so
                // after activation BtnActivate_Click collapses the activate button itself before
                // reloading.
                btnDeactivate.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtKeyMasked.Text = "（未登録）";
                btnActivate.Visibility = System.Windows.Visibility.Visible;
            }

            // Purchase is offered in every status except Active, Cancelled and GracePeriod, so
            // trial and expired users see it.
            bool showBuy = mgr.Status == LicenseStatus.Active || mgr.Status == LicenseStatus.Cancelled
                           || mgr.Status == LicenseStatus.GracePeriod;
            btnBuy.Visibility = showBuy ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Cancelling a subscription is offered only while the status is Active.
            btnCancelSubscription.Visibility = mgr.Status == LicenseStatus.Active
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (mgr.DisplayExpiresAt.HasValue)
                txtExpiry.Text = FormatDateUtc(mgr.DisplayExpiresAt.Value);
            else
                txtExpiry.Text = "—";
        }

        private static string FormatDateUtc(DateTime utcDate)
        {
            // No time-zone conversion happens here; the value is formatted as given with a "(UTC)"
            // suffix, and the "/" in the pattern is replaced by the current culture's date
            // separator.
            return $"{utcDate:yyyy/MM/dd} (UTC)";
        }

        private void SetBadge(string background, string foreground, string label)
        {
            // ColorConverter parses the hex strings chosen in LoadStatus; the detail text reuses
            // the label's foreground colour.
            statusBadge.Background = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(background));
            txtStatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(foreground));
            txtStatusLabel.Text = label;
            txtStatusDetail.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(foreground));
        }

        private async void BtnDeactivate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var r = System.Windows.MessageBox.Show(
                "このPCのライセンスを解除しますか？\n解除後は再度アクティベーションが必要です。",
                "ライセンス解除の確認",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Warning);

            // Any answer other than Yes, including closing the box, aborts.
            if (r != System.Windows.MessageBoxResult.Yes) return;

            // The button stays disabled during the request to block a second click, and it is
            // re-enabled only on failure, since success closes the window without reloading.
            btnDeactivate.IsEnabled = false;
            var (success, msg) = await LicenseManager.Instance.DeactivateAsync();

            if (success)
            {
                System.Windows.MessageBox.Show(
                    "ライセンスを解除しました。",
                    "完了",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
                Close();
            }
            else
            {
                System.Windows.MessageBox.Show(msg, "エラー",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                btnDeactivate.IsEnabled = true;
            }
        }

        private void BtnActivate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The activation dialog is modal and owned by this window, and the status is reloaded
            // only when it reports success.
            var dlg = new ActivationWindow { Owner = this };
            if (dlg.ShowDialog() == true)
            {
                btnActivate.Visibility = System.Windows.Visibility.Collapsed;
                LoadStatus();
            }
        }

        private void BtnBuy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/#pricing") { UseShellExecute = true });
        }

        private async void BtnCancelSubscription_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // After confirmation, a management page for the stored key is requested from
            // LicenseClient; a null or empty answer falls back to the pricing page.
            var r = System.Windows.MessageBox.Show(
                "ブラウザでサブスクリプション管理ページを開きます。\nStripe のカスタマーポータルから解約手続きを行ってください。",
                "サブスクリプションの解約",
                System.Windows.MessageBoxButton.OKCancel,
                System.Windows.MessageBoxImage.Information);
            if (r != System.Windows.MessageBoxResult.OK) return;

            try
            {
                var url = await LicenseClient.GetPortalUrlAsync(LicenseManager.Instance.LicenseKey);
                if (!string.IsNullOrEmpty(url))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                }
                else
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/#pricing") { UseShellExecute = true });
                }
            }
            catch
            {
                System.Windows.MessageBox.Show(
                    "サブスクリプション管理ページを開けませんでした。\nvendor.example からお問い合わせください。",
                    "エラー",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Only shows instructions; nothing is uninstalled from here.
        /// </summary>
        private void BtnUninstall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                "以下のいずれかの方法でアンインストールできます。\n\n" +
                "【Windows 10 / 11】\n" +
                "設定 → アプリ → WelbeLix for PowerPoint → アンインストール\n\n" +
                "【コントロールパネル】\n" +
                "コントロールパネル → プログラムと機能\n" +
                "→ WelbeLix for PowerPoint → アンインストール",
                "アンインストール方法",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        private void BtnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
