using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AltShift_VSTO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The add-in loaded on a deck as DeckHost loads it, with the settings and licence files in a
/// fresh folder for the run; it also stands as the ribbon that Office shows.
/// </summary>
public sealed class Session : IRibbonUI
{
    static Session()
    {
        string dir = Path.Combine(Path.GetTempPath(), "addin-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
    }

    public readonly Application App;
    public readonly IRibbonExtensibility Ribbon;
    public readonly XDocument Ui;
    public int Invalidated;
    public readonly List<string> InvalidatedControls = new List<string>();

    public Session(params string[] deck)
    {
        App = DeckHost.ReadDeck(deck);
        DeckHost.LoadAddIn(App, this, out Ribbon, out Ui);
    }

    /// <summary>Uses a control as Office does; the licence gate must let it through.</summary>
    public void Use(string id, string arg = null) => Assert.Null(DeckHost.Use(Ribbon, Ui, id, arg));

    public object Call(string callback, params object[] args) => DeckHost.Call(Ribbon, callback, args);

    public Shape this[string name] => Shapes.Single(s => s.Name == name);

    public IEnumerable<Shape> Shapes => App.ActivePresentation.Slides[1].Shapes.Cast<Shape>();

    public string Selected => App.ActiveWindow.Selection.Type == PpSelectionType.ppSelectionShapes
        ? string.Join(" ", App.ActiveWindow.Selection.ShapeRange.Cast<Shape>().Select(s => s.Name)) : "";

    public void Invalidate() => Invalidated++;

    public void InvalidateControl(string ControlID) => InvalidatedControls.Add(ControlID);

    /// <summary>Each value within a thousandth of a point of the one expected.</summary>
    public static void Near(float[] expected, params float[] actual)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 3);
    }

    /// <summary>Left of the box that the turned shape covers, worked out here.</summary>
    public static double VisualLeft(Shape s) => s.Left + s.Width / 2 - Half(s.Width, s.Height, s.Rotation);

    private static double Half(double along, double across, double degrees)
    {
        double a = degrees * Math.PI / 180;
        return (along * Math.Abs(Math.Cos(a)) + across * Math.Abs(Math.Sin(a))) / 2;
    }
}
