/*
 * Dialog that passes the search text, replacement and match-case option to TextLogic.ReplaceWords;
 * it stays open after each run so several replacements can be made in turn.
 */
using System;
using System.Windows;
using WelbeLix.VSTO.Logic;

namespace WelbeLix.VSTO.UI.Forms
{
    /// <summary>
    /// ReplaceWordsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ReplaceWordsWindow : Window
    {
        public ReplaceWordsWindow()
        {
            InitializeComponent();
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Only the search box is required; an empty replacement is passed through as is.
            if (string.IsNullOrEmpty(txtSearch.Text))
            {
                MessageBox.Show("検索する文字列を入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Logic層のメソッドを呼び出し
                TextLogic.ReplaceWords(txtSearch.Text, txtReplace.Text, chkMatchCase.IsChecked ?? false);

                // Shown whenever ReplaceWords returns without throwing.
                MessageBox.Show("置換が完了しました。", "完了", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception)
            {
                MessageBox.Show("置換中にエラーが発生しました。操作をやり直してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
