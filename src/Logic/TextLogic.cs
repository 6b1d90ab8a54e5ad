/*
 * Text operations on selected PowerPoint shapes: moving tab-separated text between the clipboard
 * and shapes laid out as a grid, sequential numbering, clearing text, writing "XXX", swapping two
 * texts, copying one reference shape's text to the others, pasting plain text, and find and
 * replace. Excel transfers parse the clipboard with ParseTsvGrid and map shapes to rows and
 * columns through GridHelper.BuildClusterGrid. After the transfer they report overlapping shapes
 * and unfilled positions in one warning box. Each method that edits text first starts a new undo
 * entry. Several methods swallow per-shape failures and release each shape's COM reference.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using static AltShift_VSTO.Globals;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using System.Runtime.InteropServices;

namespace WelbeLix.VSTO.Logic
{
    public static class TextLogic
    {
        // 1. EXCEL TO PP (Index Mapping)
        public static void ExcelToPP(ShapeRange shapes)
        {
            // Returns before the undo entry when the clipboard has no text, so nothing is
            // recorded.
            string clip = WelbeLix.VSTO.Core.ClipboardHelper.GetText();
            if (string.IsNullOrEmpty(clip)) return;
            ThisAddIn.Application.StartNewUndoEntry();

            var sourceData = ParseTsvGrid(clip);
            if (sourceData.Count == 0) return;

            // Materialised so the grid can be built from it and each shape released once
            // afterwards.
            var list = shapes.IterateLeafShapes().ToList();
            if (list.Count == 0) return;

            // Build grid using helper
            var grid = GridHelper.BuildClusterGrid(list, s => s.Top, s => s.Left, s => s.Height, s => s.Width, out int overlapSkipped);

            // Direct Index Assignment
            for (int r = 0; r < Math.Min(sourceData.Count, grid.Count); r++)
            {
                // Data row r goes to grid row r by index; surplus rows on either side are dropped,
                // e.g. 3 data rows over a 2-row grid loses the third.
                var rowData = sourceData[r];
                var shapeRow = grid[r];
                // Surplus cells on the longer side of a row are ignored.
                int colLimit = Math.Min(rowData.Count, shapeRow.Count);

                for (int c = 0; c < colLimit; c++)
                {
                    Shape s = shapeRow[c];
                    // Null entries are grid positions with no shape; shapes without a text frame
                    // keep their text.
                    if (s != null && s.HasTextFrame == MsoTriState.msoTrue)
                    {
                        s.TextFrame.TextRange.Text = rowData[c]; 
                    }
                }
            }

            // The counts below only test grid entries for null, so no COM call touches a released
            // shape.
            foreach (Shape s in list)
            {
                Marshal.ReleaseComObject(s);
            }

            int gridRowCount = grid.Count;
            int maxCols = grid.Max(r => r.Count);
            // Measured against the widest row, so short rows count as gaps; e.g. 2 rows, widest 3,
            // with 5 shapes placed gives 2×3−5 = 1.
            int unassignedCells = gridRowCount * maxCols - grid.Sum(r => r.Count(s => s != null));

            var messages = new List<string>();
            // overlapSkipped comes from BuildClusterGrid for shapes that competed for one grid
            // position.
            if (overlapSkipped > 0)
                messages.Add($"・同じグリッド位置に重なっているオブジェクトが {overlapSkipped} 個あり、一部のテキストが正しく転写されていない可能性があります");
            if (unassignedCells > 0)
                messages.Add($"・{gridRowCount}行×{maxCols}列のグリッドに対してオブジェクトが {list.Count} 個しかなく、{unassignedCells} 箇所のExcelデータは転写されませんでした");

            // All warnings share one box, shown only when at least one applies.
            if (messages.Count > 0)
                MessageBox.Show(string.Join("\n", messages), "Excel → PowerPoint", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // 2. PP TO EXCEL (Index Mapping)
        public static void PPToExcel(ShapeRange shapes)
        {
            // No undo entry, since this only reads shapes and writes the clipboard.
            var list = shapes.IterateLeafShapes().ToList();
            if (list.Count == 0) return;

            var grid = GridHelper.BuildClusterGrid(list, s => s.Top, s => s.Left, s => s.Height, s => s.Width, out int overlapSkipped);

            // TSV escaping with explicit grid assignment
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each grid row becomes one line; null or text-less cells become empty strings so the
            // columns stay aligned.
            foreach (var row in grid)
            {
                List<string> rowVals = new List<string>();
                foreach (var s in row)
                {
                    if (s != null && s.HasTextFrame == MsoTriState.msoTrue)
                    {
                        string val = s.TextFrame.TextRange.Text;
                        // Unify line breaks to LF for Excel
                        val = val.Replace("\r\n", "\n").Replace("\r", "\n");
                        // Cells with a newline, tab or quote are wrapped in quotes with inner
                        // quotes doubled, e.g. a"b becomes "a""b", the form ParseTsvGrid reads
                        // back.
                        if (val.Contains("\n") || val.Contains("\t") || val.Contains("\""))
                        {
                            val = "\"" + val.Replace("\"", "\"\"") + "\"";
                        }
                        rowVals.Add(val);
                    }
                    else
                    {
                        rowVals.Add("");
                    }
                }
                // AppendLine ends each row with Environment.NewLine, which ParseTsvGrid folds to
                // LF on the way back.
                sb.AppendLine(string.Join("\t", rowVals));
            }

            foreach (Shape s in list)
            {
                Marshal.ReleaseComObject(s);
            }

            // Set before any warning, so the text is on the clipboard even when a warning appears.
            WelbeLix.VSTO.Core.ClipboardHelper.SetText(sb.ToString());

            int gridRowCount = grid.Count;
            int gridColCount = grid.Max(r => r.Count);
            int unassignedCells = gridRowCount * gridColCount - grid.Sum(r => r.Count(s => s != null));

            var messages = new List<string>();
            if (overlapSkipped > 0)
                messages.Add($"・同じグリッド位置に重なっているオブジェクトが {overlapSkipped} 個あり、一部のテキストが取得されていない可能性があります");
            if (unassignedCells > 0)
                messages.Add($"・{gridRowCount}行×{gridColCount}列のグリッドに対してオブジェクトが {list.Count} 個しかなく、{unassignedCells} 箇所は空セルとして出力されました");

            if (messages.Count > 0)
                MessageBox.Show(string.Join("\n", messages), "PowerPoint → Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Number i goes to list position i, so a shape without a text frame still uses up a
        /// number: with start 1 and shapes A, B (no frame), C, A gets 1 and C gets 3.
        /// </summary>
        public static void FillInNumbers(ShapeRange shapes, int startNum, bool orderFromTopLeft)
        {
            ThisAddIn.Application.StartNewUndoEntry();
            var list = orderFromTopLeft ? GetShapesByPosition(shapes) : GetShapesBySelectionOrder(shapes);
            for (int i = 0; i < list.Count; i++)
            {
                Shape s = list[i];
                if (s.HasTextFrame == MsoTriState.msoTrue)
                {
                    s.TextFrame.TextRange.Text = (startNum + i).ToString();
                }
            }
        }

        public static void TextDelete()
        {
            // GetSelectionShapes gives null for selections other than shapes or text, and the
            // method then does nothing.
            ShapeRange shapes = GetSelectionShapes(ThisAddIn.Application.ActiveWindow.Selection);
            if (shapes == null) return;
            
            ThisAddIn.Application.StartNewUndoEntry();
            foreach (Shape s in ShapeIterator.IterateLeafShapes(shapes))
            {
                try
                {
                    if (s.HasTextFrame == MsoTriState.msoTrue) s.TextFrame.TextRange.Text = "";
                }
                catch
                {
                }
                finally
                {
                    Marshal.ReleaseComObject(s);
                }
            }
        }

        /// <summary>
        /// Same flow as TextDelete, but it writes the fixed text "XXX".
        /// </summary>
        public static void TextXXX()
        {
            ShapeRange shapes = GetSelectionShapes(ThisAddIn.Application.ActiveWindow.Selection);
            if (shapes == null) return;
            
            ThisAddIn.Application.StartNewUndoEntry();
            foreach (Shape s in ShapeIterator.IterateLeafShapes(shapes))
            {
                try
                {
                    if (s.HasTextFrame == MsoTriState.msoTrue) s.TextFrame.TextRange.Text = "XXX";
                }
                catch
                {
                }
                finally
                {
                    Marshal.ReleaseComObject(s);
                }
            }
        }

        public static void SwapText()
        {
            ShapeRange shapes = GetSelectionShapes(ThisAddIn.Application.ActiveWindow.Selection);
            if (shapes == null) return;
            // Groups are expanded first, so the count is of leaf shapes that have text frames, not
            // of selected items.
            var textShapes = shapes.IterateLeafShapes().Where(s => s.HasTextFrame == MsoTriState.msoTrue).ToList();
            if (textShapes.Count != 2) { MessageBox.Show("テキストが入力可能なオブジェクトを2つ選択してください"); return; }
            
            ThisAddIn.Application.StartNewUndoEntry();
            // Both texts are read before either is written, or the second read would see the
            // already-replaced text.
            string t1 = textShapes[0].TextFrame.TextRange.Text;
            string t2 = textShapes[1].TextFrame.TextRange.Text;
            textShapes[0].TextFrame.TextRange.Text = t2;
            textShapes[1].TextFrame.TextRange.Text = t1;
        }

        public static void TextCopy()
        {
            ShapeRange shapes = GetSelectionShapes(ThisAddIn.Application.ActiveWindow.Selection);
            // At least two selected items are needed: a reference and a target.
            if (shapes == null || shapes.Count < 2) return;

            // ShapeRange is 1-based, so shapes[shapes.Count] is the last item and shapes[1] the
            // first; AppState's reference mode picks which one is used.
            Shape refShape = WelbeLix.VSTO.Core.AppState.Instance.CurrentReferenceMode == WelbeLix.VSTO.Core.ReferenceMode.LastSelected ? shapes[shapes.Count] : shapes[1];

            // Find the text in reference shape (supports groups)
            string refText = "";
            // Kept as a list so it can be counted here and used again below to recognise the
            // reference's own leaves.
            var refLeaves = ShapeIterator.IterateLeafShapes(refShape).ToList();
            int textCount = 0;
            foreach (Shape s in refLeaves)
            {
                if (s.HasTextFrame == MsoTriState.msoTrue && s.TextFrame.HasText == MsoTriState.msoTrue)
                {
                    textCount++;
                    refText = s.TextFrame.TextRange.Text;
                }
            }

            // The reference must hold exactly one non-empty text frame; none or several ends the
            // method before any change.
            if (textCount == 0)
            {
                System.Windows.MessageBox.Show("参照図形にテキストがありません。");
                return;
            }

            if (textCount > 1)
            {
                System.Windows.MessageBox.Show("参照図形に複数のテキストが含まれています。");
                return;
            }

            ThisAddIn.Application.StartNewUndoEntry();

            // Walks every leaf in the selection, the reference included; matching Id against
            // refLeaves leaves the reference's own text unchanged.
            foreach (Shape s in ShapeIterator.IterateLeafShapes(shapes))
            {
                bool isRef = false;
                foreach (Shape rs in refLeaves) { if (rs.Id == s.Id) isRef = true; }
                // Any other shape with a text frame receives the text, whether or not it held text
                // before.
                if (!isRef && s.HasTextFrame == MsoTriState.msoTrue)
                {
                    s.TextFrame.TextRange.Text = refText;
                }
            }
        }

        public static void PastePlainText()
        {
            // The outer catch swallows any failure, for example reading Selection when no window
            // is active.
            try
            {
                ThisAddIn.Application.StartNewUndoEntry();
                Selection selection = ThisAddIn.Application.ActiveWindow.Selection;
                // With a text selection, plain text is pasted at the cursor; with a shape
                // selection, it is pasted into each shape's text frame.
                if (selection.Type == PpSelectionType.ppSelectionText)
                {
                    selection.TextRange.PasteSpecial(PpPasteDataType.ppPasteText, MsoTriState.msoFalse, "", 0, "", MsoTriState.msoFalse);
                }
                else if (selection.Type == PpSelectionType.ppSelectionShapes)
                {
                    // ShapeRange indexing is 1-based, hence 1 through Count.
                    for (int i = 1; i <= selection.ShapeRange.Count; i++)
                    {
                        Shape s = selection.ShapeRange[i];
                        try
                        {
                            if (s.HasTextFrame == MsoTriState.msoTrue)
                            {
                                s.TextFrame.TextRange.PasteSpecial(PpPasteDataType.ppPasteText, MsoTriState.msoFalse, "", 0, "", MsoTriState.msoFalse);
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(s);
                        }
                    }
                }
            }
            catch { }
        }

        public static void ReplaceWords(string findText, string replaceText, bool matchCase)
        {
            ShapeRange shapes = GetSelectionShapes(ThisAddIn.Application.ActiveWindow.Selection);
            if (shapes == null) return;
            ThisAddIn.Application.StartNewUndoEntry();
            foreach (Shape s in ShapeIterator.IterateLeafShapes(shapes))
            {
                try
                {
                    if (s.HasTextFrame == MsoTriState.msoTrue && s.TextFrame.HasText == MsoTriState.msoTrue)
                    {
                        TextRange textRange = s.TextFrame.TextRange;
                        MsoTriState matchCaseState = matchCase ? MsoTriState.msoTrue : MsoTriState.msoFalse;
                        int startPos = 0;
                        // Replace returns the replaced range, or null once no more matches follow
                        // startPos; the final msoFalse leaves whole-word matching off.
                        TextRange tr = textRange.Replace(findText, replaceText, startPos, matchCaseState, MsoTriState.msoFalse);
                        while (tr != null)
                        {
                            // The next search starts after the text just inserted, e.g. a range at
                            // Start 5 with Length 3 gives startPos 7. Text inserted by the
                            // replacement is therefore not matched again, so replacing "a" with
                            // "aa" still ends.
                            startPos = tr.Start + tr.Length - 1;
                            tr = textRange.Replace(findText, replaceText, startPos, matchCaseState, MsoTriState.msoFalse);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    Marshal.ReleaseComObject(s);
                }
            }
        }

        /// <summary>
        /// For a text selection the ShapeRange is the shape holding the text, so callers act on the
        /// whole shape.
        /// </summary>
        private static ShapeRange GetSelectionShapes(Selection selection)
        {
            if (selection.Type == PpSelectionType.ppSelectionShapes) return selection.ShapeRange;
            if (selection.Type == PpSelectionType.ppSelectionText) return selection.ShapeRange;
            return null;
        }

        /// <summary>
        /// Only the first match of findText in each shape becomes its number, found
        /// case-insensitively; numbering follows list position, so a skipped shape still uses up a
        /// number.
        /// </summary>
        public static void ReplaceNumbers(ShapeRange shapes, int startNum, string findText, bool orderFromTopLeft)
        {
            ThisAddIn.Application.StartNewUndoEntry();
            var list = orderFromTopLeft ? GetShapesByPosition(shapes) : GetShapesBySelectionOrder(shapes);
            for (int i = 0; i < list.Count; i++)
            {
                Shape s = list[i];
                try
                {
                    if (s.HasTextFrame == MsoTriState.msoTrue)
                    {
                        TextRange tr = s.TextFrame.TextRange;
                        string numStr = (startNum + i).ToString();
                        TextRange found = tr.Find(findText, 0, MsoTriState.msoFalse, MsoTriState.msoFalse);
                        if (found != null) found.Text = numStr;
                    }
                }
                catch
                {
                }
                finally
                {
                    Marshal.ReleaseComObject(s);
                }
            }
        }

        // --- HELPERS ---

        // Parses TSV text into a row/column grid
        private static List<List<string>> ParseTsvGrid(string text)
        {
            // Rows can differ in length; no padding is added.
            var grid = new List<List<string>>();
            var currentRow = new List<string>();

            string data = text.Replace("\r\n", "\n").Replace("\r", "\n");
            // Exactly one trailing newline is dropped so Excel's final line break makes no empty
            // last row: "a\tb\n" gives [[a, b]].
            if (data.EndsWith("\n")) data = data.Substring(0, data.Length - 1);

            var sb = new System.Text.StringBuilder();
            int i = 0;
            // Runs while i equals data.Length too, so an empty string still gives one row with one
            // empty cell.
            while (i <= data.Length)
            {
                string cellVal;
                // Quoted cell: a doubled quote becomes one literal quote, and tabs and newlines
                // inside are kept. An unclosed quote takes the rest of the data.
                if (i < data.Length && data[i] == '"')
                {
                    i++; // skip opening quote
                    sb.Clear();
                    while (i < data.Length)
                    {
                        if (data[i] == '"')
                        {
                            if (i + 1 < data.Length && data[i + 1] == '"')
                            {
                                sb.Append('"');
                                i += 2;
                            }
                            else
                            {
                                i++; // skip closing quote
                                break;
                            }
                        }
                        else
                        {
                            sb.Append(data[i]);
                            i++;
                        }
                    }
                    cellVal = sb.ToString();
                }
                else
                {
                    // Unquoted cell: runs up to the next tab or newline, or to the end of the
                    // data.
                    int start = i;
                    while (i < data.Length)
                    {
                        if (data[i] == '\t' || data[i] == '\n') break;
                        i++;
                    }
                    cellVal = data.Substring(start, i - start);
                }

                currentRow.Add(cellVal);

                // Stops once the last cell is read, leaving currentRow for the final add below.
                if (i >= data.Length) break;

                if (data[i] == '\t')
                {
                    // A tab at the very end means one more empty cell, which the pass at
                    // i == data.Length adds.
                    i++;
                }
                else if (data[i] == '\n')
                {
                    i++; // skip \n
                    // A newline closes the row, including rows that end in a quoted cell.
                    grid.Add(currentRow);
                    currentRow = new List<string>();
                }
                else
                {
                    i++;
                }
            }
            // After the break above the last row always has at least one cell, so it is added
            // here.
            if (currentRow.Count > 0) grid.Add(currentRow);
            return grid;
        }

        /// <summary>
        /// Top is rounded to 0.1 pt so nearly equal tops sort as one row and are then ordered by
        /// Left: 10.04 and 9.96 both become 10.0, while 10.04 and 10.06 become 10.0 and 10.1.
        /// </summary>
        private static List<Shape> GetShapesByPosition(ShapeRange shapes)
        {
            // Basic scan-line sort (Top/Left)
            return shapes.IterateLeafShapes().ToList()
                         .OrderBy(s => Math.Round((double)s.Top, 1))
                         .ThenBy(s => s.Left)
                         .ToList();
        }

        /// <summary>
        /// Keeps whatever order IterateLeafShapes yields, with no positional sort.
        /// </summary>
        private static List<Shape> GetShapesBySelectionOrder(ShapeRange shapes)
        {
            return shapes.IterateLeafShapes().ToList();
        }
    }
}
