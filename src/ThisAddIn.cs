/*
 * Connects the add-in to PowerPoint's life cycle. On Startup it loads settings, starts the licence
 * and update checks without waiting for them, listens for window activation and installs a
 * keyboard hook on PowerPoint's thread; on Shutdown it removes that hook. The side bar task pane
 * is created the first time IsSideBarVisible is set to true. After that, its visibility changes
 * and window activations reload its theme colours, and visibility changes also ask AppState to
 * refresh the UI. The hook passes key-down events in PowerPoint's main window to
 * KeyboardShortcutManager and swallows the keys it handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using WelbeLix.VSTO.Core;
using WelbeLix.VSTO.UI;
using WelbeLix.VSTO.UI.TaskPanes;

namespace AltShift_VSTO
{
    public partial class ThisAddIn
    {
        private const int SideBarWidth = 300;
        /// <summary>
        /// Win32's keyboard hook type; installed with a thread id, it sees only the keys of that
        /// thread.
        /// </summary>
        private const int WH_KEYBOARD = 2;

        private delegate IntPtr KeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, KeyboardProc lpfn, IntPtr hMod, uint dwThreadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>サイドバーのタスクペイン（最初に表示するときに作る）</summary>
        private CustomTaskPane sideBarPane;
        /// <summary>
        /// Held in a field so that the delegate handed to native code is not garbage-collected
        /// while the hook is still installed.
        /// </summary>
        private KeyboardProc keyboardProc;
        private IntPtr keyboardHook;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            SettingsManager.Load();
            // Neither task is awaited, so start-up continues while the licence and update checks
            // run.
            _ = LicenseManager.Instance.InitializeAsync();
            _ = UpdateChecker.Instance.CheckAsync();
            Application.WindowActivate += Application_WindowActivate;
            StartKeyboardHook();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // A hook that failed to install stays at zero and is skipped; zeroing afterwards makes
            // a second call do nothing.
            if (keyboardHook != IntPtr.Zero) UnhookWindowsHookEx(keyboardHook);
            keyboardHook = IntPtr.Zero;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        /// <summary>サイドバーの表示/非表示（作る前は非表示）</summary>
        public bool IsSideBarVisible
        {
            get { return sideBarPane != null && sideBarPane.Visible; }
            set
            {
                // The pane is only created to show it, so setting false before creation leaves it
                // uncreated.
                if (value && sideBarPane == null) CreateSideBar();
                if (sideBarPane != null) sideBarPane.Visible = value;
            }
        }

        /// <summary>サイドバーの幅を既定に戻す</summary>
        public void ResetSideBarWidth()
        {
            if (sideBarPane != null) sideBarPane.Width = SideBarWidth;
        }

        private void CreateSideBar()
        {
            sideBarPane = CustomTaskPanes.Add(new SideBarContainer(), "サイドバー");
            sideBarPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            sideBarPane.Width = SideBarWidth;
            // Closing the pane with its own X also lifts the ribbon's toggle.
            sideBarPane.VisibleChanged += (s, e) => { if (sideBarPane.Visible) ReloadColors(); AppState.Instance.TriggerUIUpdate(); };
        }

        /// <summary>表示中のサイドバーの色を、アクティブなテーマに合わせて読み直す</summary>
        private void ReloadColors()
        {
            ((SideBarContainer)sideBarPane.Control).ReloadColors();
        }

        private void Application_WindowActivate(PowerPoint.Presentation Pres, PowerPoint.DocumentWindow Wn)
        {
            // IsSideBarVisible is false while the pane is null, which keeps ReloadColors from
            // reaching a pane that does not exist.
            if (IsSideBarVisible) ReloadColors();
        }

        /// <summary>
        /// PowerPoint のスレッドにキーボードフックを掛け、キー入力をショートカットに渡す。
        /// Off Windows there is no user32, so shortcuts are not hooked and start-up goes on.
        /// </summary>
        private void StartKeyboardHook()
        {
            try
            {
                keyboardProc = OnKeyboard;
                // A zero module with the current thread id makes this a thread-local hook. On
                // failure Windows returns zero, which Shutdown then skips.
                keyboardHook = SetWindowsHookEx(WH_KEYBOARD, keyboardProc, IntPtr.Zero, GetCurrentThreadId());
            }
            catch (Exception) { }
        }

        private IntPtr OnKeyboard(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // lParam's bit 31 is 0 while the key goes down. Keys typed in the add-in's own
            // windows, such as the settings window capturing a shortcut, are passed on.
            if (nCode >= 0 && ((long)lParam & 0x80000000L) == 0 && GetForegroundWindow() == (IntPtr)Application.HWND)
            {
                Keys modifiers = Control.ModifierKeys;
                // wParam carries the virtual-key code; the modifier state is read at the moment
                // the hook runs.
                if (KeyboardShortcutManager.Instance.ProcessKey((Keys)(int)wParam,
                        (modifiers & Keys.Alt) != 0, (modifiers & Keys.Shift) != 0, (modifiers & Keys.Control) != 0))
                {
                    // A nonzero return discards the key, so PowerPoint does not also act on a
                    // shortcut that was handled.
                    return (IntPtr)1;
                }
            }
            // Reached for negative nCode, key-ups, other windows and unhandled keys, so later
            // hooks and PowerPoint still receive them. Windows requires negative codes to be
            // passed on untouched.
            return CallNextHookEx(keyboardHook, nCode, wParam, lParam);
        }

        #region VSTO で生成されたコード

        private void InternalStartup()
        {
            // Called from the constructor, so both handlers are attached before Startup is raised.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
