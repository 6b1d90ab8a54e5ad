/*
 * One bindable shortcut at run time: its modifiers, its key and the Action to run. KeyDisplay
 * renders it with the modifiers always in Ctrl, Alt, Shift order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WelbeLix.VSTO.Core
{
    public class ShortcutEntry
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string Category { get; set; }
        public bool Enabled { get; set; } = true;
        public bool UseAlt { get; set; }
        public bool UseShift { get; set; }
        public bool UseCtrl { get; set; }
        public Keys Key { get; set; }
        public Action Action { get; set; }

        public string KeyDisplay
        {
            get
            {
                // Keys.None shows as unset whatever the modifiers are. Ctrl with Shift and Keys.F
                // gives "Ctrl+Shift+F".
                if (Key == Keys.None) return "未設定";
                var parts = new List<string>();
                if (UseCtrl) parts.Add("Ctrl");
                if (UseAlt) parts.Add("Alt");
                if (UseShift) parts.Add("Shift");
                parts.Add(Key.ToString());
                return string.Join("+", parts);
            }
        }
    }
}
