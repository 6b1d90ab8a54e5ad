/*
 * The serializable stored form of a shortcut, with Key kept as a string. The defaults are
 * Alt+Shift with no key ("None").
 */
using System;
using System.Runtime.Serialization.Json;

namespace WelbeLix.VSTO.Core
{
    [Serializable]
    public class ShortcutSetting
    {
        public string Id { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool UseAlt { get; set; } = true;
        public bool UseShift { get; set; } = true;
        public bool UseCtrl { get; set; } = false;
        public string Key { get; set; } = "None";
    }
}
