/*
 * Runs the insert commands through the ribbon on a fresh session and checks where each new shape
 * lands and how it looks on a 960 by 540 point slide. Each test reads the result from the window's
 * selection, so a command must leave exactly its new shape selected. The chart test calls the
 * logic directly and counts the whole selection instead. Expected positions are built from
 * centimetre distances and from the body band between BodyTop and BodyBottom.
 */
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using WelbeLix.VSTO.Logic;
using Xunit;

public class InsertTests
{
    /// <summary>
    /// Points per centimetre (72 / 2.54). The body band runs from 4 cm below the slide's top to 1
    /// cm above its bottom, about 113.39 to 511.65 points.
    /// </summary>
    private const float Cm = 28.3465f;
    private const float BodyTop = 4 * Cm, BodyBottom = 540 - Cm;

    /// <summary>
    /// Fails unless the command left exactly one shape selected, then returns that shape;
    /// ShapeRange is indexed from 1.
    /// </summary>
    private static Shape Inserted(Session session)
    {
        Assert.Equal(PpSelectionType.ppSelectionShapes, session.App.ActiveWindow.Selection.Type);
        Assert.Equal(1, session.App.ActiveWindow.Selection.ShapeRange.Count);
        return session.App.ActiveWindow.Selection.ShapeRange[1];
    }

    [Fact]
    public void ShaftIsAGroupedBarWithItsUnderlineAtTheBodysTopLeft()
    {
        var session = new Session();
        session.Use("InsertNewShaftObjects");
        Shape shaft = Inserted(session);
        Assert.Equal(MsoShapeType.msoGroup, shaft.Type);
        Session.Near(new[] { Cm, BodyTop, 3 * Cm, 0.9f * Cm }, shaft.Left, shaft.Top, shaft.Width, shaft.Height);
        Shape bar = shaft.GroupItems[1], underline = shaft.GroupItems[2];
        Assert.Equal("XXX", bar.TextFrame.TextRange.Text);
        Assert.Equal(0.1f * Cm, bar.TextFrame.MarginLeft, 4);
        Assert.Equal(MsoTriState.msoFalse, bar.Fill.Visible);
        // The underline is the group's second item and starts where the 0.9 cm bar ends, at about
        // 138.90 points.
        Assert.Equal(BodyTop + 0.9f * Cm, underline.Top, 3);
    }

    [Fact]
    public void DashedLineAndTakeAwayFollowTheirBodyPlacement()
    {
        var session = new Session();
        session.Use("InsertNewDashedLine");
        Shape line = Inserted(session);
        Session.Near(new[] { Cm, (BodyTop + BodyBottom) / 2, 5 * Cm }, line.Left, line.Top, line.Width);
        Assert.Equal(MsoLineDashStyle.msoLineDash, line.Line.DashStyle);

        session.Use("InsertTakeAway");
        Shape takeAway = Inserted(session);
        // A 20 cm wide box centred across 960 points has left = (960 - 566.93) / 2, about 196.54,
        // and its top sits 2 cm above the body's bottom.
        Assert.Equal((960 - 20 * Cm) / 2, takeAway.Left, 3);
        Assert.Equal(BodyBottom - 2 * Cm, takeAway.Top, 3);
        Assert.Equal(MsoTriState.msoFalse, takeAway.Line.Visible);
        Assert.Equal(0xFFFFFF, takeAway.TextFrame.TextRange.Font.Color.RGB);
    }

    [Fact]
    public void StickyNoteGoesToTheSlidesTopRightCorner()
    {
        var session = new Session();
        session.Use("InsertStickyNote");
        Shape note = Inserted(session);
        Session.Near(new[] { 960 - 4 * Cm, 0f }, note.Left, note.Top);
        Assert.Equal(0x00FFFF, note.Fill.ForeColor.RGB);
    }

    [Fact]
    public void HarveyBallsAreACircleWithAPieOfTheirShare()
    {
        var session = new Session();
        session.Use("InsertEmptyHarveyBall");
        Shape empty = Inserted(session);
        Assert.Equal(MsoShapeType.msoAutoShape, empty.Type);
        Session.Near(new[] { (960 - Cm) / 2, (540 - Cm) / 2 }, empty.Left, empty.Top);

        session.Use("InsertThreeQuatersHarveyBall");
        Shape ball = Inserted(session);
        Assert.Equal(MsoShapeType.msoGroup, ball.Type);
        Assert.Equal(MsoTriState.msoTrue, ball.LockAspectRatio);
        Shape pie = ball.GroupItems[2];
        // The pie is the group's second item; its two adjustments run from -90 to 180 degrees, a
        // span of 270 degrees or three quarters of the circle.
        Assert.Equal(new[] { -90f, 180f }, new[] { pie.Adjustments[1], pie.Adjustments[2] });
    }

    [Fact]
    public void ChartIsHeadersOverRowsOfCellsWithDashedLinesBetween()
    {
        // InsertChartWindow calls this with the rows, columns and dashed-line choice.
        var session = new Session();
        InsertLogic.CreateChart(2, 3, true);
        var created = session.App.ActiveWindow.Selection.ShapeRange.Cast<Shape>().ToList();
        // For 2 rows and 3 columns this is three headers (the only groups), one dashed line
        // between the two rows, and three cells in each row.
        Assert.Equal(3 + 1 + 3 + 3, created.Count);
        Assert.Equal(3, created.Count(s => s.Type == MsoShapeType.msoGroup));
        // Three cells share the body width less 2 cm of side margins and two 5 point gaps: (960 -
        // 56.69 - 10) / 3 ≈ 297.77. Each of the two rows gets half of the body height less the 0.9
        // cm header row and two 5 point gaps, about 181.38.
        float width = (960 - 2 * Cm - 10) / 3;
        float height = (BodyBottom - BodyTop - 0.9f * Cm - 5 - 5) / 2;
        // The last shape in the selection is the bottom-right cell, at left ≈ 633.89 and top ≈
        // 330.28 (body top, header, gap, first row, gap).
        Shape secondRowLast = created.Last();
        Assert.Equal(Cm + 2 * (width + 5), secondRowLast.Left, 3);
        Assert.Equal(BodyTop + 0.9f * Cm + 5 + height + 5, secondRowLast.Top, 3);
        Session.Near(new[] { width, height }, secondRowLast.Width, secondRowLast.Height);
    }
}
