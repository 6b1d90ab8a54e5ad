// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint), NOT the real
// interop assembly. It declares only the types and members this add-in calls, as plain classes
// whose properties keep their values and whose collections hold their items. A host program
// makes `new Application()` (one presentation, one 960 x 540 slide, one window) and adds shapes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSelectionType { ppSelectionNone = 0, ppSelectionSlides = 1, ppSelectionShapes = 2, ppSelectionText = 3 }

    public enum PpPasteDataType { ppPasteText = 2 }

    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);

    public class Application
    {
        public Application()
        {
            ActivePresentation = new Presentation(this);
            ActiveWindow = new DocumentWindow(this, ActivePresentation.Slides[1]);
            Windows = new DocumentWindows();
        }

        public Presentation ActivePresentation { get; }
        public DocumentWindow ActiveWindow { get; }
        public DocumentWindows Windows { get; }
        /// <summary>The main window's handle; this stand-in has no window.</summary>
        public int HWND => 0;

        /// <summary>What Shape.Copy kept for Shapes.Paste.</summary>
        internal Shape copied;

        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        /// <summary>
        /// Nothing in this stub raises WindowActivate, unlike PowerPoint, which raises it when a
        /// document window is activated.
        /// </summary>
        public event EApplication_WindowActivateEventHandler WindowActivate;

        /// <summary>
        /// Both bodies are empty here, so no undo entry is started and nothing closes, whereas
        /// PowerPoint starts a new undo entry or quits.
        /// </summary>
        public void StartNewUndoEntry() { }
        public void Quit() { }

        internal void RaiseWindowSelectionChange(Selection sel) => WindowSelectionChange?.Invoke(sel);
    }

    /// <summary>
    /// Fixed at 1 in this stub; PowerPoint counts its open document windows.
    /// </summary>
    public class DocumentWindows { public int Count => 1; }

    public class DocumentWindow
    {
        private readonly Application app;
        internal readonly List<Shape> selected = new List<Shape>();
        internal TextRange selectedText;
        internal Slide selectedSlide;

        internal DocumentWindow(Application app, Slide slide)
        {
            this.app = app;
            View = new View { Slide = slide };
            Selection = new Selection(this);
        }

        public View View { get; }
        public Selection Selection { get; }

        internal void Select(Shape shape, bool replace)
        {
            if (selectedText == null && selectedSlide == null
                && (replace ? selected.Count == 1 && selected[0] == shape : selected.Contains(shape))) return;
            if (replace) selected.Clear();
            if (!selected.Contains(shape)) selected.Add(shape);
            Changed(null, null);
        }

        /// <summary>Selects text (its shape is then the selected shape) or a slide (no shapes).</summary>
        internal void Select(TextRange text, Slide slide)
        {
            selected.Clear();
            if (text != null) selected.Add(text.shape);
            Changed(text, slide);
        }

        internal void Unselect(Shape shape)
        {
            if (selected.Remove(shape)) Changed(null, null);
        }

        internal void UnselectAll()
        {
            if (selected.Count == 0 && selectedSlide == null) return;
            selected.Clear();
            Changed(null, null);
        }

        private void Changed(TextRange text, Slide slide)
        {
            selectedText = text;
            selectedSlide = slide;
            app.RaiseWindowSelectionChange(Selection);
        }
    }

    public class View { public Slide Slide { get; set; } }

    public class Selection
    {
        private readonly DocumentWindow window;
        internal Selection(DocumentWindow window) { this.window = window; }

        public PpSelectionType Type => window.selectedText != null ? PpSelectionType.ppSelectionText
            : window.selectedSlide != null ? PpSelectionType.ppSelectionSlides
            : window.selected.Count > 0 ? PpSelectionType.ppSelectionShapes : PpSelectionType.ppSelectionNone;
        /// <summary>The selected shapes in selection order, as a snapshot.</summary>
        public ShapeRange ShapeRange => new ShapeRange(window.selected);
        public void Unselect() => window.UnselectAll();

        /// <summary>The selected text; TextRange2 is the paragraphs that it touches.</summary>
        public TextRange TextRange => window.selectedText;
        public TextRange2 TextRange2 => window.selectedText?.Paragraphs2();
        public SlideRange SlideRange => new SlideRange(window.selectedSlide);
    }

    public class Presentation
    {
        internal Presentation(Application app)
        {
            Application = app;
            Slides = new Slides(new Slide(this));
        }

        public Application Application { get; }
        public Slides Slides { get; }
        public PageSetup PageSetup { get; } = new PageSetup();
        public Master SlideMaster { get; } = new Master();
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; } = 960;
        public float SlideHeight { get; set; } = 540;
    }

    public class Master { public OfficeTheme Theme { get; } = new OfficeTheme(); }

    public class Slides : IEnumerable
    {
        private readonly List<Slide> items = new List<Slide>();
        internal Slides(Slide first) { items.Add(first); }
        public int Count => items.Count;
        public Slide this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        internal int IndexOf(Slide slide) => items.IndexOf(slide);
    }

    public class SlideRange : IEnumerable
    {
        private readonly List<Slide> items = new List<Slide>();
        internal SlideRange(Slide slide) { if (slide != null) items.Add(slide); }
        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Slide
    {
        internal readonly Presentation presentation;
        internal int nextId = 2;

        internal Slide(Presentation presentation)
        {
            this.presentation = presentation;
            Shapes = new Shapes(this);
        }

        public Shapes Shapes { get; }
        public Application Application => presentation.Application;
        public int SlideNumber => presentation.Slides.IndexOf(this) + 1;

        public void Select() => Application.ActiveWindow.Select(null, this);
    }

    public class Shapes : IEnumerable
    {
        private readonly Slide slide;
        internal readonly List<Shape> items = new List<Shape>();
        internal Shapes(Slide slide) { this.slide = slide; }

        public int Count => items.Count;
        public Shape this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height) =>
            Add(new Shape(slide, MsoShapeType.msoAutoShape, Type.ToString().Substring("msoShape".Length), Left, Top, Width, Height));

        public Shape AddLine(float BeginX, float BeginY, float EndX, float EndY)
        {
            var line = new Shape(slide, MsoShapeType.msoLine, "Straight Connector",
                Math.Min(BeginX, EndX), Math.Min(BeginY, EndY), Math.Abs(EndX - BeginX), Math.Abs(EndY - BeginY));
            line.Fill.Visible = MsoTriState.msoFalse;
            return Add(line);
        }

        /// <summary>A table shape whose cells each hold a shape with its own text frame.</summary>
        public Shape AddTable(int NumRows, int NumColumns, float Left, float Top, float Width, float Height)
        {
            var shape = Add(new Shape(slide, MsoShapeType.msoTable, "Table", Left, Top, Width, Height));
            shape.Table = new Table(slide, NumRows, NumColumns);
            return shape;
        }

        /// <summary>Adds a copy of what Shape.Copy kept on top of the slide's shapes.</summary>
        public ShapeRange Paste()
        {
            // Only what Shape.Copy kept is pasted: this stub neither reads the system clipboard
            // here nor writes it in Copy, whereas PowerPoint pastes whatever the clipboard holds.
            var copied = slide.Application.copied ?? throw new InvalidOperationException("Nothing has been copied.");
            return new ShapeRange(new[] { Add(copied.CopyTo(slide)) });
        }

        private Shape Add(Shape shape)
        {
            items.Add(shape);
            return shape;
        }

        /// <summary>
        /// Shapes by name (string), by 1-based index (int), or an array of those; with no
        /// argument, every shape on the slide.
        /// </summary>
        public ShapeRange Range(object Index = null)
        {
            if (Index == null) return new ShapeRange(items);
            var keys = Index is Array array ? array.Cast<object>() : new[] { Index };
            return new ShapeRange(keys.Select(k => k is string name
                ? items.FirstOrDefault(s => s.Name == name) ?? throw new ArgumentException("No shape named " + name)
                : items[Convert.ToInt32(k) - 1]));
        }
    }

    public class ShapeRange : IEnumerable
    {
        private readonly List<Shape> items;
        internal ShapeRange(IEnumerable<Shape> shapes) { items = shapes.ToList(); }

        public int Count => items.Count;
        public Shape this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            for (int i = 0; i < items.Count; i++)
                items[i].Select(i == 0 ? Replace : MsoTriState.msoFalse);
        }

        /// <summary>
        /// Makes a group of these top-level shapes of one slide. The group takes the members' place
        /// on the slide (at the topmost member's z-position) and in the selection.
        /// </summary>
        public Shape Group()
        {
            var slideItems = items[0].slide.Shapes.items;
            var members = items.Distinct().OrderBy(s => slideItems.IndexOf(s)).ToList();
            if (members.Count < 2 || members.Any(s => s.group != null || !slideItems.Contains(s)))
                throw new InvalidOperationException("Group needs two or more shapes on the slide.");

            var group = new Shape(members[0].slide, MsoShapeType.msoGroup, "Group", 0, 0, 0, 0);
            group.HasTextFrame = MsoTriState.msoFalse;
            int position = slideItems.IndexOf(members[members.Count - 1]) - (members.Count - 1);
            var window = group.slide.Application.ActiveWindow;
            bool wasSelected = members.Any(s => window.selected.Contains(s));
            foreach (var m in members)
            {
                slideItems.Remove(m);
                window.selected.Remove(m);
                m.group = group;
                group.GroupItems.items.Add(m);
            }
            slideItems.Insert(position, group);
            if (wasSelected) window.Select(group, false);
            return group;
        }
    }

    public class GroupShapes : IEnumerable
    {
        internal readonly List<Shape> items = new List<Shape>();
        public int Count => items.Count;
        public Shape this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Shape
    {
        internal readonly Slide slide;
        internal Shape group;
        private float left, top, width, height, rotation;

        internal Shape(Slide slide, MsoShapeType type, string baseName, float left, float top, float width, float height)
        {
            this.slide = slide;
            Type = type;
            Id = slide.nextId++;
            Name = baseName + " " + (Id - 1);
            this.left = left; this.top = top; this.width = width; this.height = height;
            HasTextFrame = type == MsoShapeType.msoAutoShape ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            TextFrame = new TextFrame(this);
            TextFrame2 = new TextFrame2(TextFrame);
            Fill = new FillFormat(slide);
            Line = new LineFormat(slide);
            if (type == MsoShapeType.msoGroup) GroupItems = new GroupShapes();
        }

        public int Id { get; }
        public string Name { get; set; }
        public MsoShapeType Type { get; }
        public Application Application => slide.Application;
        /// <summary>The slide that the shape is on.</summary>
        public object Parent => slide;

        // A group's frame is the union of its members' frames; moving or resizing the group moves
        // or scales its members.
        public float Left
        {
            get => GroupItems == null ? left : GroupItems.items.Min(s => s.Left);
            set { if (GroupItems == null) left = value; else { float d = value - Left; foreach (var s in GroupItems.items) s.Left += d; } }
        }

        public float Top
        {
            get => GroupItems == null ? top : GroupItems.items.Min(s => s.Top);
            set { if (GroupItems == null) top = value; else { float d = value - Top; foreach (var s in GroupItems.items) s.Top += d; } }
        }

        public float Width
        {
            get => GroupItems == null ? width : GroupItems.items.Max(s => s.Left + s.Width) - Left;
            set
            {
                if (GroupItems == null) { width = value; return; }
                float l = Left, w = Width;
                if (w == 0) return;
                foreach (var s in GroupItems.items) { s.Left = l + (s.Left - l) * value / w; s.Width = s.Width * value / w; }
            }
        }

        public float Height
        {
            get => GroupItems == null ? height : GroupItems.items.Max(s => s.Top + s.Height) - Top;
            set
            {
                if (GroupItems == null) { height = value; return; }
                float t = Top, h = Height;
                if (h == 0) return;
                foreach (var s in GroupItems.items) { s.Top = t + (s.Top - t) * value / h; s.Height = s.Height * value / h; }
            }
        }

        /// <summary>Degrees clockwise, kept in [0, 360) as PowerPoint does.</summary>
        public float Rotation
        {
            get => rotation;
            set { rotation = value % 360f; if (rotation < 0) rotation += 360f; }
        }

        /// <summary>
        /// In this stub LockAspectRatio is only stored, and setting Width or Height never changes
        /// the other. PowerPoint keeps the proportions when the ratio is locked.
        /// </summary>
        public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoFalse;
        public MsoTriState HasTextFrame { get; internal set; }
        public TextFrame TextFrame { get; }
        public TextFrame2 TextFrame2 { get; }
        public MsoTriState HasTable => Table != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public Table Table { get; internal set; }
        public FillFormat Fill { get; }
        public LineFormat Line { get; }
        public Adjustments Adjustments { get; } = new Adjustments();
        public GroupShapes GroupItems { get; }

        /// <summary>1-based place in the slide's (or the group's) z-order.</summary>
        public int ZOrderPosition => (group != null ? group.GroupItems.items : slide.Shapes.items).IndexOf(this) + 1;

        public void Select(MsoTriState Replace = MsoTriState.msoTrue) =>
            slide.Application.ActiveWindow.Select(this, Replace == MsoTriState.msoTrue);

        /// <summary>Keeps a copy of the shape as it is now for Shapes.Paste.</summary>
        public void Copy() => slide.Application.copied = CopyTo(slide);

        /// <summary>A new shape like this one, with its text, fill, line and members, on no list yet.</summary>
        internal Shape CopyTo(Slide target)
        {
            // The copy takes the text but not its font, paragraph formats, margins, adjustments or
            // table, unlike a PowerPoint copy, which carries the whole shape.
            var copy = new Shape(target, Type, "", left, top, width, height)
                { Name = Name, Rotation = Rotation, LockAspectRatio = LockAspectRatio, HasTextFrame = HasTextFrame };
            copy.TextFrame.TextRange.Text = TextFrame.TextRange.Text;
            copy.Fill.Visible = Fill.Visible;
            Fill.ForeColor.CopyTo(copy.Fill.ForeColor);
            copy.Line.Visible = Line.Visible;
            copy.Line.Weight = Line.Weight;
            copy.Line.DashStyle = Line.DashStyle;
            Line.ForeColor.CopyTo(copy.Line.ForeColor);
            foreach (var m in GroupItems?.items ?? new List<Shape>())
            {
                var member = m.CopyTo(target);
                member.group = copy;
                copy.GroupItems.items.Add(member);
            }
            return copy;
        }

        public void Delete()
        {
            (group != null ? group.GroupItems.items : slide.Shapes.items).Remove(this);
            slide.Application.ActiveWindow.Unselect(this);
        }

        /// <summary>Puts the members back on the slide in the group's place and returns them.</summary>
        public ShapeRange Ungroup()
        {
            if (GroupItems == null || group != null) throw new InvalidOperationException("Not a top-level group.");
            var slideItems = slide.Shapes.items;
            var window = slide.Application.ActiveWindow;
            int position = slideItems.IndexOf(this);
            bool wasSelected = window.selected.Remove(this);
            slideItems.RemoveAt(position);
            slideItems.InsertRange(position, GroupItems.items);
            foreach (var m in GroupItems.items)
            {
                m.group = null;
                if (wasSelected) window.selected.Add(m);
            }
            if (wasSelected) slide.Application.RaiseWindowSelectionChange(window.Selection);
            return new ShapeRange(GroupItems.items);
        }
    }

    public class Adjustments
    {
        private readonly Dictionary<int, float> values = new Dictionary<int, float>();
        public float this[int index]
        {
            // In this stub any index reads 0 until it is set; PowerPoint gives each shape type its
            // own defaults and rejects an index past the shape's adjustments.
            get => values.TryGetValue(index, out var v) ? v : 0f;
            set => values[index] = value;
        }
    }

    public class ColorFormat
    {
        private readonly Slide slide;
        private int rgb;
        private MsoThemeColorIndex themeColor = MsoThemeColorIndex.msoNotThemeColor;
        internal ColorFormat(Slide slide) { this.slide = slide; }

        /// <summary>
        /// A theme colour's RGB is the one in its slide master's theme colour scheme: Text1,
        /// Background1, Text2 and Background2 are Dark1, Light1, Dark2 and Light2.
        /// </summary>
        public int RGB
        {
            get => themeColor == MsoThemeColorIndex.msoNotThemeColor || slide == null ? rgb
                : slide.presentation.SlideMaster.Theme.ThemeColorScheme.Colors((MsoThemeColorSchemeIndex)((int)themeColor > 12 ? (int)themeColor - 12 : (int)themeColor)).RGB;
            set { rgb = value; themeColor = MsoThemeColorIndex.msoNotThemeColor; }
        }
        public MsoThemeColorIndex ObjectThemeColor { get => themeColor; set => themeColor = value; }
        public MsoColorType Type => themeColor == MsoThemeColorIndex.msoNotThemeColor ? MsoColorType.msoColorTypeRGB : MsoColorType.msoColorTypeScheme;
        public float Brightness { get; set; }

        internal void CopyTo(ColorFormat other)
        {
            other.rgb = rgb;
            other.themeColor = themeColor;
            other.Brightness = Brightness;
        }
    }

    public class FillFormat
    {
        internal FillFormat(Slide slide) { ForeColor = new ColorFormat(slide); }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; }
    }

    public class LineFormat
    {
        internal LineFormat(Slide slide) { ForeColor = new ColorFormat(slide); }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; }
        public float Weight { get; set; } = 0.75f;
        public MsoLineDashStyle DashStyle { get; set; } = MsoLineDashStyle.msoLineSolid;
    }

    public class TextFrame
    {
        internal TextFrame(Shape shape) { TextRange = new TextRange(shape); }
        public TextRange TextRange { get; }
        public MsoTriState HasText => string.IsNullOrEmpty(TextRange.Text) ? MsoTriState.msoFalse : MsoTriState.msoTrue;
        public MsoTriState WordWrap { get; set; } = MsoTriState.msoTrue;
        public float MarginLeft { get; set; } = 7.2f;
        public float MarginRight { get; set; } = 7.2f;
        public float MarginTop { get; set; } = 3.6f;
        public float MarginBottom { get; set; } = 3.6f;
    }

    public class TextRange
    {
        internal readonly Shape shape;
        private readonly TextRange owner;
        private string text = "";
        /// <summary>The whole text's paragraph formats, one a paragraph.</summary>
        private readonly List<ParagraphState> paragraphs = new List<ParagraphState>();

        internal TextRange(Shape shape, TextRange owner = null, int start = 1, int length = 0)
        {
            this.shape = shape; this.owner = owner; Start = start; Length = length;
            Font = new Font(shape.slide);
        }

        /// <summary>The whole text, or for a range found in it, its part of the owner's text.</summary>
        public string Text
        {
            get => owner == null ? text : owner.text.Substring(Start - 1, Length);
            set
            {
                value = value ?? "";
                if (owner == null) { text = value; return; }
                owner.text = owner.text.Substring(0, Start - 1) + value + owner.text.Substring(Start - 1 + Length);
                Length = value.Length;
            }
        }

        public Font Font { get; }
        public int Start { get; }
        public int Length { get; private set; }

        /// <summary>The first match after character position After (0 = from the start), or null.</summary>
        public TextRange Find(string FindWhat, int After = 0, MsoTriState MatchCase = MsoTriState.msoFalse, MsoTriState WholeWords = MsoTriState.msoFalse)
        {
            var comparison = MatchCase == MsoTriState.msoTrue ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // WholeWords is ignored in this stub, so "cat" also matches inside "concatenate",
            // whereas PowerPoint with msoTrue matches whole words only.
            int at = string.IsNullOrEmpty(FindWhat) || After > text.Length ? -1 : text.IndexOf(FindWhat, After, comparison);
            return at < 0 ? null : new TextRange(shape, this, at + 1, FindWhat.Length);
        }

        /// <summary>Replaces the first match after After and returns the new text's range, or null.</summary>
        public TextRange Replace(string FindWhat, string ReplaceWhat, int After = 0, MsoTriState MatchCase = MsoTriState.msoFalse, MsoTriState WholeWords = MsoTriState.msoFalse)
        {
            var found = Find(FindWhat, After, MatchCase, WholeWords);
            if (found != null) found.Text = ReplaceWhat;
            return found;
        }

        /// <summary>Puts the clipboard's text in place of this range, which then holds it.</summary>
        public TextRange PasteSpecial(PpPasteDataType DataType, MsoTriState DisplayAsIcon, string IconFileName, int IconIndex, string IconLabel, MsoTriState Link)
        {
            // This stub ignores every argument and always pastes plain text; PowerPoint pastes in
            // the format that DataType names.
            if (!System.Windows.Forms.Clipboard.ContainsText()) throw new InvalidOperationException("The clipboard holds no text.");
            Text = System.Windows.Forms.Clipboard.GetText();
            return this;
        }

        /// <summary>Makes this text the window's selection.</summary>
        public void Select() => shape.slide.Application.ActiveWindow.Select(this, null);

        /// <summary>The paragraphs (split at "\r") that this range touches, in Office's text model.</summary>
        internal TextRange2 Paragraphs2()
        {
            var root = owner ?? this;
            int count = root.text.Split('\r').Length;
            while (root.paragraphs.Count < count) root.paragraphs.Add(new ParagraphState());
            root.paragraphs.RemoveRange(count, root.paragraphs.Count - count);
            int first = root.text.Substring(0, Start - 1).Count(c => c == '\r');
            return new TextRange2(root.Font, root.paragraphs.Skip(first).Take(Text.Count(c => c == '\r') + 1).ToArray());
        }
    }

    public class Font
    {
        internal Font(Slide slide = null) { Color = new ColorFormat(slide); }
        public string Name { get; set; }
        public string NameFarEast { get; set; }
        public string NameAscii { get; set; }
        public string NameComplexScript { get; set; }
        public string NameOther { get; set; }
        public float Size { get; set; } = 18;
        public ColorFormat Color { get; }
    }

    public class Table
    {
        private readonly Cell[,] cells;

        internal Table(Slide slide, int rows, int columns)
        {
            cells = new Cell[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    cells[r, c] = new Cell(new Shape(slide, MsoShapeType.msoAutoShape, "Cell", 0, 0, 0, 0));
            Rows = new Rows(rows);
            Columns = new Columns(columns);
        }

        public Rows Rows { get; }
        public Columns Columns { get; }
        public Cell Cell(int Row, int Column) => cells[Row - 1, Column - 1];
    }

    public class Rows { internal Rows(int count) { Count = count; } public int Count { get; } }
    public class Columns { internal Columns(int count) { Count = count; } public int Count { get; } }
    public class Cell { internal Cell(Shape shape) { Shape = shape; } public Shape Shape { get; } }
}
