/*
 * Runs text commands through a Session against PowerPoint text: pasting clipboard text into a
 * found span, setting fonts on selected text only, and pasting recorded bullet formats by indent
 * level.
 */
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using WelbeLix.VSTO.Core;
using Xunit;

public class TextTests
{
    [Fact]
    public void PastePlainTextPutsTheClipboardsTextAtTheTextSelection()
    {
        var session = new Session("A 100 100 200 50");
        TextRange text = session["A"].TextFrame.TextRange;
        text.Text = "Total: XXX pt";
        // Only the placeholder is selected, so the paste replaces it and keeps the text on either
        // side.
        text.Find("XXX").Select();
        Clipboard.SetText("42");
        session.Use("PastePlainText");
        Assert.Equal("Total: 42 pt", text.Text);
    }

    [Fact]
    public void FontsOnATextSelectionChangeOnlyThatText()
    {
        var session = new Session("A 100 100 200 50", "B 100 200 200 50");
        session["A"].TextFrame.TextRange.Text = "見出し";
        session["B"].TextFrame.TextRange.Text = "本文";
        session["A"].TextFrame.TextRange.Select();
        session.Use("StandardizeFontsToArialAndMSPGothic");
        Font font = session["A"].TextFrame.TextRange.Font;
        // The Latin, Far East and other-script fonts are each set to the shown name.
        Assert.Equal(("Arial", "ＭＳ Ｐゴシック", "Arial"), (font.Name, font.NameFarEast, font.NameOther));
        // B was not selected, so its font name stays unset.
        Assert.Null(session["B"].TextFrame.TextRange.Font.Name);
    }

    [Fact]
    public void BulletPasteGivesEachParagraphTheRecordedSlotOfItsIndentLevel()
    {
        var session = new Session("A 100 100 200 100");
        Shape shape = session["A"];
        shape.TextFrame.TextRange.Text = "One\rTwo\rThree";
        // Only the second paragraph moves to level 2, and the other two stay on the first level.
        shape.TextFrame2.TextRange[2, -1].ParagraphFormat.IndentLevel = 2;
        // The second level's slot as recording a bulleted paragraph leaves it; the first has none.
        BulletSettings slot = SettingsManager.Instance.Bullets[2];
        (slot.Flag, slot.IndentLevel, slot.LeftIndent, slot.BulletVisible_Value, slot.BulletType_Value) = (true, 2, 36, -1, 1);
        (slot.BulletCharacter, slot.BulletFontName, slot.BulletRelativeSize) = (8226, "Arial", 1);
        shape.TextFrame.TextRange.Select();
        session.Use("BulletSettingsPasteAll");

        TextRange2 paragraphs = shape.TextFrame2.TextRange;
        // Pasting bullets keeps the paragraph count at three.
        Assert.Equal(3, paragraphs.Count);
        ParagraphFormat2 second = paragraphs[2, -1].ParagraphFormat;
        Assert.Equal((MsoTriState.msoTrue, 8226, "Arial", 36f), (second.Bullet.Visible, second.Bullet.Character, second.Bullet.Font.Name, second.LeftIndent));
        // The first and third paragraphs are on a level with no recorded slot, so they end with
        // bullets off.
        Assert.Equal(MsoTriState.msoFalse, paragraphs[1, -1].ParagraphFormat.Bullet.Visible);
        Assert.Equal(MsoTriState.msoFalse, paragraphs[3, -1].ParagraphFormat.Bullet.Visible);
    }
}
