// Stand-in for Office's shared library (Microsoft.Office.Core), NOT the real office.dll interop
// assembly. It declares only the types and members this add-in calls, as plain classes that keep
// their values, so the add-in builds and runs without Office.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Font = Microsoft.Office.Interop.PowerPoint.Font;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// This stub has no msoTriStateMixed. Office returns that value where a property differs across
    /// the items read, so that case cannot arise here.
    /// </summary>
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

    public enum MsoShapeType
    {
        msoAutoShape = 1, msoFreeform = 5, msoGroup = 6, msoLine = 9, msoPlaceholder = 14, msoTable = 19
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
            // In this stub, an index that has not been read before gives a new colour with RGB 0,
            // unlike Office, where each index gives the colour that the theme defines.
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
        /// <summary>
        /// In this stub AutoSize is only stored; in Office, setting it resizes the shape or its
        /// text to fit.
        /// </summary>
        public MsoAutoSize AutoSize { get; set; }
        /// <summary>The shape's text as paragraphs; its font is TextFrame.TextRange.Font.</summary>
        public TextRange2 TextRange => frame.TextRange.Paragraphs2();
    }

    /// <summary>Whole paragraphs of one shape's text, each with its own format.</summary>
    public class TextRange2
    {
        private readonly Font font;
        private readonly ParagraphState[] paragraphs;
        internal TextRange2(Font font, ParagraphState[] paragraphs) { this.font = font; this.paragraphs = paragraphs; }

        public Font2 Font => new Font2(font);
        public ParagraphFormat2 ParagraphFormat => new ParagraphFormat2(paragraphs);
        public int Count => paragraphs.Length;
        /// <summary>Paragraphs(Start, Length): Start -1 gives them all, Length -1 the one at Start.</summary>
        public TextRange2 this[int Start, int Length] => Start == -1 ? this
            : new TextRange2(font, paragraphs.Skip(Start - 1).Take(Length == -1 ? 1 : Length).ToArray());
    }

    /// <summary>Font names, read from the first font and set on them all.</summary>
    public class Font2
    {
        private readonly Font[] fonts;
        internal Font2(params Font[] fonts) { this.fonts = fonts; }

        public string Name { get => fonts[0].Name; set => Set(f => f.Name = value); }
        public string NameFarEast { get => fonts[0].NameFarEast; set => Set(f => f.NameFarEast = value); }
        public string NameAscii { get => fonts[0].NameAscii; set => Set(f => f.NameAscii = value); }
        public string NameComplexScript { get => fonts[0].NameComplexScript; set => Set(f => f.NameComplexScript = value); }
        public string NameOther { get => fonts[0].NameOther; set => Set(f => f.NameOther = value); }
        private void Set(Action<Font> set) { foreach (var f in fonts) set(f); }
    }

    /// <summary>One paragraph's format and bullet.</summary>
    internal class ParagraphState
    {
        internal int IndentLevel = 1, BulletStartValue = 1, BulletCharacter;
        internal MsoParagraphAlignment Alignment;
        internal float FirstLineIndent, LeftIndent, BulletRelativeSize = 1;
        internal MsoTriState HangingPunctuation, BulletVisible;
        internal MsoBulletType BulletType;
        internal MsoNumberedBulletStyle BulletStyle;
        internal readonly Font BulletFont = new Font();
    }

    /// <summary>A range's paragraph format, read from its first paragraph and set on them all.</summary>
    public class ParagraphFormat2
    {
        private readonly ParagraphState[] paragraphs;
        internal ParagraphFormat2(ParagraphState[] paragraphs) { this.paragraphs = paragraphs; Bullet = new BulletFormat2(paragraphs); }

        public int IndentLevel { get => paragraphs[0].IndentLevel; set => Set(p => p.IndentLevel = value); }
        public MsoParagraphAlignment Alignment { get => paragraphs[0].Alignment; set => Set(p => p.Alignment = value); }
        public float FirstLineIndent { get => paragraphs[0].FirstLineIndent; set => Set(p => p.FirstLineIndent = value); }
        public MsoTriState HangingPunctuation { get => paragraphs[0].HangingPunctuation; set => Set(p => p.HangingPunctuation = value); }
        public float LeftIndent { get => paragraphs[0].LeftIndent; set => Set(p => p.LeftIndent = value); }
        public BulletFormat2 Bullet { get; }
        private void Set(Action<ParagraphState> set) { foreach (var p in paragraphs) set(p); }
    }

    public class BulletFormat2
    {
        private readonly ParagraphState[] paragraphs;
        internal BulletFormat2(ParagraphState[] paragraphs) { this.paragraphs = paragraphs; }

        public MsoTriState Visible { get => paragraphs[0].BulletVisible; set => Set(p => p.BulletVisible = value); }
        public MsoBulletType Type { get => paragraphs[0].BulletType; set => Set(p => p.BulletType = value); }
        public float RelativeSize { get => paragraphs[0].BulletRelativeSize; set => Set(p => p.BulletRelativeSize = value); }
        public Font2 Font => new Font2(paragraphs.Select(p => p.BulletFont).ToArray());
        public MsoNumberedBulletStyle Style { get => paragraphs[0].BulletStyle; set => Set(p => p.BulletStyle = value); }
        public int StartValue { get => paragraphs[0].BulletStartValue; set => Set(p => p.BulletStartValue = value); }
        public int Character { get => paragraphs[0].BulletCharacter; set => Set(p => p.BulletCharacter = value); }
        private void Set(Action<ParagraphState> set) { foreach (var p in paragraphs) set(p); }
    }
}
