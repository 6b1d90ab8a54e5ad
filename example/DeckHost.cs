using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AltShift_VSTO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

/// <summary>
/// Plays PowerPoint's part: puts a deck file on one slide, loads the add-in as PowerPoint's loader
/// does, and uses one ribbon control the way Office does.
/// Usage: DeckHost deck.txt controlId [pressed | index]
/// </summary>
public static class DeckHost
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: DeckHost deck.txt controlId [pressed | index]");
            return 2;
        }
        Application app = ReadDeck(File.ReadAllLines(args[0]));
        ThisAddIn addIn = LoadAddIn(app, new RibbonUI(), out IRibbonExtensibility ribbon, out XDocument ui);
        string refusal;
        try
        {
            refusal = Use(ribbon, ui, args[1], args.Length > 2 ? args[2] : null);
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            // Office goes on after a callback throws; the shapes show how far it got.
            refusal = args[1] + " stopped: " + e.InnerException.Message;
        }
        addIn.OnShutdown();
        if (refusal != null) Console.Error.WriteLine(refusal);
        Console.Write(Describe(app));
        return refusal == null ? 0 : 1;
    }

    /// <summary>
    /// One shape a line: name, left, top, width, height and an optional rotation; a leading *
    /// selects the shape, in file order.
    /// </summary>
    public static Application ReadDeck(string[] lines)
    {
        var app = new Application();
        Shapes shapes = app.ActivePresentation.Slides[1].Shapes;
        foreach (string line in lines.Where(l => l.Trim().Length > 0))
        {
            string text = line.Trim();
            bool selected = text.StartsWith("*");
            string[] fields = text.TrimStart('*').Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            float[] numbers = fields.Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Shape shape = shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, numbers[0], numbers[1], numbers[2], numbers[3]);
            shape.Name = fields[0];
            if (numbers.Length > 4) shape.Rotation = numbers[4];
            if (selected) shape.Select(MsoTriState.msoFalse);
        }
        return app;
    }

    /// <summary>
    /// As PowerPoint's loader: creates the add-in for the application, raises its start-up, asks it
    /// for its ribbon object, reads the ribbon XML and calls its onLoad.
    /// </summary>
    public static ThisAddIn LoadAddIn(Application app, IRibbonUI ribbonUI, out IRibbonExtensibility ribbon, out XDocument ui)
    {
        var addIn = new ThisAddIn(app);
        addIn.OnStartup();
        ribbon = (IRibbonExtensibility)addIn.RequestService(typeof(IRibbonExtensibility).GUID);
        ui = XDocument.Parse(ribbon.GetCustomUI("Microsoft.PowerPoint.Presentation"));
        string onLoad = (string)ui.Root.Attribute("onLoad");
        if (onLoad != null) Call(ribbon, onLoad, ribbonUI);
        return addIn;
    }

    /// <summary>
    /// Uses the control with this id as Office does, and returns why it was refused, or null:
    /// a control whose getEnabled answers false is greyed out.
    /// </summary>
    public static string Use(IRibbonExtensibility ribbon, XDocument ui, string id, string arg)
    {
        XElement element = ui.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id);
        if (element == null) return "no control with id " + id;
        var control = new RibbonControl(id);
        string getEnabled = (string)element.Attribute("getEnabled");
        if (getEnabled != null && !(bool)Call(ribbon, getEnabled, control)) return id + " is disabled";
        string onAction = (string)element.Attribute("onAction");
        if (onAction == null) return id + " has no onAction";
        switch (element.Name.LocalName)
        {
            case "toggleButton":
            case "checkBox":
                Call(ribbon, onAction, control, bool.Parse(arg ?? "true"));
                break;
            case "dropDown":
                int index = int.Parse(arg ?? "0", CultureInfo.InvariantCulture);
                Call(ribbon, onAction, control, "item" + index, index);
                break;
            default:
                Call(ribbon, onAction, control);
                break;
        }
        return null;
    }

    /// <summary>Office calls a callback by the name the XML gives it.</summary>
    public static object Call(IRibbonExtensibility ribbon, string name, params object[] args)
    {
        return ribbon.GetType().GetMethod(name).Invoke(ribbon, args);
    }

    /// <summary>Every shape on the slide: name, left, top, width, height, rotation, selected.</summary>
    public static string Describe(Application app)
    {
        Selection selection = app.ActiveWindow.Selection;
        var selected = selection.Type == PpSelectionType.ppSelectionShapes
            ? selection.ShapeRange.Cast<Shape>().ToList() : new System.Collections.Generic.List<Shape>();
        var text = new StringBuilder();
        foreach (Shape s in app.ActivePresentation.Slides[1].Shapes)
        {
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##} {2:0.##} {3:0.##} {4:0.##} {5:0.##}{6}",
                s.Name, s.Left, s.Top, s.Width, s.Height, s.Rotation, selected.Contains(s) ? " selected" : ""));
        }
        return text.ToString();
    }

    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id) { Id = id; }
        public string Id { get; }
        public object Context => null;
        public string Tag => "";
    }

    /// <summary>The ribbon as Office shows it; this host redraws nothing.</summary>
    public class RibbonUI : IRibbonUI
    {
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) { }
    }
}
