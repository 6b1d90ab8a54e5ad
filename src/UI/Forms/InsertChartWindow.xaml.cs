/*
 * Dialog that reads a row and column count plus a dashed-line option, passes them to
 * InsertLogic.CreateChart and closes with DialogResult true once it returns.
 */
using System.Windows;
using WelbeLix.VSTO.Logic;

namespace WelbeLix.VSTO.UI.Forms
{
    /// <summary>
    /// InsertChartWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InsertChartWindow : Window
    {
        public InsertChartWindow()
        {
            InitializeComponent();
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtRow.Text, out int r) && int.TryParse(txtCol.Text, out int c))
            {
                // Both values must parse as integers and be at least 1; "3" and "0" parse but land
                // in the second message.
                if (r > 0 && c > 0)
                {
                    // An indeterminate checkbox (null) counts as unchecked.
                    InsertLogic.CreateChart(r, c, chkDashedLine.IsChecked ?? false);

                    // 成功したら閉じる
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("行数と列数は1以上の数値を入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("有効な数値を入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
