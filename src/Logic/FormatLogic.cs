/*
 * Applies formatting commands to whatever is selected in the active PowerPoint window: text
 * margins, font families, aspect-ratio locks, text autosize, shape adjustment values, recorded
 * bullet formats and word wrap. Each public command reads the live selection, usually opens a new
 * undo entry, then walks the shapes. It walks them either by 1-based index or through
 * ShapeIterator's flattened group leaves, and releases the per-shape COM wrappers it loops over in
 * finally blocks. Margin, favorite-font and bullet data come from SettingsManager. Bullet commands
 * either record into or apply from its nine per-indent slots, depending on AppState's bullet mode.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using WelbeLix.VSTO.Core;
using AltShift_VSTO;

namespace WelbeLix.VSTO.Logic
{
    /// <summary>
    /// 書式設定機能
    /// </summary>
    public static class FormatLogic
    {
        /// <summary>
        /// Re-reads the active window's selection on every access, so each use sees the current
        /// selection rather than a snapshot; methods that need one stable view copy it into a local
        /// first.
        /// </summary>
        private static Selection Selection => Globals.ThisAddIn.Application.ActiveWindow.Selection;

        // 本文オブジェクトの余白を設定
        public static void Text_Margin()
        {
            // Only a shape selection is handled; text or slide selections leave the margins
            // untouched.
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            // オートシェイプの選択の場合
            var shapeRange = Selection.ShapeRange;
            // Opens a new undo entry so the margin changes below are kept apart from earlier edits
            // in the undo history.
            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 余白パターンを取得
            MarginEntry pattern = SettingsManager.ActiveMargin;
            
            // センチメートル→ポイント変換
            float cmToPtMargin = SettingsManager.PointsPerCm;
            // Margins are stored in centimetres while TextFrame2 takes points, so each side is
            // multiplied by PointsPerCm; if that factor is 28.35, a 0.25 cm margin becomes about
            // 7.09 pt.
            float margin_left = pattern.Left * cmToPtMargin;
            float margin_right = pattern.Right * cmToPtMargin;
            float margin_top = pattern.Top * cmToPtMargin;
            float margin_Bottom = pattern.Bottom * cmToPtMargin;

            // Iterates only the top-level selected shapes by 1-based COM index; shapes inside
            // groups are not visited here.
            for (int i = 1; i <= shapeRange.Count; i++)
            {
                var shp = shapeRange[i];
                try
                {
                    // Shapes without a text frame are skipped, and any COM error on one shape is
                    // swallowed so the remaining shapes still get their margins.
                    if (shp.HasTextFrame == MsoTriState.msoTrue)
                    {
                        shp.TextFrame2.MarginLeft = margin_left;
                        shp.TextFrame2.MarginRight = margin_right;
                        shp.TextFrame2.MarginTop = margin_top;
                        shp.TextFrame2.MarginBottom = margin_Bottom;
                    }
                }
                catch
                {
                    // 無視して続行
                }
                finally
                {
                    // Each indexed shape wrapper is released even when a setter threw.
                    Marshal.ReleaseComObject(shp);
                }
            }
        }

        // フォント一貫性機能
        public static void StandardizeFontsToMeiryoUI() => StandardizeFonts("Meiryo UI", "Meiryo UI", "Meiryo UI", "Meiryo UI", "Meiryo UI");
        public static void StandardizeFontsToYuGothic() => StandardizeFonts("游ゴシック", "游ゴシック", "游ゴシック", "游ゴシック", "游ゴシック");
        public static void StandardizeFontsToMSPGothic() => StandardizeFonts("ＭＳ Ｐゴシック", "ＭＳ Ｐゴシック", "ＭＳ Ｐゴシック", "ＭＳ Ｐゴシック", "ＭＳ Ｐゴシック");
        /// <summary>
        /// The Name, Ascii, ComplexScript and Other slots get Arial while only the FarEast slot
        /// gets the Japanese font, so Latin and Japanese characters in the same run render in
        /// different faces.
        /// </summary>
        public static void StandardizeFontsToArialAndMSPGothic() => StandardizeFonts("Arial", "ＭＳ Ｐゴシック", "Arial", "Arial", "Arial");

        public static void StandardizeFontsToFavoriteFont()
        {
            // SettingsManagerからお気に入りフォントを取得して適用
            var settings = SettingsManager.Instance;
            // Both favorite fonts must be set; if either is null or empty the user is told to set
            // them in the settings and nothing changes, so no half-filled font mix is applied.
            if (string.IsNullOrEmpty(settings.FavoriteFont_Japanese) || string.IsNullOrEmpty(settings.FavoriteFont_English))
            {
                System.Windows.MessageBox.Show("「設定」機能からお気に入りのフォントを設定してください。");
                return;
            }
            // The English favorite fills every slot except FarEast, which takes the Japanese
            // favorite, the same split as the Arial plus MS P Gothic preset.
            StandardizeFonts(
                settings.FavoriteFont_English,
                settings.FavoriteFont_Japanese,
                settings.FavoriteFont_English,
                settings.FavoriteFont_English,
                settings.FavoriteFont_English
            );
        }

        /// <summary>
        /// Dispatches on the selection type: shapes, selected text, nothing selected (the whole
        /// presentation) or selected slides. Any other selection type changes nothing after the
        /// undo entry is opened. The parameter order matches the five font name slots written in
        /// SetFontForShape and in the text branch.
        /// </summary>
        private static void StandardizeFonts(string name, string nameFarEast, string nameAscii, string nameComplexScript, string nameOther)
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            // Captured once so every type check below reads the same selection object.
            var selection = Selection;

            if (selection.Type == PpSelectionType.ppSelectionShapes)
            {
                // 1. 図形が選択されている場合（グループ含む）
                var shapes = ShapeIterator.IterateLeafShapes(selection.ShapeRange);
                // IterateLeafShapes flattens groups, so the fonts reach shapes inside groups; each
                // leaf wrapper in the list becomes this loop's to release after use.
                foreach (var shp in shapes)
                {
                    try
                    {
                        SetFontForShape(shp, name, nameFarEast, nameAscii, nameComplexScript, nameOther);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(shp);
                    }
                }
            }
            else if (selection.Type == PpSelectionType.ppSelectionText)
            {
                // 2. テキストが選択されている場合
                var font = selection.TextRange.Font;
                // With a text selection only the highlighted characters change, through the legacy
                // TextRange font rather than TextFrame2.
                font.Name = name;
                font.NameFarEast = nameFarEast;
                font.NameAscii = nameAscii;
                font.NameComplexScript = nameComplexScript;
                font.NameOther = nameOther;
            }
            else if (selection.Type == PpSelectionType.ppSelectionNone)
            {
                // 3. 図形もテキストも選択されていない場合
                var pres = Globals.ThisAddIn.Application.ActivePresentation;
                // With nothing selected the command covers every slide of the active presentation;
                // a null presentation ends it with no change.
                if (pres == null) return;

                foreach (Slide slide in pres.Slides)
                {
                    // Empty slides are skipped, so Shapes.Range() is only called when there is at
                    // least one shape to collect.
                    if (slide.Shapes.Count > 0)
                    {
                        var shapes = ShapeIterator.IterateLeafShapes(slide.Shapes.Range());
                        foreach (var shp in shapes)
                        {
                            try
                            {
                                SetFontForShape(shp, name, nameFarEast, nameAscii, nameComplexScript, nameOther);
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(shp);
                            }
                        }
                    }
                }
            }
            else if (selection.Type == PpSelectionType.ppSelectionSlides)
            {
                // A slide selection applies the fonts to every leaf shape on each selected slide,
                // using the same empty-slide check as the whole-presentation branch.
                var slideRange = selection.SlideRange;
                if (slideRange.Count > 0)
                {
                    foreach (Slide slide in slideRange)
                    {
                        if (slide.Shapes.Count > 0)
                        {
                            var shapes = ShapeIterator.IterateLeafShapes(slide.Shapes.Range());
                            foreach (var shp in shapes)
                            {
                                try
                                {
                                    SetFontForShape(shp, name, nameFarEast, nameAscii, nameComplexScript, nameOther);
                                }
                                finally
                                {
                                    Marshal.ReleaseComObject(shp);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the five font name slots to a shape's own text and, for a table, to every cell's
        /// text. One try block surrounds everything, so the first COM error abandons the rest of
        /// that shape, including any later table cells.
        /// </summary>
        private static void SetFontForShape(Microsoft.Office.Interop.PowerPoint.Shape shp, string name, string nameFarEast, string nameAscii, string nameComplexScript, string nameOther)
        {
            try
            {
                // 1. 図形（またはテキストボックス）の本体テキスト
                if (shp.HasTextFrame == MsoTriState.msoTrue && shp.TextFrame2.HasText == MsoTriState.msoTrue)
                {
                    // The HasText check leaves frames with no characters untouched; fonts are
                    // written through TextFrame2 here.
                    var font = shp.TextFrame2.TextRange.Font;
                    font.Name = name;
                    font.NameFarEast = nameFarEast;
                    font.NameAscii = nameAscii;
                    font.NameComplexScript = nameComplexScript;
                    font.NameOther = nameOther;
                }

                // 2. 表（Table）が含まれている場合、各セルのテキスト
                if (shp.HasTable == MsoTriState.msoTrue)
                {
                    var tbl = shp.Table;
                    // Rows and columns are 1-based, and each cell exposes its own shape whose text
                    // frame holds that cell's text, so a 3-row, 4-column table gets 12 cell
                    // visits.
                    for (int rIndex = 1; rIndex <= tbl.Rows.Count; rIndex++)
                    {
                        for (int cIndex = 1; cIndex <= tbl.Columns.Count; cIndex++)
                        {
                            var cell = tbl.Cell(rIndex, cIndex);
                            if (cell.Shape.HasTextFrame == MsoTriState.msoTrue && cell.Shape.TextFrame2.HasText == MsoTriState.msoTrue)
                            {
                                var font = cell.Shape.TextFrame2.TextRange.Font;
                                font.Name = name;
                                font.NameFarEast = nameFarEast;
                                font.NameAscii = nameAscii;
                                font.NameComplexScript = nameComplexScript;
                                font.NameOther = nameOther;
                            }
                        }
                    }
                }
            }
            catch
            {
                // 特定の要素（プレースホルダなど）でアクセスエラーが起きても無視して続行
            }
        }

        // 図形の詳細設定（アスペクト比：縦横比固定機能）
        public static void ToggleAspectRatio()
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            var shapeRange = Selection.ShapeRange;
            // An empty shape range exits before any undo entry is opened.
            if (shapeRange.Count == 0) return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();

            var firstShape = shapeRange[1];
            // The first selected shape decides the direction: if it is locked every shape is
            // unlocked, otherwise every shape is locked. With shape A locked and B unlocked,
            // selecting A first leaves both unlocked, and selecting B first leaves both locked.
            bool isLocked = firstShape.LockAspectRatio == MsoTriState.msoTrue;
            // This wrapper is released at once; the loop fetches index 1 again as a fresh wrapper.
            Marshal.ReleaseComObject(firstShape);

            MsoTriState newState = isLocked ? MsoTriState.msoFalse : MsoTriState.msoTrue;

            for (int i = 1; i <= shapeRange.Count; i++)
            {
                var shp = shapeRange[i];
                try
                {
                    // Shapes that reject the lock are skipped silently.
                    shp.LockAspectRatio = newState;
                }
                catch { }
                finally
                {
                    Marshal.ReleaseComObject(shp);
                }
            }
        }

        public static void LockAspectRatioTrue()
        {
            SetAspectRatio(MsoTriState.msoTrue);
        }

        public static void LockAspectRatioFalse()
        {
            SetAspectRatio(MsoTriState.msoFalse);
        }

        /// <summary>
        /// Sets one explicit lock state on every top-level selected shape, unlike
        /// ToggleAspectRatio, which derives the state from the first shape.
        /// </summary>
        private static void SetAspectRatio(MsoTriState state)
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var shapeRange = Selection.ShapeRange;
            for (int i = 1; i <= shapeRange.Count; i++)
            {
                var shp = shapeRange[i];
                try
                {
                    shp.LockAspectRatio = state;
                }
                catch { }
                finally
                {
                    Marshal.ReleaseComObject(shp);
                }
            }
        }

        // 図形の詳細設定（テキストの自動調整）
        public static void ObjectAutoSizeNone()
        {
            SetAutoSize(MsoAutoSize.msoAutoSizeNone);
        }

        public static void ObjectAutoSizeTextToFitShape()
        {
            SetAutoSize(MsoAutoSize.msoAutoSizeTextToFitShape);
        }

        public static void ObjectAutoSizeShapeToFitText()
        {
            SetAutoSize(MsoAutoSize.msoAutoSizeShapeToFitText);
        }

        /// <summary>
        /// Applies the given autosize mode to each top-level selected shape that has a text frame;
        /// group members are not reached because this loop does not flatten groups.
        /// </summary>
        private static void SetAutoSize(MsoAutoSize state)
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var shapeRange = Selection.ShapeRange;
            for (int i = 1; i <= shapeRange.Count; i++)
            {
                var shp = shapeRange[i];
                try
                {
                    if (shp.HasTextFrame == MsoTriState.msoTrue)
                    {
                        shp.TextFrame2.AutoSize = state;
                    }
                }
                catch { }
                finally
                {
                    Marshal.ReleaseComObject(shp);
                }
            }
        }

        // 図形の詳細設定（矢印角度調整機能）
        public static void AdjustArrowAngle()
        {
            if (Selection.Type != PpSelectionType.ppSelectionShapes) return;

            var shapeRange = Selection.ShapeRange;
            // At least two shapes are needed: one basis to copy from and one or more targets.
            if (shapeRange.Count < 2)
            {
                // 1つ以下選択の場合は、とくに何もせず終了
                return;
            }

            Globals.ThisAddIn.Application.StartNewUndoEntry();

            // 参照オブジェクトを AppState から取得する
            var basisShape = AppState.Instance.GetBasisShape(shapeRange);
            if (basisShape == null) return;

            // A group basis is refused with a message, since the copy below reads adjustment
            // values from a single shape.
            if (basisShape.Type == MsoShapeType.msoGroup)
            {
                System.Windows.MessageBox.Show("参照オブジェクトはグループ化されていないオブジェクトにしてください");
                return;
            }

            // グループの中の図形も再帰的に取得して処理
            foreach (var shp in ShapeIterator.IterateLeafShapes(shapeRange))
            {
                try
                {
                    // Skips a target that is the same object reference as the basis, so the basis
                    // is not copied onto itself.
                    if (shp == basisShape) continue;

                    // アジャストメント値は最大8個まで処理する
                    for (int i = 1; i <= 8; i++)
                    {
                        try
                        {
                            // Copies adjustment values 1 to 8 by position. An index a shape lacks
                            // throws and is skipped, so shapes with fewer handles still receive
                            // the ones they have. Because the match is by position only, a value
                            // means the same thing on both shapes only when their handles line up.
                            shp.Adjustments[i] = basisShape.Adjustments[i];
                        }
                        catch
                        {
                            // 存在しない Adjustment は無視
                        }
                    }
                }
                catch { }
                finally
                {
                    Marshal.ReleaseComObject(shp);
                }
            }
        }

        // 箇条書き（ビュレット）の詳細設定（登録・適用）
        public static void ApplyBulletSetting(int index)
        {
            // Only text or shape selections are accepted, and index must be 1 to 9 to match the
            // nine slots of SettingsManager.Bullets, which are addressed from 1.
            if (Selection.Type != PpSelectionType.ppSelectionText && Selection.Type != PpSelectionType.ppSelectionShapes)
                return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance;

            if (index < 1 || index > 9) return;

            var bullet = settings.Bullets[index]; // 配列のインデックス（1～9）でアクセス

            // In bullet mode the call records the current paragraph format into slot index;
            // otherwise it applies a recorded slot to the selection.
            if (AppState.Instance.IsBulletMode)
            {
                // 「設定」で呼ばれている場合は、記録
                try
                {
                    if (Selection.Type == PpSelectionType.ppSelectionText)
                    {
                        var range = Selection.TextRange2;
                        // The (-1, -1) indexer is used as the paragraph collection and (1, -1) as
                        // the first paragraph, so only the first paragraph is recorded, and a
                        // selection with no paragraphs records nothing.
                        if (range[-1, -1].Count > 0)
                        {
                            var paragraphFormat = range[1, -1].ParagraphFormat;
                            SaveBulletSettings(paragraphFormat, bullet);
                            System.Windows.MessageBox.Show($"第{index}インデントのビュレット情報として記録しました");
                        }
                    }
                    else if (Selection.Type == PpSelectionType.ppSelectionShapes)
                    {
                        // For a shape selection only the first shape's text is sampled.
                        if (Selection.ShapeRange.Count > 0 && Selection.ShapeRange[1].HasTextFrame == MsoTriState.msoTrue)
                        {
                            var range = Selection.ShapeRange[1].TextFrame2.TextRange;
                            if (range[-1, -1].Count > 0)
                            {
                                var paragraphFormat = range[1, -1].ParagraphFormat;
                                SaveBulletSettings(paragraphFormat, bullet);
                                System.Windows.MessageBox.Show($"第{index}インデントのビュレット情報として記録しました");
                            }
                        }
                    }
                    // Save runs even when nothing was recorded, for example when the first shape
                    // has no text frame; any exception while recording or saving shows a retry
                    // message.
                    SettingsManager.Save(); // 記録後に即座に保存
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("設定の記録に失敗しました。操作をやり直してください。");
                }
            }
            else
            {
                // 通常モードでは記録しているもののみ適用
                if (!bullet.Flag) return;

                // Slots that were never recorded (Flag false) are ignored by the return above, so
                // applying an empty slot changes nothing.
                try
                {
                    if (Selection.Type == PpSelectionType.ppSelectionText)
                    {
                        // For a text selection the slot is applied to the paragraph format of the
                        // whole selection; for shapes, it is applied to all the text of each
                        // top-level shape.
                        var paragraphFormat = Selection.TextRange2.ParagraphFormat;
                        LoadBulletSettings(paragraphFormat, bullet);
                    }
                    else if (Selection.Type == PpSelectionType.ppSelectionShapes)
                    {
                        var shapeRange = Selection.ShapeRange;
                        for (int i = 1; i <= shapeRange.Count; i++)
                        {
                            var shp = shapeRange[i];
                            try
                            {
                                if (shp.HasTextFrame == MsoTriState.msoTrue)
                                {
                                    var paragraphFormat = shp.TextFrame2.TextRange.ParagraphFormat;
                                    LoadBulletSettings(paragraphFormat, bullet);
                                }
                            }
                            catch { }
                            finally
                            {
                                Marshal.ReleaseComObject(shp);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies the paragraph's indent, alignment and bullet settings into the slot, storing
        /// enums as ints, and marks the slot as recorded by setting Flag.
        /// </summary>
        private static void SaveBulletSettings(ParagraphFormat2 format, WelbeLix.VSTO.Core.BulletSettings setting)
        {
            setting.Flag = true;
            setting.IndentLevel = format.IndentLevel;
            setting.Alignment_Value = (int)format.Alignment;
            setting.FirstLineIndent = format.FirstLineIndent;
            setting.HangingPunctuation_Value = (int)format.HangingPunctuation;
            setting.LeftIndent = format.LeftIndent;

            var frmBullet = format.Bullet;
            setting.BulletVisible_Value = (int)frmBullet.Visible;
            setting.BulletType_Value = (int)frmBullet.Type;
            setting.BulletRelativeSize = frmBullet.RelativeSize;

            // Bullet font names and the style, start value or character are read only when a
            // bullet type is set; otherwise the slot keeps whatever those fields held before.
            if (frmBullet.Type != MsoBulletType.msoBulletNone)
            {
                setting.BulletFontName = frmBullet.Font.Name;
                setting.BulletFontNameAscii = frmBullet.Font.NameAscii;
                setting.BulletFontNameFarEast = frmBullet.Font.NameFarEast;
                setting.BulletFontNameOther = frmBullet.Font.NameOther;
                setting.BulletFontNameComplexScript = frmBullet.Font.NameComplexScript;

                // Numbered bullets keep their numbering style and start value; every other bullet
                // type keeps its character.
                if (frmBullet.Type == MsoBulletType.msoBulletNumbered)
                {
                    setting.BulletStyle_Value = (int)frmBullet.Style;
                    setting.BulletStartValue = frmBullet.StartValue;
                }
                else
                {
                    setting.BulletCharacter = frmBullet.Character;
                }
            }
        }

        /// <summary>
        /// Writes a recorded slot back onto a paragraph format. IndentLevel is written too, so the
        /// target paragraphs move to the recorded level.
        /// </summary>
        private static void LoadBulletSettings(ParagraphFormat2 format, WelbeLix.VSTO.Core.BulletSettings setting)
        {
            format.IndentLevel = setting.IndentLevel;
            format.Alignment = (MsoParagraphAlignment)setting.Alignment_Value;
            format.FirstLineIndent = setting.FirstLineIndent;
            format.HangingPunctuation = (MsoTriState)setting.HangingPunctuation_Value;
            format.LeftIndent = setting.LeftIndent;

            var frmBullet = format.Bullet;
            // Visibility is always restored. Type, size, fonts and glyph are written only when the
            // recorded bullet was visible, so an invisible recording just hides the bullet.
            frmBullet.Visible = (MsoTriState)setting.BulletVisible_Value;

            if (setting.BulletVisible_Value == (int)MsoTriState.msoTrue)
            {
                // Type is written first; then the numbered branch restores style and start value,
                // and every other type restores its character.
                frmBullet.Type = (MsoBulletType)setting.BulletType_Value;
                frmBullet.RelativeSize = setting.BulletRelativeSize;
                
                frmBullet.Font.Name = setting.BulletFontName;
                frmBullet.Font.NameAscii = setting.BulletFontNameAscii;
                frmBullet.Font.NameFarEast = setting.BulletFontNameFarEast;
                frmBullet.Font.NameOther = setting.BulletFontNameOther;
                frmBullet.Font.NameComplexScript = setting.BulletFontNameComplexScript;

                if (setting.BulletType_Value == (int)MsoBulletType.msoBulletNumbered)
                {
                    frmBullet.Style = (MsoNumberedBulletStyle)setting.BulletStyle_Value;
                    frmBullet.StartValue = setting.BulletStartValue;
                }
                else
                {
                    frmBullet.Character = setting.BulletCharacter;
                }
            }
        }

        // 箇条書き機能（すべてのインデントの記録情報を貼り付け）
        public static void BulletSettingsPasteAll()
        {
            if (Selection.Type != PpSelectionType.ppSelectionText && Selection.Type != PpSelectionType.ppSelectionShapes)
                return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance;

            // Applies, paragraph by paragraph, the slot whose number equals that paragraph's
            // current indent level: a level-2 paragraph gets Bullets[2] and a level-5 paragraph
            // gets Bullets[5]. Levels outside 1 to 9 and unrecorded slots leave the paragraph
            // unchanged.
            System.Action<TextRange2> processRange = (range) =>
            {
                // range[-1, -1].Count is re-read on each pass as the paragraph count, and range[i,
                // -1] is paragraph i.
                for (int i = 1; i <= range[-1, -1].Count; i++) // 段落ごとに
                {
                    var rng = range[i, -1];
                    var indent = rng.ParagraphFormat.IndentLevel;
                    if (indent >= 1 && indent <= 9)
                    {
                        var bullet = settings.Bullets[indent];
                        if (bullet.Flag)
                        {
                            // LoadBulletSettings also writes the slot's recorded IndentLevel,
                            // which can differ from the level that selected the slot if a
                            // paragraph of another level was recorded into it.
                            LoadBulletSettings(rng.ParagraphFormat, bullet);
                        }
                    }
                }
            };

            if (Selection.Type == PpSelectionType.ppSelectionText)
            {
                processRange(Selection.TextRange2);
            }
            else if (Selection.Type == PpSelectionType.ppSelectionShapes)
            {
                // Each top-level shape with a text frame is processed in full; errors on one shape
                // are ignored.
                var shapeRange = Selection.ShapeRange;
                for (int i = 1; i <= shapeRange.Count; i++)
                {
                    var shp = shapeRange[i];
                    try
                    {
                        if (shp.HasTextFrame == MsoTriState.msoTrue)
                        {
                            processRange(shp.TextFrame2.TextRange);
                        }
                    }
                    catch { }
                    finally
                    {
                        Marshal.ReleaseComObject(shp);
                    }
                }
            }
        }

        // 箇条書き機能（すべてのインデントの登録情報を破棄）
        public static void BulletSettingsClear()
        {
            // Clears only the Flag of slots 1 to 9, so the recorded values stay in the settings
            // but are ignored until recorded again. The change is saved immediately, and no undo
            // entry is opened because the presentation is not changed.
            var settings = SettingsManager.Instance;
            for (int i = 1; i <= 9; i++)
            {
                settings.Bullets[i].Flag = false; // 配列のインデックスは 1～9
            }
            SettingsManager.Save(); // clear後に即座に保存
            System.Windows.MessageBox.Show("全インデントのビュレット情報を破棄しました");
        }

        // 図形の折り返し設定
        public static void SetWordWrap(bool wrap)
        {
            var sel = Selection;
            // Text selections are accepted too; for them ShapeRange returns the shape holding the
            // text, so wrap is set on that whole frame.
            if (sel.Type != PpSelectionType.ppSelectionShapes && sel.Type != PpSelectionType.ppSelectionText)
                return;

            var shapeRange = sel.ShapeRange;
            if (shapeRange.Count == 0) return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var state = wrap ? MsoTriState.msoTrue : MsoTriState.msoFalse;

            // Flattened group leaves are used so shapes inside groups are wrapped too; WordWrap is
            // set through the legacy TextFrame.
            var leaves = ShapeIterator.IterateLeafShapes(shapeRange);
            foreach (var shp in leaves)
            {
                try
                {
                    if (shp.HasTextFrame == MsoTriState.msoTrue)
                    {
                        shp.TextFrame.WordWrap = state;
                    }
                }
                catch { }
                finally
                {
                    Marshal.ReleaseComObject(shp);
                }
            }
        }

        /// <summary>
        /// Reports the wrap state of the first selected shape, or of the shape holding the selected
        /// text. Any other selection, a shape without a text frame, or any exception yields false.
        /// </summary>
        public static bool GetWordWrap()
        {
            try
            {
                var sel = Globals.ThisAddIn.Application.ActiveWindow.Selection;
                Microsoft.Office.Interop.PowerPoint.Shape shp = null;

                if (sel.Type == PpSelectionType.ppSelectionShapes)
                {
                    var shapeRange = sel.ShapeRange;
                    if (shapeRange.Count == 0) return false;
                    shp = shapeRange[1];
                }
                else if (sel.Type == PpSelectionType.ppSelectionText)
                {
                    shp = sel.ShapeRange[1];
                }

                if (shp != null && shp.HasTextFrame == MsoTriState.msoTrue)
                {
                    return shp.TextFrame.WordWrap == MsoTriState.msoTrue;
                }
            }
            catch { }
            return false;
        }
    }
}
