/*
 * Dialog that turns a fill percentage and a start percentage into degrees for
 * InsertLogic.InsertHarveyBall; preset radio buttons copy their label into the percentage box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelbeLix.VSTO.Logic;

namespace WelbeLix.VSTO.UI.Forms
{
    public partial class InsertCustomHarveyBallWindow : Window
    {
        public InsertCustomHarveyBallWindow()
        {
            InitializeComponent();
        }

        // プリセットラジオボタンが選ばれたら、テキスト入力欄を更新する
        private void Preset_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent before txtAngle exists. The preset's
            // label text then goes through the same parsing as typed input.
            if (sender is RadioButton rb && txtAngle != null)
            {
                // RadioButtonの Content を取り出して表示
                txtAngle.Text = rb.Content.ToString();
            }
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            if (float.TryParse(txtAngle.Text, out float percent) &&
                float.TryParse(txtStart.Text, out float start))
            {
                // Both values are limited to 0–100 inclusive, checked before any conversion.
                if (percent < 0 || percent > 100 ||
                    start < 0 || start > 100)
                {
                    MessageBox.Show("0〜100までの数値を入力してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Percent maps linearly to a full turn: 25 gives a 90° sweep, and a start of 50
                // gives 180°.
                float sweepDeg = (percent / 100.0f) * 360.0f;
                float startDeg = (start / 100.0f) * 360.0f;

                try
                {
                    InsertLogic.InsertHarveyBall(sweepDeg, startDeg);

                    // 成功したらウィンドウを閉じる
                    this.DialogResult = true;
                    this.Close();
                }
                catch (Exception)
                {
                    MessageBox.Show("実行中にエラーが発生しました。操作をやり直してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("数値を入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
