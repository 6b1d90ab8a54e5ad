/*
 * Builds a table of keyboard shortcuts from the ribbon's own XML and runs a button's ribbon
 * callbacks when its exact key combination arrives. The single instance reads the markup once and
 * keeps the buttons that don't open a window and whose parent has no getVisible. It pairs each
 * button with any saved ShortcutSetting that has the same id. ToSettings turns the table back into
 * ShortcutSetting values for SettingsManager to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using WelbeLix.VSTO.UI;

namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// 選択中の図形にすぐ働くリボンのボタンを、キーボードショートカットから呼び出す。
    /// </summary>
    public class KeyboardShortcutManager
    {
        /// <summary>
        /// The instance is built the first time Instance is read, so the ribbon XML and the saved
        /// shortcuts are read at that point.
        /// </summary>
        private static readonly Lazy<KeyboardShortcutManager> _lazy = new Lazy<KeyboardShortcutManager>(() => new KeyboardShortcutManager());
        public static KeyboardShortcutManager Instance => _lazy.Value;

        /// <summary>ウィンドウを開くボタン（ショートカットの対象外）</summary>
        private static readonly HashSet<string> OpensWindow = new HashSet<string>
        {
            "ReplaceWords", "SerialNumberFormShow", "InsertChart", "InsertCustomHarveyBall",
            "SettingShow", "ShowLicenseStatus", "ShowActivation", "BtnUpdate_Click"
        };

        public List<ShortcutEntry> Shortcuts { get; }

        /// <summary>
        /// One entry for each such button in the ribbon XML, outside groups that can be hidden, with
        /// its saved keys where there are any.
        /// </summary>
        private KeyboardShortcutManager()
        {
            // The callbacks of every entry are bound to this one Ribbon object.
            var ribbon = new Ribbon();
            // A null saved list counts as empty, so every entry then starts with ShortcutSetting's
            // default values.
            var saved = SettingsManager.Instance.Shortcuts ?? new List<ShortcutSetting>();
            // A saved setting is matched by button id, and the first match wins if ids repeat.
            Shortcuts = XDocument.Parse(ribbon.GetCustomUI(null)).Descendants()
                .Where(e => e.Name.LocalName == "button" && !OpensWindow.Contains((string)e.Attribute("onAction"))
                    && e.Parent.Attribute("getVisible") == null)
                .Select(e => CreateEntry(ribbon, e, saved.FirstOrDefault(s => s.Id == (string)e.Attribute("id")) ?? new ShortcutSetting()))
                .ToList();
        }

        private static ShortcutEntry CreateEntry(Ribbon ribbon, XElement button, ShortcutSetting setting)
        {
            var control = new ShortcutControl((string)button.Attribute("id"));
            // CreateDelegate throws when the named method can't bind as Action<IRibbonControl>,
            // and that failure stops the constructor.
            var onAction = (Action<IRibbonControl>)Delegate.CreateDelegate(typeof(Action<IRibbonControl>), ribbon, (string)button.Attribute("onAction"));
            string getEnabled = (string)button.Attribute("getEnabled");
            var enabled = getEnabled == null ? null
                : (Func<IRibbonControl, bool>)Delegate.CreateDelegate(typeof(Func<IRibbonControl, bool>), ribbon, getEnabled);
            // A saved key name that doesn't parse as a Keys value becomes Keys.None, and
            // ProcessKey never matches Keys.None.
            return new ShortcutEntry
            {
                Id = control.Id,
                Label = (string)button.Attribute("label"),
                Category = (string)button.Parent.Attribute("label"),
                Enabled = setting.Enabled,
                UseAlt = setting.UseAlt,
                UseShift = setting.UseShift,
                UseCtrl = setting.UseCtrl,
                Key = Enum.TryParse(setting.Key, out Keys key) ? key : Keys.None,
                // リボンでボタンが無効のとき（ライセンスなど）は何もしない
                Action = () => { if (enabled == null || enabled(control)) onAction(control); }
            };
        }

        /// <summary>設定に保存する形に変換する</summary>
        public List<ShortcutSetting> ToSettings()
        {
            return Shortcuts.Select(s => new ShortcutSetting
            {
                Id = s.Id,
                Enabled = s.Enabled,
                UseAlt = s.UseAlt,
                UseShift = s.UseShift,
                UseCtrl = s.UseCtrl,
                Key = s.Key.ToString()
            }).ToList();
        }

        /// <summary>
        /// キーとちょうどその修飾キーに割り当てた有効なショートカットを実行し、実行したかを返す。
        /// </summary>
        public bool ProcessKey(Keys key, bool useAlt, bool useShift, bool useCtrl)
        {
            // Modifiers must match exactly, so pressing Ctrl+Shift+K doesn't run an entry set for
            // Ctrl+K. The first enabled match in list order wins.
            var entry = Shortcuts.FirstOrDefault(s => s.Enabled && s.Key != Keys.None && s.Key == key
                && s.UseAlt == useAlt && s.UseShift == useShift && s.UseCtrl == useCtrl);
            entry?.Action();
            // Returns true whenever an entry matched, even if its getEnabled check then kept the
            // callback from running.
            return entry != null;
        }

        /// <summary>ショートカットから呼ぶときにリボンのコールバックへ渡すコントロール</summary>
        private class ShortcutControl : IRibbonControl
        {
            public ShortcutControl(string id) { Id = id; }
            public string Id { get; }
            public object Context => null;
            public string Tag => "";
        }
    }
}
