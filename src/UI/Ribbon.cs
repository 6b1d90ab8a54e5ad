/*
 * Supplies PowerPoint with the add-in's ribbon XML and button images from embedded resources, and
 * answers the ribbon's callbacks by method name. Most callbacks forward to a logic class, passing
 * the current shape range from GetSelection when the operation needs one, or open a modal window.
 * Ribbon state (reference mode, bullet mode, word wrap, sidebar, body range and margin choices,
 * licence and update status) is read from AppState, SettingsManager, LicenseManager, FormatLogic
 * and the add-in, and written back there when the user acts. Ribbon_Load stores the IRibbonUI and
 * hooks AppState and selection-change events, which invalidate the ribbon so Office calls the get
 * callbacks again. Until Ribbon_Load has run, the stored handle is null and every redraw request
 * is skipped.
 */
using WelbeLix.VSTO.Core;
using WelbeLix.VSTO.Logic;
using AltShift_VSTO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace WelbeLix.VSTO.UI
{
    /// <summary>
    /// COM visibility lets Office reach these callbacks through late binding, where it looks each
    /// one up by method name, so renaming a public method here detaches it from its control.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Set only in Ribbon_Load and null before that, which is why every use goes through ?. and
        /// a redraw asked for earlier is dropped.
        /// </summary>
        private IRibbonUI ribbon;

        public Ribbon()
        {
        }

        /// <summary>
        /// リボンXMLを動的に読み込む（staticキャッシュを使わない）。
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            // The exact name is compared ignoring case, so "altshift_vsto.ui.ribbon.xml" would
            // also match; null comes back when no resource has that name.
            string result = GetResourceText("AltShift_VSTO.UI.Ribbon.xml");
            if (string.IsNullOrEmpty(result))
            {
                // fallback: search by filename
                string[] allResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                // The fallback takes the first manifest name ending in "Ribbon.xml", in the order
                // the assembly lists them, so a name such as "X.MyRibbon.xml" also qualifies; if
                // none does, null is returned to Office.
                string ribbonResource = allResources.FirstOrDefault(r => r.EndsWith("Ribbon.xml", StringComparison.OrdinalIgnoreCase));
                if (ribbonResource != null)
                {
                    result = GetResourceText(ribbonResource);
                }
            }
            return result;
        }

        /// <summary>
        /// Scans every manifest resource name and reads the first one equal to resourceName,
        /// ignoring case, as text; StreamReader reads UTF-8 unless a byte order mark says
        /// otherwise, and null is returned when no name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Disposing the reader also closes the resource stream once the text is read.
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// ボタンIDから動的に画像を読み込む。
        /// </summary>
        public Bitmap LoadImage(string imageId)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // An image id of "AlignLeft" looks up "AltShift_VSTO.Resources.Images.AlignLeft.png"
            // first. The image is copied, since a Bitmap needs its stream for as long as it lives.
            string resourcePath = "AltShift_VSTO.Resources.Images." + imageId + ".png";

            // まず完全なリソースパスで検索
            using (Stream stream = asm.GetManifestResourceStream(resourcePath))
            {
                // GetManifestResourceStream gives null when no resource has this exact name, so
                // the search falls through to the suffix scan.
                if (stream != null)
                {
                    using (Bitmap image = new Bitmap(stream)) return new Bitmap(image);
                }
            }

            // fallback: ファイル名で検索
            string suffix = "." + imageId + ".png";
            // The suffix keeps its leading dot, so id "AlignLeft" matches "Any.Path.AlignLeft.png"
            // but not "Any.Path.MyAlignLeft.png"; the comparison ignores case and the first match
            // in manifest order wins.
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream stream = asm.GetManifestResourceStream(name))
                    {
                        if (stream != null)
                        {
                            using (Bitmap image = new Bitmap(stream)) return new Bitmap(image);
                        }
                    }
                }
            }

            // Office receives null when neither search finds a PNG for the id.
            return null;
        }

        // --------------------
        //  Events Handled by Ribbon.xml
        // --------------------

        public void toggleButton_onAction(IRibbonControl control, bool pressed)
        {
            // A release of the pressed button is ignored. Choosing the other button is what moves
            // the selection, so the pair acts like radio buttons: both are redrawn from
            // toggleButton_getPressed once this callback returns.
            ribbon?.InvalidateControl("tglA");
            ribbon?.InvalidateControl("tglB");
            if (!pressed) return;

            if (control.Id == "tglA")
            {
                AppState.Instance.CurrentReferenceMode = ReferenceMode.FirstSelected;
            }
            else if (control.Id == "tglB")
            {
                AppState.Instance.CurrentReferenceMode = ReferenceMode.LastSelected;
            }
            else
            {
                // Any other control id leaves both the mode and the saved settings untouched.
                return;
            }

            // Settings keep the mode as two complementary flags: pressing tglB gives isFirst
            // false, so FirstSelected becomes false and LastSelected true, and Save writes them on
            // every change.
            bool isFirst = (AppState.Instance.CurrentReferenceMode == ReferenceMode.FirstSelected);
            SettingsManager.Instance.ReferenceObject_FirstSelected = isFirst;
            SettingsManager.Instance.ReferenceObject_LastSelected = !isFirst;
            SettingsManager.Save();
        }

        public bool toggleButton_getPressed(IRibbonControl control)
        {
            // While the mode is FirstSelected or LastSelected, exactly one of the pair reports
            // pressed; any other control id reports not pressed.
            if (control.Id == "tglA") return AppState.Instance.CurrentReferenceMode == ReferenceMode.FirstSelected;
            if (control.Id == "tglB") return AppState.Instance.CurrentReferenceMode == ReferenceMode.LastSelected;
            return false;
        }

        // --------------------
        //  Events Handled by Ribbon.xml
        // --------------------

        public bool BulletGroup_getVisible(IRibbonControl control)
        {
            return false; // Bullet Group is hidden for release
        }

        public void BulletToggleButton_onAction(IRibbonControl control, bool pressed)
        {
            // Only the flag is stored; no redraw is requested here.
            AppState.Instance.IsBulletMode = pressed;
        }

        public bool BulletToggleButton_getPressed(IRibbonControl control)
        {
            // The pressed state is read back from AppState on each query rather than kept in this
            // class.
            return AppState.Instance.IsBulletMode;
        }

        // 文字：フォント統一（メイリオ）
        public void StandardizeFontsToMeiryoUI(IRibbonControl control)
        {
            // The font commands pass no selection to FormatLogic.
            FormatLogic.StandardizeFontsToMeiryoUI();
        }

        // 文字：フォント統一（MSPゴシック）
        public void StandardizeFontsToMSPGothic(IRibbonControl control)
        {
            FormatLogic.StandardizeFontsToMSPGothic();
        }

        // 文字：フォント統一（游ゴシック）
        public void StandardizeFontsToYuGothic(IRibbonControl control)
        {
            FormatLogic.StandardizeFontsToYuGothic();
        }

        // 文字：フォント統一（欧文：Arial＆和文：MSゴシック）
        public void StandardizeFontsToArialAndMSPGothic(IRibbonControl control)
        {
            FormatLogic.StandardizeFontsToArialAndMSPGothic();
        }

        // 文字：フォント統一（設定のよく使うフォントを設定）
        public void StandardizeFontsToFavoriteFont(IRibbonControl control)
        {
            FormatLogic.StandardizeFontsToFavoriteFont();
        }

        //左に揃えになっています
        public void AlignLeft(IRibbonControl control)
        {
            // Each alignment command hands over the current shape range, so the AlignmentLogic
            // method receives null whenever shapes are not selected.
            AlignmentLogic.AlignLeft(GetSelection());
        }

        //上下中央揃えになっています
        public void AlignVerticalCenter(IRibbonControl control)
        {
            AlignmentLogic.AlignVerticalCenter(GetSelection());
        }

        //右に揃えになっています
        public void AlignRight(IRibbonControl control)
        {
            AlignmentLogic.AlignRight(GetSelection());
        }

        //上に揃えになっています
        public void AlignTop(IRibbonControl control)
        {
            AlignmentLogic.AlignTop(GetSelection());
        }

        //左右中央揃えになっています
        public void AlignHorizontalCenter(IRibbonControl control)
        {
            AlignmentLogic.AlignHorizontalCenter(GetSelection());
        }

        //下に揃えになっています
        public void AlignBottom(IRibbonControl control)
        {
            AlignmentLogic.AlignBottom(GetSelection());
        }

        // 左に合わせる（下）
        public void AlignRightToLeft(IRibbonControl control)
        {
            AlignmentLogic.AlignRightToLeft(GetSelection());
        }

        // 右に合わせる（下）
        public void AlignLeftToRight(IRibbonControl control)
        {
            AlignmentLogic.AlignLeftToRight(GetSelection());
        }

        // 上に合わせる（下）
        public void AlignBottomToTop(IRibbonControl control)
        {
            AlignmentLogic.AlignBottomToTop(GetSelection());
        }

        // 下に合わせる（下）
        public void AlignTopToBottom(IRibbonControl control)
        {
            AlignmentLogic.AlignTopToBottom(GetSelection());
        }

        // オブジェクトの位置を入れ替えます
        public void SwitchObject(IRibbonControl control)
        {
            // PositionLogic receives the same shape range, null included.
            PositionLogic.SwitchObject(GetSelection());
        }

        // 選択したオブジェクトの位置を取得する
        public void GetObjectPosition(IRibbonControl control)
        {
            PositionLogic.GetObjectPosition(GetSelection());
        }

        // 選択したオブジェクトの位置を入力して取得する
        public void SetObjectPosition(IRibbonControl control)
        {
            PositionLogic.SetObjectPosition(GetSelection());
        }

        // 異なるオブジェクトを特定の方向に跨るように揃える
        public void AlignChart(IRibbonControl control)
        {
            AlignmentLogic.AlignChart(GetSelection());
        }

        // グラフを等間隔で配置（下）
        public void AlignChartEqually(IRibbonControl control)
        {
            AlignmentLogic.AlignChartEqually(GetSelection());
        }

        // 左上が揃います（下）
        public void AlignCenterToUpperLeft(IRibbonControl control)
        {
            AlignmentLogic.AlignCenterToUpperLeft(GetSelection());
        }

        // 左と上下中央が揃います（下）
        public void AlignCenterToMiddleLeft(IRibbonControl control)
        {
            AlignmentLogic.AlignCenterToMiddleLeft(GetSelection());
        }

        /// <summary>
        /// From here to AdjustWidthAndHeightToSmallest, every callback forwards the shape range to
        /// the ResizeLogic method of the same name, including those whose names begin with Align.
        /// </summary>
        public void AlignLeftWithRightFixed(IRibbonControl control)
        {
            ResizeLogic.AlignLeftWithRightFixed(GetSelection());
        }
        public void AlignRightWithLeftFixed(IRibbonControl control)
        {
            ResizeLogic.AlignRightWithLeftFixed(GetSelection());
        }
        public void AlignTopWithBottomFixed(IRibbonControl control)
        {
            ResizeLogic.AlignTopWithBottomFixed(GetSelection());
        }
        public void AlignBottomWithTopFixed(IRibbonControl control)
        {
            ResizeLogic.AlignBottomWithTopFixed(GetSelection());
        }
        public void AlignLeftToRightWithRightFixed(IRibbonControl control)
        {
            ResizeLogic.AlignLeftToRightWithRightFixed(GetSelection());
        }
        public void AlignRightToLeftWithLeftFixed(IRibbonControl control)
        {
            ResizeLogic.AlignRightToLeftWithLeftFixed(GetSelection());
        }
        public void AlignTopToBottomWithBottomFixed(IRibbonControl control)
        {
            ResizeLogic.AlignTopToBottomWithBottomFixed(GetSelection());
        }
        public void AlignBottomToTopWithTopFixed(IRibbonControl control)
        {
            ResizeLogic.AlignBottomToTopWithTopFixed(GetSelection());
        }
        public void AdjustLeftAndRightToOthers(IRibbonControl control)
        {
            ResizeLogic.AdjustLeftAndRightToOthers(GetSelection());
        }
        public void AdjustTopAndBottomToOthers(IRibbonControl control)
        {
            ResizeLogic.AdjustTopAndBottomToOthers(GetSelection());
        }
        public void AdjustLeftAndRightAndTopAndBottomToOthers(IRibbonControl control)
        {
            ResizeLogic.AdjustLeftAndRightAndTopAndBottomToOthers(GetSelection());
        }
        public void AdjustWidthToBasis(IRibbonControl control)
        {
            ResizeLogic.AdjustWidthToBasis(GetSelection());
        }
        public void AdjustHeightToBasis(IRibbonControl control)
        {
            ResizeLogic.AdjustHeightToBasis(GetSelection());
        }
        public void AdjustWidthAndHeightToBasis(IRibbonControl control)
        {
            ResizeLogic.AdjustWidthAndHeightToBasis(GetSelection());
        }
        public void AdjustWidthToLargest(IRibbonControl control)
        {
            ResizeLogic.AdjustWidthToLargest(GetSelection());
        }
        public void AdjustHeightToLargest(IRibbonControl control)
        {
            ResizeLogic.AdjustHeightToLargest(GetSelection());
        }
        public void AdjustWidthAndHeightToLargest(IRibbonControl control)
        {
            ResizeLogic.AdjustWidthAndHeightToLargest(GetSelection());
        }
        public void AdjustWidthToSmallest(IRibbonControl control)
        {
            ResizeLogic.AdjustWidthToSmallest(GetSelection());
        }
        public void AdjustHeightToSmallest(IRibbonControl control)
        {
            ResizeLogic.AdjustHeightToSmallest(GetSelection());
        }
        public void AdjustWidthAndHeightToSmallest(IRibbonControl control)
        {
            ResizeLogic.AdjustWidthAndHeightToSmallest(GetSelection());
        }

        /// <summary>
        /// Both colour commands likewise receive the shape range, or null.
        /// </summary>
        public void FillColorIsLineColor(IRibbonControl control)
        {
            ColorLogic.FillColorIsLineColor(GetSelection());
        }

        public void LineColorIsFillColor(IRibbonControl control)
        {
            ColorLogic.LineColorIsFillColor(GetSelection());
        }

        // サイドバー：表示/非表示ボタン
        public void SideBarToggleButton_onAction(IRibbonControl control, bool pressed)
        {
            // The sidebar state lives on the add-in, and getPressed below reads the same property
            // back, so the button shows the add-in's value rather than a copy kept here.
            Globals.ThisAddIn.IsSideBarVisible = pressed;
        }

        public bool SideBarToggleButton_getPressed(IRibbonControl control)
        {
            return Globals.ThisAddIn.IsSideBarVisible;
        }

        /// <summary>
        /// The nine callbacks differ only in the number, 1 to 9, passed to ApplyBulletSetting.
        /// </summary>
        public void BulletSetting_1(IRibbonControl control) { FormatLogic.ApplyBulletSetting(1); }
        public void BulletSetting_2(IRibbonControl control) { FormatLogic.ApplyBulletSetting(2); }
        public void BulletSetting_3(IRibbonControl control) { FormatLogic.ApplyBulletSetting(3); }
        public void BulletSetting_4(IRibbonControl control) { FormatLogic.ApplyBulletSetting(4); }
        public void BulletSetting_5(IRibbonControl control) { FormatLogic.ApplyBulletSetting(5); }
        public void BulletSetting_6(IRibbonControl control) { FormatLogic.ApplyBulletSetting(6); }
        public void BulletSetting_7(IRibbonControl control) { FormatLogic.ApplyBulletSetting(7); }
        public void BulletSetting_8(IRibbonControl control) { FormatLogic.ApplyBulletSetting(8); }
        public void BulletSetting_9(IRibbonControl control) { FormatLogic.ApplyBulletSetting(9); }
        public void BulletSettingsPasteAll(IRibbonControl control) { FormatLogic.BulletSettingsPasteAll(); }
        public void BulletSettingsClear(IRibbonControl control) { FormatLogic.BulletSettingsClear(); }

        /// <summary>
        /// The text commands pass no selection to TextLogic.
        /// </summary>
        public void TextDelete(IRibbonControl control) { TextLogic.TextDelete(); }

        public void TextXXX(IRibbonControl control) { TextLogic.TextXXX(); }

        public void ReplaceWords(IRibbonControl control)
        {
            // ShowDialog blocks until the window closes; unlike SettingShow, no ribbon redraw
            // follows.
            var window = new Forms.ReplaceWordsWindow();
            window.ShowDialog();
        }


        /// <summary>
        /// 置換フォームで選択されたテキストオブジェクトのテキストを入れ替える
        /// </summary>
        /// <param name="control"></param>
        public void SwapText(IRibbonControl control) { TextLogic.SwapText(); }

        public void TextCopy(IRibbonControl control) { TextLogic.TextCopy(); }

        private void Log(IRibbonControl control)
        {
        }

        public void SerialNumberFormShow(IRibbonControl control)
        {
            var window = new Forms.SerialNumberWindow();
            window.ShowDialog();
        }

        // テキストのみ貼り付け ---
        public void PastePlainText(IRibbonControl control) { TextLogic.PastePlainText(); }
        // Excel to PP
        public void ExcelToPP(IRibbonControl control) { TextLogic.ExcelToPP(GetSelection()); }
        /// <summary>
        /// Both Excel transfer commands receive the shape range, unlike PastePlainText, which
        /// passes nothing.
        /// </summary>
        public void PPToExcel(IRibbonControl control) { TextLogic.PPToExcel(GetSelection()); }

        
        public void InsertChart(IRibbonControl control)
        {
            var window = new Forms.InsertChartWindow();
            window.ShowDialog();
        }

        public void InsertNewShaftObjects(IRibbonControl control)
        {
            // These insert commands pass no selection to InsertLogic.
            InsertLogic.InsertShaft();
        }
        public void InsertNewDashedLine(IRibbonControl control)
        {
            InsertLogic.InsertDashedLine();
        }
        public void InsertTakeAway(IRibbonControl control)
        {
            InsertLogic.InsertTakeAway();
        }
        /// <summary>
        /// The four insert-beside commands differ only in the direction string passed: "Left",
        /// "Right", "Above" or "Below".
        /// </summary>
        public void InsertNewObjectLeft(IRibbonControl control)
        {
            InsertLogic.InsertNewObject("Left");
        }
        public void InsertNewObjectRight(IRibbonControl control)
        {
            InsertLogic.InsertNewObject("Right");
        }
        public void InsertNewObjectAbove(IRibbonControl control)
        {
            InsertLogic.InsertNewObject("Above");
        }
        public void InsertNewObjectBelow(IRibbonControl control)
        {
            InsertLogic.InsertNewObject("Below");
        }
        
        /// <summary>
        /// The five presets differ only in the first argument, which steps by 90 from 0f to 360f,
        /// while the second stays 0f.
        /// </summary>
        public void InsertEmptyHarveyBall(IRibbonControl control) { InsertLogic.InsertHarveyBall(0f, 0f); }
        public void InsertQuarterHarveyBall(IRibbonControl control) { InsertLogic.InsertHarveyBall(90f, 0f); }
        public void InsertHalfHarveyBall(IRibbonControl control) { InsertLogic.InsertHarveyBall(180f, 0f); }
        public void InsertThreeQuatersHarveyBall(IRibbonControl control) { InsertLogic.InsertHarveyBall(270f, 0f); }
        public void InsertFullHarveyBall(IRibbonControl control) { InsertLogic.InsertHarveyBall(360f, 0f); }

        public void InsertCustomHarveyBall(IRibbonControl control)
        {
            // The modal window runs to completion before this callback returns.
            var window = new Forms.InsertCustomHarveyBallWindow();
            window.ShowDialog();
        }

        public void InsertStickyNote(IRibbonControl control)
        {
            InsertLogic.InsertStickyNote();
        }

        /// <summary>
        /// The selection commands pass no argument to SelectionLogic.
        /// </summary>
        public void SelectOnlyLines(IRibbonControl control) { SelectionLogic.SelectOnlyLines(); }
        public void SelectNotLines(IRibbonControl control) { SelectionLogic.SelectNotLines(); }
        public void SelectLeftObjects(IRibbonControl control) { SelectionLogic.SelectLeftObjects(); }
        public void SelectRightObjects(IRibbonControl control) { SelectionLogic.SelectRightObjects(); }
        public void SelectTopObjects(IRibbonControl control) { SelectionLogic.SelectTopObjects(); }
        public void SelectBottomObjects(IRibbonControl control) { SelectionLogic.SelectBottomObjects(); }
        public void SelectSameLeftObjectsInSlide(IRibbonControl control) { SelectionLogic.SelectSameLeftObjectsInSlide(); }
        public void SelectSameLeftObjectsInSlideAbove(IRibbonControl control) { SelectionLogic.SelectSameLeftObjectsInSlideAbove(); }
        public void SelectSameLeftObjectsInSlideBelow(IRibbonControl control) { SelectionLogic.SelectSameLeftObjectsInSlideBelow(); }
        public void SelectSameRightObjectsInSlide(IRibbonControl control) { SelectionLogic.SelectSameRightObjectsInSlide(); }
        public void SelectSameRightObjectsInSlideAbove(IRibbonControl control) { SelectionLogic.SelectSameRightObjectsInSlideAbove(); }
        public void SelectSameRightObjectsInSlideBelow(IRibbonControl control) { SelectionLogic.SelectSameRightObjectsInSlideBelow(); }
        public void SelectSameTopObjectsInSlide(IRibbonControl control) { SelectionLogic.SelectSameTopObjectsInSlide(); }
        public void SelectSameTopObjectsInSlideLeft(IRibbonControl control) { SelectionLogic.SelectSameTopObjectsInSlideLeft(); }
        public void SelectSameTopObjectsInSlideRight(IRibbonControl control) { SelectionLogic.SelectSameTopObjectsInSlideRight(); }
        public void SelectSameBottomObjectsInSlide(IRibbonControl control) { SelectionLogic.SelectSameBottomObjectsInSlide(); }
        public void SelectSameBottomObjectsInSlideLeft(IRibbonControl control) { SelectionLogic.SelectSameBottomObjectsInSlideLeft(); }
        public void SelectSameBottomObjectsInSlideRight(IRibbonControl control) { SelectionLogic.SelectSameBottomObjectsInSlideRight(); }
        public void SelectSimilarObjectsInSlide(IRibbonControl control) { SelectionLogic.SelectSimilarObjectsInSlide(); }
        public void SelectBehindObjectsInSlide(IRibbonControl control) { SelectionLogic.SelectBehindObjectsInSlide(); }

        /// <summary>
        /// The grouping commands likewise pass nothing.
        /// </summary>
        public void HorizontallyGroup(IRibbonControl control) { GroupLogic.HorizontallyGroup(); }
        public void VerticallyGroup(IRibbonControl control) { GroupLogic.VerticallyGroup(); }
        public void UngroupAll(IRibbonControl control) { GroupLogic.UngroupAll(); }

        public void AdjustArrowAngle(IRibbonControl control) { FormatLogic.AdjustArrowAngle(); }

        public void ChangeWordWrap(IRibbonControl control, bool pressed)
        {
            // The wrap setting is applied first, then AppState is asked for a UI update;
            // OnUIUpdateRequested redraws the whole ribbon whenever AppState raises StateChanged.
            FormatLogic.SetWordWrap(pressed);
                AppState.Instance.TriggerUIUpdate();
        }

        public bool ChangeWordWrap_getPressed(IRibbonControl control)
        {
            // The pressed state comes from FormatLogic on each query rather than being stored
            // here, so it reflects whatever GetWordWrap returns at redraw time.
            return FormatLogic.GetWordWrap();
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // The handle is stored before the handlers are attached, so an event that fires right
            // away can already invalidate.
            this.ribbon = ribbonUI;
            // From here on, any StateChanged from AppState redraws the whole ribbon, and every
            // selection change in a PowerPoint window redraws the word wrap control.
            AppState.Instance.StateChanged += OnUIUpdateRequested;
            Globals.ThisAddIn.Application.WindowSelectionChange += new EApplication_WindowSelectionChangeEventHandler(OnSelectionChanged);
        }

        private void OnSelectionChanged(Selection sel)
        {
            // Only the control with id CheckBoxWordWrap is re-queried, which keeps the redraw on
            // each selection change small; the Selection argument itself is not used.
            ribbon?.InvalidateControl("CheckBoxWordWrap");
        }

        private void OnUIUpdateRequested(object sender, EventArgs e)
        {
            // Invalidate makes Office call every get callback of this ribbon again, such as
            // getPressed, getVisible, getLabel and getEnabled.
            ribbon?.Invalidate();
        }

        // 余白の取得（参考資料から移植）
        public void Text_Margin(IRibbonControl control) { FormatLogic.Text_Margin(); }

        // ロックを亜当てる（True）：プレゼンをを縮小拡大する際に、歪むのを防ぐために縦横比をあてます
        public void LockAspectRatioTrue(IRibbonControl control) { FormatLogic.LockAspectRatioTrue(); }

        // ロックを亜当てない（False）：プレゼンをを縮小拡大する際に、歪むのを防ぐために縦横比をあてます
        public void LockAspectRatioFalse(IRibbonControl control) { FormatLogic.LockAspectRatioFalse(); }

        // オブジeクトのサイズを自動調整あてない：
        public void ObjectAutoSizeNone(IRibbonControl control) { FormatLogic.ObjectAutoSizeNone(); }

        // オブジェクトのサイズを自動調整あてる：テキストの大きさに合わせて図形を縮小する
        public void ObjectAutoSizeTextToFitShape(IRibbonControl control) { FormatLogic.ObjectAutoSizeTextToFitShape(); }

        // オブジェクトのサイズを自動調整あてる：文字に合わせて図形を伸縮する
        public void ObjectAutoSizeShapeToFitText(IRibbonControl control) { FormatLogic.ObjectAutoSizeShapeToFitText(); }

        // リボン無効時に「マイ検索」ボタンとして動作させるためのダミーメソッド
        public void NoOp(IRibbonControl control) { }

        // Body/グループ設定
        public int BodyRange_getItemCount(IRibbonControl control)
        {
            // A null list counts as one entry, so the dropdown still shows "1"; an empty list
            // gives zero items.
            return SettingsManager.Instance.BodyRanges?.Count ?? 1;
        }

        public string BodyRange_getItemLabel(IRibbonControl control, int index)
        {
            // Labels are 1-based: index 0 shows "1" and index 2 shows "3".
            return $"{index + 1}";
        }

        public int BodyRange_getSelectedItemIndex(IRibbonControl control)
        {
            int selected = SettingsManager.Instance.ActiveBodyRangeIndex;
            int count = SettingsManager.Instance.BodyRanges?.Count ?? 1;
            // A saved index out of range falls back to the first item: with 3 ranges and a stored
            // index of 5, count is 3 and 0 is returned, and with a null list count is 1, so only 0
            // survives.
            if (selected<0 || selected>=count)
            {
                selected = 0;
            }
            return selected;
        }

        public void BodyRange_onAction(IRibbonControl control, string selectedId, int selectedIndex)
        {
            // The index is stored as Office gives it and saved at once; selectedId is not used.
            SettingsManager.Instance.ActiveBodyRangeIndex = selectedIndex;
            SettingsManager.Save();
        }

        // Margin/デザイン設定
        public int Margin_getItemCount(IRibbonControl control)
        {
            return SettingsManager.Instance.Margins?.Count ?? 1;
        }

        public string Margin_getItemLabel(IRibbonControl control, int index)
        {
            return $"{index + 1}";
        }

        public int Margin_getSelectedItemIndex(IRibbonControl control)
        {
            int selected = SettingsManager.Instance.ActiveMarginIndex;
            // Same clamp as for body ranges: a stored index of -1 becomes 0.
            int count = SettingsManager.Instance.Margins?.Count ?? 1;
            if (selected < 0 || selected >= count)
            {
                selected = 0;
            }
            return selected;
        }

        public void Margin_onAction(IRibbonControl control, string selectedId, int selectedIndex)
        {
            SettingsManager.Instance.ActiveMarginIndex = selectedIndex;
            // Save runs before Text_Margin, so the new index is already stored when Text_Margin
            // runs.
            SettingsManager.Save();
            // 余白設定適用
            FormatLogic.Text_Margin();
        }


        public void SettingShow(IRibbonControl control)
        {
            var window = new Forms.SettingsWindow();
            window.ShowDialog();
            // 設定が開いたタイミングでリセットされるため
            // ここでもリボンを強制更新
            ribbon?.Invalidate();
        }

        // ═══ ライセンス状態管理 ═══

        /// <summary>
        /// 全リボングループのenabled制御。
        /// </summary>
        public bool MainTab_getEnabled(IRibbonControl control)
        {
            // Both enabled callbacks return the same IsLicensed flag. Office asks again only on a
            // redraw, so a licence change shows after ShowLicenseStatus, ShowActivation or another
            // Invalidate.
            return LicenseManager.Instance.IsLicensed;
        }

        /// <summary>
        /// 各機能グループのenabled
        /// </summary>
        public bool FunctionalGroup_getEnabled(IRibbonControl control)
        {
            return LicenseManager.Instance.IsLicensed;
        }

        /// <summary>
        /// ライセンス状態を表示するボタン（Adminタブ）
        /// </summary>
        public void ShowLicenseStatus(IRibbonControl control)
        {
            var window = new Forms.LicenseStatusWindow();
            window.ShowDialog();
            // 設定後にリボンを再描画
            ribbon?.Invalidate();
        }

        /// <summary>
        /// 手動アクティベーションウィンドウを開く
        /// </summary>
        public void ShowActivation(IRibbonControl control)
        {
            var window = new Forms.ActivationWindow();
            window.ShowDialog();
            // Redrawing after the dialog closes lets the enabled callbacks above pick up any
            // change to IsLicensed made while it was open.
            ribbon?.Invalidate();
        }

        // ═══ アップデートボタン制御 ═══

        public bool BtnUpdate_getVisible(IRibbonControl control)
        {
            // The update button shows only while HasUpdate is true, and that value is read again
            // only on a redraw.
            return AppState.Instance.HasUpdate;
        }

        public string BtnUpdate_getLabel(IRibbonControl control)
        {
            var ver = AppState.Instance.LatestVersionString;
            // A known version string gives "v", the version and the update suffix, ending in a
            // carriage return; a null or empty string gives the generic label.
            if (!string.IsNullOrEmpty(ver))
            {
                return "v" + ver + " に更新\r";
            }
            return "アップデートあり";
        }

        public void BtnUpdate_Click(IRibbonControl control)
        {
            var window = new Forms.UpdateWindow();
            window.ShowDialog();
            // A skipped version hides the button at once.
            ribbon?.Invalidate();
        }

        /// <summary>
        /// 現在選択しているシェイプ一覧を取得
        /// </summary>
        private ShapeRange GetSelection()
        {
            // Any exception thrown while reading the active window or its selection is swallowed,
            // so with no window open the result is null rather than an error reaching Office.
            try
            {
                Selection selection = Globals.ThisAddIn.Application.ActiveWindow.Selection;
                // Only a shape selection yields a range; a text cursor, selected slides or no
                // selection at all give null.
                if (selection.Type == PpSelectionType.ppSelectionShapes)
                {
                    return selection.ShapeRange;
                }
            }
            catch { }
            return null;
        }
    }
}
