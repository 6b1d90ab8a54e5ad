// Stand-in for Office's shared library (Microsoft.Office.Core), NOT the real office.dll interop
// assembly. It declares only the types and members this add-in calls, as plain classes that keep
// their values, so the add-in builds and runs without Office.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

    public enum MsoShapeType
    {
        msoAutoShape = 1, msoFreeform = 5, msoGroup = 6, msoLine = 9, msoPlaceholder = 14
    }

    public enum MsoAutoShapeType { msoShapeRectangle = 1, msoShapeOval = 9, msoShapePie = 142 }

    public enum MsoLineDashStyle
    {
        msoLineSolid = 1, msoLineSquareDot = 2, msoLineRoundDot = 3, msoLineDash = 4,
        msoLineDashDot = 5, msoLineDashDotDot = 6, msoLineLongDash = 7, msoLineLongDashDot = 8
    }

    public enum MsoAutoSize { msoAutoSizeNone = 0, msoAutoSizeShapeToFitText = 1, msoAutoSizeTextToFitShape = 2 }

    public enum MsoColorType { msoColorTypeRGB = 1, msoColorTypeScheme = 2 }

    public enum MsoThemeColorIndex
    {
        msoThemeColorMixed = -2, msoNotThemeColor = 0,
        msoThemeColorAccent1 = 5, msoThemeColorAccent2 = 6, msoThemeColorAccent3 = 7,
        msoThemeColorAccent4 = 8, msoThemeColorAccent5 = 9, msoThemeColorAccent6 = 10,
        msoThemeColorHyperlink = 11, msoThemeColorFollowedHyperlink = 12,
        msoThemeColorText1 = 13, msoThemeColorBackground1 = 14, msoThemeColorText2 = 15, msoThemeColorBackground2 = 16
    }

    public enum MsoThemeColorSchemeIndex
    {
        msoThemeDark1 = 1, msoThemeLight1 = 2, msoThemeDark2 = 3, msoThemeLight2 = 4,
        msoThemeAccent1 = 5, msoThemeAccent2 = 6, msoThemeAccent3 = 7, msoThemeAccent4 = 8,
        msoThemeAccent5 = 9, msoThemeAccent6 = 10, msoThemeHyperlink = 11, msoThemeFollowedHyperlink = 12
    }

    public enum MsoBulletType { msoBulletNone = 0, msoBulletNumbered = 2 }

    // Only cast from stored ints by the callers.
    public enum MsoNumberedBulletStyle { }
    public enum MsoParagraphAlignment { }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4
    }

    // ---- Ribbon: Office asks the add-in for its XML and hands these in ----

    [Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility { string GetCustomUI(string RibbonID); }

    public interface IRibbonUI { void Invalidate(); void InvalidateControl(string ControlID); }

    public interface IRibbonControl { string Id { get; } object Context { get; } string Tag { get; } }

    // ---- Theme ----

    public class OfficeTheme { public ThemeColorScheme ThemeColorScheme { get; } = new ThemeColorScheme(); }

    public class ThemeColorScheme
    {
        private readonly System.Collections.Generic.Dictionary<MsoThemeColorSchemeIndex, ThemeColor> colors =
            new System.Collections.Generic.Dictionary<MsoThemeColorSchemeIndex, ThemeColor>();

        public ThemeColor Colors(MsoThemeColorSchemeIndex Index)
        {
            if (!colors.TryGetValue(Index, out var c)) colors[Index] = c = new ThemeColor();
            return c;
        }
    }

    public class ThemeColor { public int RGB { get; set; } }

    // ---- Text (the "2" object model shared by Office) ----

    public class TextFrame2
    {
        private readonly Microsoft.Office.Interop.PowerPoint.TextFrame frame;
        internal TextFrame2(Microsoft.Office.Interop.PowerPoint.TextFrame frame) { this.frame = frame; }

        // Margins and text are the same as the shape's TextFrame, as in PowerPoint.
        public float MarginLeft { get => frame.MarginLeft; set => frame.MarginLeft = value; }
        public float MarginRight { get => frame.MarginRight; set => frame.MarginRight = value; }
        public float MarginTop { get => frame.MarginTop; set => frame.MarginTop = value; }
        public float MarginBottom { get => frame.MarginBottom; set => frame.MarginBottom = value; }
        public MsoTriState HasText => frame.HasText;
        public MsoAutoSize AutoSize { get; set; }
        public TextRange2 TextRange { get; } = new TextRange2();
    }

    public class TextRange2
    {
        public Font2 Font { get; } = new Font2();
        public ParagraphFormat2 ParagraphFormat { get; } = new ParagraphFormat2();
        public int Count => 1;
        // Paragraphs(Start, Length); this stand-in has one paragraph.
        public TextRange2 this[int Start, int Length] => this;
    }

    public class Font2
    {
        public string Name { get; set; }
        public string NameFarEast { get; set; }
        public string NameAscii { get; set; }
        public string NameComplexScript { get; set; }
        public string NameOther { get; set; }
    }

    public class ParagraphFormat2
    {
        public int IndentLevel { get; set; } = 1;
        public MsoParagraphAlignment Alignment { get; set; }
        public float FirstLineIndent { get; set; }
        public MsoTriState HangingPunctuation { get; set; }
        public float LeftIndent { get; set; }
        public BulletFormat2 Bullet { get; } = new BulletFormat2();
    }

    public class BulletFormat2
    {
        public MsoTriState Visible { get; set; }
        public MsoBulletType Type { get; set; }
        public float RelativeSize { get; set; } = 1;
        public Font2 Font { get; } = new Font2();
        public MsoNumberedBulletStyle Style { get; set; }
        public int StartValue { get; set; } = 1;
        public int Character { get; set; }
    }
}
