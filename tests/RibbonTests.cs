/*
 * Checks the ribbon XML the add-in hands to Office against the Ribbon class, and checks the
 * settings file that the ribbon writes. Callback names in the XML are matched by reflection to
 * public instance methods with the parameter lists Office passes. Controls are used through the
 * session, so their calls reach the ribbon the way they would from Office. Settings written by
 * toggles and dropdowns are read back with SettingsManager.Load. The settings folder is shared by
 * the whole test run, so these tests restore first-selected mode and margin 0 at the end.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using WelbeLix.VSTO.Core;
using WelbeLix.VSTO.UI;
using Xunit;

public class RibbonTests
{
    /// <summary>
    /// Expected signature for each callback kind, made of the return type name and the parameter
    /// type names as Type.Name gives them. onAction is keyed by element because a button, a toggle,
    /// a check box and a dropdown each receive different arguments. A kind missing from this table
    /// makes the lookup throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> Signatures = new Dictionary<string, string>
    {
        ["button/onAction"] = "Void(IRibbonControl)",
        ["toggleButton/onAction"] = "Void(IRibbonControl,Boolean)",
        ["checkBox/onAction"] = "Void(IRibbonControl,Boolean)",
        ["dropDown/onAction"] = "Void(IRibbonControl,String,Int32)",
        ["getPressed"] = "Boolean(IRibbonControl)",
        ["getEnabled"] = "Boolean(IRibbonControl)",
        ["getVisible"] = "Boolean(IRibbonControl)",
        ["getLabel"] = "String(IRibbonControl)",
        ["getItemCount"] = "Int32(IRibbonControl)",
        ["getItemLabel"] = "String(IRibbonControl,Int32)",
        ["getSelectedItemIndex"] = "Int32(IRibbonControl)",
        ["loadImage"] = "Bitmap(String)",
        ["onLoad"] = "Void(IRibbonUI)",
    };

    [Fact]
    public void EveryCallbackInTheXmlIsARibbonMethodWithOfficesParametersAndEveryImageLoads()
    {
        var session = new Session();
        // Takes every attribute named get…, on… or loadImage on any element, onLoad on the root
        // included, as a (kind, method name) pair.
        var callbacks = session.Ui.Descendants().SelectMany(e => e.Attributes()
            .Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on") || a.Name.LocalName == "loadImage")
            .Select(a => (kind: a.Name.LocalName == "onAction" ? e.Name.LocalName + "/onAction" : a.Name.LocalName, name: a.Value)))
            .ToList();
        Assert.Contains(callbacks, c => c.kind == "onLoad");
        foreach (var (kind, name) in callbacks)
        {
            MethodInfo method = typeof(Ribbon).GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            Assert.True(method != null, name);
            // Builds a string such as Boolean(IRibbonControl,Boolean) from the short type names,
            // to compare with the table.
            string signature = method.ReturnType.Name + "(" + string.Join(",", method.GetParameters().Select(p => p.ParameterType.Name)) + ")";
            Assert.True(Signatures[kind] == signature, kind + " " + name + " is " + signature);
        }
        foreach (string image in session.Ui.Descendants().Select(e => (string)e.Attribute("image")).Where(i => i != null))
        {
            // Each image attribute value is passed to the LoadImage callback, which must return a
            // Bitmap.
            Assert.IsType<Bitmap>(session.Call("LoadImage", image));
        }
    }

    [Fact]
    public void LicenceGateHoldsEveryControlButTheLicenceWindows()
    {
        var session = new Session();
        // Controls that act but have no getEnabled callback sit outside the licence gate. The
        // sequence is compared in XML order, so only the two licence windows may appear, and in
        // this order.
        var ungated = session.Ui.Descendants()
            .Where(e => e.Attribute("onAction") != null && e.Attribute("getEnabled") == null)
            .Select(e => (string)e.Attribute("id"));
        Assert.Equal(new[] { "ShowLicenseStatus", "ShowActivation" }, ungated);
        // A fresh machine is in its trial, so the gate is open.
        Assert.Equal(true, session.Call("MainTab_getEnabled", new DeckHost.RibbonControl("AlignLeft")));
    }

    [Fact]
    public void StateAndSelectionChangesReachTheLoadedRibbon()
    {
        // The deck has one shape A at left 10 and top 10, 50 wide and 50 high, not in the starting
        // selection.
        var session = new Session("A 10 10 50 50");
        int before = session.Invalidated;
        // The session is the IRibbonUI that onLoad received, so a state update shows up as a call
        // to its Invalidate.
        AppState.Instance.TriggerUIUpdate();
        Assert.True(session.Invalidated > before);

        // Selecting a shape must refresh the word-wrap check box by its id.
        session["A"].Select();
        Assert.Contains("CheckBoxWordWrap", session.InvalidatedControls);
    }

    [Fact]
    public void ReferenceToggleIsSavedAndReadBackFromTheSettingsFile()
    {
        var session = new Session();
        // tglB picks the last selected shape as the basis; both reference settings are then read
        // back from the file after Load.
        session.Use("tglB", "true");
        session.Use("tglA", "false");   // a release of the other button changes nothing
        SettingsManager.Load();
        Assert.True(SettingsManager.Instance.ReferenceObject_LastSelected);
        Assert.False(SettingsManager.Instance.ReferenceObject_FirstSelected);
        Assert.Equal(true, session.Call("toggleButton_getPressed", new DeckHost.RibbonControl("tglB")));
        Assert.Equal(false, session.Call("toggleButton_getPressed", new DeckHost.RibbonControl("tglA")));

        // Pressing tglA turns first-selected mode back on, which leaves the shared settings file
        // in that mode for later tests.
        session.Use("tglA", "true");
        SettingsManager.Load();
        Assert.True(SettingsManager.Instance.ReferenceObject_FirstSelected);
    }

    [Fact]
    public void DropdownsShowTheOneEntryAndSaveTheChosenIndex()
    {
        var session = new Session();
        var control = new DeckHost.RibbonControl("BodyRange");
        // BodyRange offers one entry labelled 1 at index 0, and that entry is shown as chosen.
        Assert.Equal(1, session.Call("BodyRange_getItemCount", control));
        Assert.Equal("1", session.Call("BodyRange_getItemLabel", control, 0));
        Assert.Equal(0, session.Call("BodyRange_getSelectedItemIndex", control));

        // An index past the one margin entry is kept as chosen, and shows as the first item.
        session.Use("Margin", "2");
        SettingsManager.Load();
        Assert.Equal(2, SettingsManager.Instance.ActiveMarginIndex);
        Assert.Equal(0, session.Call("Margin_getSelectedItemIndex", new DeckHost.RibbonControl("Margin")));
        // ActiveMargin falls back to the first margin because the stored index 2 lies past the
        // one-entry list.
        Assert.Same(SettingsManager.Instance.Margins[0], SettingsManager.ActiveMargin);
        // Index 0 is stored again so that later tests in the run read the first margin from the
        // shared file.
        session.Use("Margin", "0");
    }
}
