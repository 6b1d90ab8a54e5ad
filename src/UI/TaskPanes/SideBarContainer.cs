/*
 * Windows Forms control filled by an ElementHost that hosts the WPF side bar view; ReloadColors
 * passes reload requests on to that view's model.
 */
using System.Windows.Forms;

namespace WelbeLix.VSTO.UI.TaskPanes
{
    public class SideBarContainer : UserControl
    {
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private SideBarView sideBarView;

        public SideBarContainer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.sideBarView = new WelbeLix.VSTO.UI.TaskPanes.SideBarView();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(300, 600);
            this.elementHost.TabIndex = 0;
            this.elementHost.Text = "elementHost";
            this.elementHost.Child = this.sideBarView;
            // 
            // SideBarContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost);
            this.Name = "SideBarContainer";
            this.Size = new System.Drawing.Size(300, 600);
            this.ResumeLayout(false);
        }

        public void ReloadColors()
        {
            if (sideBarView.DataContext is SideBarViewModel vm)
            {
                vm.LoadColors();
            }
        }
    }
}
