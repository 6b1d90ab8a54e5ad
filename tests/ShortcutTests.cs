/*
 * Checks that a shortcut edited on its manager entry survives a settings save and load, then runs
 * only on its exact key and modifiers while enabled, moving B and C to A's left edge.
 */
using System.Linq;
using System.Windows.Forms;
using WelbeLix.VSTO.Core;
using Xunit;

public class ShortcutTests
{
    [Fact]
    public void SavedShortcutRunsItsButtonOnlyWithExactlyItsModifiers()
    {
        var session = new Session("*A 100 100 50 50", "*B 300 200 50 50", "*C 500 300 50 50");
        session.Use("tglA", "true");
        // As the settings window's shortcut page saves it.
        var manager = KeyboardShortcutManager.Instance;
        var entry = manager.Shortcuts.Single(s => s.Id == "AlignLeft");
        Assert.Equal(("左揃え", "配置", true, true, false, Keys.None), (entry.Label, entry.Category, entry.UseAlt, entry.UseShift, entry.UseCtrl, entry.Key));
        Assert.DoesNotContain(manager.Shortcuts, s => s.Id == "SettingShow" || s.Id.StartsWith("BulletSetting"));
        // The entry starts with Alt and Shift but no key, so it cannot run until it is given L.
        entry.Key = Keys.L;
        SettingsManager.Instance.Shortcuts = manager.ToSettings();
        SettingsManager.Save();
        SettingsManager.Load();
        Assert.Contains(SettingsManager.Instance.Shortcuts, s => s.Id == "AlignLeft" && s.Key == "L" && s.UseAlt && s.UseShift);

        // Alt alone and Alt+Shift+Ctrl both differ from the saved Alt+Shift pair, so nothing runs
        // and B stays at 300.
        Assert.False(manager.ProcessKey(Keys.L, true, false, false));
        Assert.False(manager.ProcessKey(Keys.L, true, true, true));
        Assert.Equal(300, session["B"].Left);

        entry.Enabled = false;
        Assert.False(manager.ProcessKey(Keys.L, true, true, false));
        Assert.Equal(300, session["B"].Left);

        entry.Enabled = true;
        // With Alt+Shift and no Ctrl, the command runs and B and C move from 300 and 500 to A's
        // left of 100.
        Assert.True(manager.ProcessKey(Keys.L, true, true, false));
        Assert.Equal(new[] { 100f, 100f }, new[] { session["B"].Left, session["C"].Left });

        // An entry with no key never runs.
        Assert.False(manager.ProcessKey(Keys.None, true, true, false));
    }
}
