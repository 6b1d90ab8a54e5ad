// Stand-in for the Office add-in runtime (Microsoft.Office.Tools), NOT the real VSTO assembly. It
// declares only what the add-in's start class uses; the host program plays the loader's part by
// calling OnStartup, RequestService and OnShutdown.
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Setting Width here only stores the number, whatever DockPosition holds. In Office, setting
    /// the width of a task pane docked at the top or bottom of the window raises an error.
    /// </summary>
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public CustomTaskPaneCollection CustomTaskPanes { get; } = new CustomTaskPaneCollection();

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        // ---- the loader's side ----
        public void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        public object RequestService(Guid serviceGuid) =>
            serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;
    }

    public class CustomTaskPaneCollection
    {
        private readonly System.Collections.Generic.List<CustomTaskPane> panes = new System.Collections.Generic.List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            panes.Add(pane);
            return pane;
        }
    }

    public class CustomTaskPane
    {
        private bool visible;

        internal CustomTaskPane(UserControl control, string title) { Control = control; Title = title; }

        public UserControl Control { get; }
        public string Title { get; }
        public int Width { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
