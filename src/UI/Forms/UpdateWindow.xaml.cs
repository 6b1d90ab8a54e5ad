/*
 * Window that shows the current and latest version and offers three choices: close, skip the
 * latest version by saving it to settings, or download and install the update. Installing asks for
 * confirmation, locks the buttons and reports progress through the bar. On success it clears the
 * skipped version and quits PowerPoint; on failure it shows a red message and unlocks the buttons.
 * Version data comes from the shared UpdateChecker instance.
 */
using System;
using System.Windows;
using WelbeLix.VSTO.Core;
using AltShift_VSTO;

namespace WelbeLix.VSTO.UI.Forms
{
    /// <summary>
    /// アップデート通知ウィンドウ。
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();

            var checker = UpdateChecker.Instance;
            // A null LatestVersion interpolates as empty text, leaving only "v" after the arrow.
            VersionText.Text = $"v{UpdateChecker.CurrentVersion} → v{checker.LatestVersion}";
        }

        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            var checker = UpdateChecker.Instance;
            // Skipping is recorded only when a latest version is known; the window closes either
            // way.
            if (checker.LatestVersion != null)
            {
                SettingsManager.Instance.SkippedVersion = checker.LatestVersion.ToString();
                SettingsManager.Save();
            }
            Close();
        }

        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // 確認ダイアログ
            var result = MessageBox.Show(
                "更新を適用するために PowerPoint を再起動します。よろしいですか？",
                "AltShift アップデート",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.OK) return;

            // Disabling all three buttons stops a second click from starting another install or
            // closing the window mid-download.
            UpdateButton.IsEnabled = false;
            LaterButton.IsEnabled = false;
            SkipButton.IsEnabled = false;
            ProgressBar.Visibility = Visibility.Visible;
            StatusText.Visibility = Visibility.Collapsed;
            StatusText.Text = "";

            bool success = await UpdateChecker.Instance.DownloadAndInstallAsync(progress =>
            {
                // The bar is set through the dispatcher so the callback can update it whatever
                // thread it runs on.
                Dispatcher.Invoke(() => ProgressBar.Value = progress);
            });

            if (success)
            {
                // SkippedVersion をクリアして次回起動時は通常チェックするようにする
                SettingsManager.Instance.SkippedVersion = "";
                SettingsManager.Save();

                StatusText.Text = "更新が完了しました。PowerPoint を再起動します…";
                StatusText.Visibility = Visibility.Visible;
                ProgressBar.Visibility = Visibility.Collapsed;
                UpdateButton.Visibility = Visibility.Collapsed;
                SkipButton.Visibility = Visibility.Collapsed;
                LaterButton.Visibility = Visibility.Collapsed;

                // PowerPoint 終了
                try
                {
                    // Any exception from quitting is swallowed, so the completion message stays
                    // shown.
                    Globals.ThisAddIn.Application.Quit();
                }
                catch { }
            }
            else
            {
                StatusText.Text = "更新に失敗しました。後でもう一度お試しください。";
                StatusText.Foreground = System.Windows.Media.Brushes.Red;
                StatusText.Visibility = Visibility.Visible;
                ProgressBar.Visibility = Visibility.Collapsed;

                // Re-enabling the buttons lets the user retry, skip or close after a failed
                // install.
                UpdateButton.IsEnabled = true;
                LaterButton.IsEnabled = true;
                SkipButton.IsEnabled = true;
            }
        }
    }
}
