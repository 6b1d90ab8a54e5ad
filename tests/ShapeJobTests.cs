/*
 * Runs the alignment, stretching, positioning, selection and grouping commands on small decks and
 * checks the shapes' geometry afterwards. Each deck line gives a name, left, top, width, height
 * and an optional rotation in degrees. A leading * puts the shape in the starting selection, in
 * deck order. Which shape acts as the basis depends on the tglA and tglB reference toggles kept in
 * the shared settings file. Turned shapes are checked by the box they visibly cover, through
 * Session.VisualLeft, rather than by their Left.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using WelbeLix.VSTO.Core;
using Xunit;

public class ShapeJobTests
{
    /// <summary>
    /// Body edges lie 1 cm (28.3465 points) in from each side of a 960 point wide slide.
    /// </summary>
    private const double BodyLeft = 28.3465, BodyRight = 960 - 28.3465;

    [Fact]
    public void AlignLeftMovesTheOthersToTheBasisFollowingTheReferenceMode()
    {
        string[] deck = { "*A 100 100 200 50", "*B 300 200 120 80 30", "*C 400 300 60 60" };
        var first = new Session(deck);
        // First-selected mode makes A, at left 100, the basis, and A itself stays put.
        first.Use("tglA", "true");
        first.Use("AlignLeft");
        Assert.Equal(100, first["A"].Left);
        // B is turned 30 degrees, so it covers 120·cos30 + 80·sin30 ≈ 143.92 points around its
        // centre. For a visible left of 100, its Left becomes 100 - 60 + 71.96 = 111.96.
        Assert.Equal(100, Session.VisualLeft(first["B"]), 3);
        Assert.Equal(100, first["C"].Left, 3);
        Assert.Equal(new[] { 100f, 50f, 120f, 80f, 200f, 300f }, new[] { first["A"].Top, first["A"].Height, first["B"].Width, first["B"].Height, first["B"].Top, first["C"].Top });

        var last = new Session(deck);
        last.Use("tglB", "true");
        // In last-selected mode C, the last shape of the deck, is the basis at left 400.
        last.Use("AlignLeft");
        Assert.Equal(400, last["C"].Left);
        Assert.Equal(400, last["A"].Left, 3);
        Assert.Equal(400, Session.VisualLeft(last["B"]), 3);
        // Turns first-selected mode back on so that last-selected mode does not carry into later
        // tests through the shared file.
        last.Use("tglA", "true");
    }

    [Fact]
    public void EdgeAlignmentsNeedTwoShapes()
    {
        var session = new Session("*A 100 100 200 50", "B 300 300 50 50");
        session.Use("tglA", "true");
        // With only A selected, both commands leave every shape where it was.
        session.Use("AlignRightToLeft");
        session.Use("AlignChart");
        Assert.Equal(100, session["A"].Left);
        Assert.Equal(300, session["B"].Left);

        // msoFalse adds B to the selection after A instead of replacing the selection, so A is the
        // basis.
        session["B"].Select(MsoTriState.msoFalse);
        session.Use("AlignRightToLeft");
        // B's right edge goes to A's left edge, 100 - 50 = 50; the next command puts B's top on
        // A's bottom, 100 + 50 = 150.
        Assert.Equal(50, session["B"].Left, 3);
        session.Use("AlignTopToBottom");
        Assert.Equal(150, session["B"].Top, 3);
    }

    [Fact]
    public void AlignChartSnapsAJitteredLayoutIntoRowsAndColumnsAndAlignChartEquallySpreadsThem()
    {
        string[] deck = { "*A 101 98 100 50", "*B 248 103 100 50", "*C 503 100 100 50",
                          "*D 99 251 100 50", "*E 252 249 100 50", "*F 498 250 100 50" };
        var session = new Session(deck);
        // The lefts 101/99, 248/252 and 503/498 form three columns and the tops form two rows.
        // Each column and row gets one shared value: for example, 101 and 99 become 100, and 248
        // and 252 become 250.
        session.Use("AlignChart");
        var s = "ABCDEF".Select(c => session[c.ToString()]).ToArray();
        Assert.Equal(new[] { s[0].Top, s[0].Top, s[0].Top, s[3].Top, s[3].Top, s[3].Top }, s.Select(x => x.Top));
        Assert.Equal(new[] { s[0].Left, s[1].Left, s[2].Left, s[0].Left, s[1].Left, s[2].Left }, s.Select(x => x.Left));
        Assert.Equal(100, s[0].Left, 3);
        Assert.Equal(250, s[1].Left, 3);
        Assert.Equal(250, s[3].Top, 3);

        // The outer columns stay at 100 and 500.5, and the middle column moves to make the gaps
        // equal: (100 + 500.5) / 2 = 300.25 for these 100 wide shapes.
        session.Use("AlignChartEqually");
        Assert.Equal(100, s[0].Left, 3);
        Assert.Equal(300.25, s[1].Left, 3);
        Assert.Equal(500.5, s[5].Left, 3);
        Assert.Equal(s[0].Top, s[2].Top);

        // One gap, and gaps all alike, still part the columns.
        var pair = new Session("*A 100 100 100 50", "*B 500 102 100 50");
        // A single 400 point step still gives two columns, while tops 100 and 102 make one row at
        // 101.
        pair.Use("AlignChart");
        Session.Near(new[] { 100f, 500f, 101f, 101f }, pair["A"].Left, pair["B"].Left, pair["A"].Top, pair["B"].Top);
        var even = new Session("*A 100 100 100 50", "*B 300 100 100 50", "*C 500 100 100 50");
        // Three equal 200 point steps stay three columns at their own lefts.
        even.Use("AlignChart");
        Session.Near(new[] { 100f, 300f, 500f }, even["A"].Left, even["B"].Left, even["C"].Left);
    }

    [Fact]
    public void SingleShapeStretchesReachTheBodyRangeKeepingTheOtherEdge()
    {
        var session = new Session("*A 300 200 100 50");
        // A lone shape stretches to the body range: its left goes to about 28.35 while its right
        // edge stays at 400, so its width grows to about 371.65.
        session.Use("AlignLeftWithRightFixed");
        Assert.Equal(BodyLeft, session["A"].Left, 2);
        Assert.Equal(400, session["A"].Left + session["A"].Width, 3);

        var turned = new Session("*T 300 200 100 50 30");
        // For the 30 degree turn the visible left stays at 350 - (86.60 + 25) / 2 ≈ 294.20. The
        // visible right, left + W·cos30 + H·sin30, reaches the body's right edge at about 931.65.
        turned.Use("AlignRightWithLeftFixed");
        double left = Session.VisualLeft(turned["T"]);
        Assert.Equal(300 + 50 - (100 * Math.Cos(Math.PI / 6) + 50 * 0.5) / 2, left, 2);
        Assert.Equal(BodyRight, left + turned["T"].Width * Math.Cos(Math.PI / 6) + turned["T"].Height * 0.5, 2);
    }

    [Fact]
    public void StretchesAgainstTheBasisAndTheOthers()
    {
        var session = new Session("*A 100 100 100 50", "*B 400 300 50 40");
        // B's left goes to A's right edge at 200 while B's right edge stays at 450, so B becomes
        // 250 wide.
        session.Use("AlignLeftToRightWithRightFixed");
        Assert.Equal(200, session["B"].Left, 3);
        Assert.Equal(450, session["B"].Left + session["B"].Width, 3);

        // A is then fitted to B's box: left 200, top 300, width 250 and height 40.
        session.Use("AdjustLeftAndRightAndTopAndBottomToOthers");
        Assert.Equal(new[] { 200f, 300f, 250f, 40f }, new[] { session["A"].Left, session["A"].Top, session["A"].Width, session["A"].Height });
    }

    [Fact]
    public void SetObjectPositionPutsTheChosenEdgesOnTheCopiedPosition()
    {
        var session = new Session("*A 300 200 100 50", "*B 500 100 40 40 90");
        var settings = SettingsManager.Instance;
        settings.ReferencePosition_Left = 60;
        settings.ReferencePosition_Top = 80;
        // With the edge choices as loaded, A's top-left corner lands on the copied point (60, 80).
        session.Use("SetObjectPosition");
        Assert.Equal(new[] { 60f, 80f }, new[] { session["A"].Left, session["A"].Top });

        settings.ObjectPosition_Left = false;
        settings.ObjectPosition_Center = true;
        settings.ObjectPosition_Top = false;
        settings.ObjectPosition_Bottom = true;
        // A's horizontal centre and bottom edge now take the point: left = 60 - 50 = 10 and top =
        // 80 - 50 = 30. B is a 40 point square, so its 90 degree turn changes nothing, and it
        // lands at 60 - 20 = 40 and 80 - 40 = 40.
        session.Use("SetObjectPosition");
        Assert.Equal(new[] { 10f, 30f }, new[] { session["A"].Left, session["A"].Top });
        Assert.Equal(new[] { 40f, 40f }, new[] { session["B"].Left, session["B"].Top });
        SettingsManager.Load();
    }

    [Fact]
    public void ExtremeSelectionsKeepTheShapesWithinOnePointOfTheEdge()
    {
        var session = new Session("*A 100 100 50 50", "*B 100.5 300 80 40", "*C 101 200 50 50", "*D 400 400 50 60");
        // The leftmost edge is at 100. B at 100.5 is kept, but C at 101, a full point away, is
        // not, so the bound is strictly less than one point.
        session.Use("SelectLeftObjects");
        Assert.Equal("A B", session.Selected);

        // Select(msoFalse) adds each shape to the selection, so all four are selected before the
        // next command.
        foreach (var s in session.Shapes) s.Select(MsoTriState.msoFalse);
        // The bottoms are 150, 340, 250 and 460, so only D is kept.
        session.Use("SelectBottomObjects");
        Assert.Equal("D", session.Selected);
    }

    [Fact]
    public void SameEdgeSelectionAddsTheSlidesShapesOnThatEdge()
    {
        var session = new Session("A 100 100 50 50", "*B 100 300 80 40", "C 300 300 50 50");
        // The code releases each slide shape as a COM object, which the stand-in is not, so the
        // walk stops after the first shape on the slide.
        Assert.Throws<ArgumentException>(() =>
        {
            // The ribbon method is reached by reflection, which wraps its exception in
            // TargetInvocationException; the inner exception is thrown again so that Assert.Throws
            // can match it.
            try { session.Use("SelectSameLeftObjectsInSlide"); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
        });
        // A, which shares B's left of 100, is added after B; C at 300 is not.
        Assert.Equal("B A", session.Selected);
    }

    [Fact]
    public void HorizontallyGroupGroupsEachRowEvenWhenACopyKeepsItsName()
    {
        var session = new Session("*A 100 100 50 50", "*B 200 100 50 50", "*A 100 300 50 50", "*C 200.5 300 50 50", "*D 300 400 50 50");
        // Rows are found by top: A and B at 100, the copy of A and C at 300, and D alone at 400,
        // which stays ungrouped.
        session.Use("HorizontallyGroup");
        var groups = session.Shapes.Where(s => s.Type == MsoShapeType.msoGroup).ToList();
        Assert.Equal(new[] { "A B", "A C" }, groups.Select(g => string.Join(" ", g.GroupItems.Cast<Shape>().Select(s => s.Name))));
        // Only the new groups end up selected, in the order they were made.
        Assert.Equal(string.Join(" ", groups.Select(g => g.Name)), session.Selected);
        // D, a one-shape row, is left as it was and is still the slide's last shape.
        Assert.Equal("D", session.Shapes.Last().Name);
    }

    [Fact]
    public void WordWrapCheckBoxShowsTheFirstSelectedShape()
    {
        var session = new Session("*A 100 100 50 50", "*B 200 100 50 50");
        var box = new DeckHost.RibbonControl("CheckBoxWordWrap");
        session["A"].TextFrame.WordWrap = MsoTriState.msoFalse;
        // The pressed state follows A, the first selected shape, as A's WordWrap is switched.
        Assert.Equal(false, session.Call("ChangeWordWrap_getPressed", box));
        session["A"].TextFrame.WordWrap = MsoTriState.msoTrue;
        Assert.Equal(true, session.Call("ChangeWordWrap_getPressed", box));
        session.App.ActiveWindow.Selection.Unselect();
        // With nothing selected, the box reads as unpressed.
        Assert.Equal(false, session.Call("ChangeWordWrap_getPressed", box));
        // A text selection inside B counts as B being selected, and B's wrap, never changed here,
        // reads as pressed.
        session["B"].TextFrame.TextRange.Select();
        Assert.Equal(true, session.Call("ChangeWordWrap_getPressed", box));
    }
}
