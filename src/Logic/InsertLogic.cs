/*
 * Builds preset PowerPoint objects on the current slide from the user's saved settings: underlined
 * header bars, a grid of header bars over label cells, dashed lines, sticky notes, takeaway boxes
 * and Harvey balls. Each public entry point first opens a new undo entry, then reads the matching
 * section of SettingsManager.Instance and converts it into Office shape calls. Most items are
 * placed by CalculatePosition, either at a fixed coordinate or aligned inside the body range (the
 * slide size minus the ActiveBodyRange insets). InsertNewObject copies one of two selected shapes
 * and repeats their spacing in a chosen direction. Every entry point ends by selecting what it
 * created.
 */
using System;
using System.Collections.Generic;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using AltShift_VSTO;
using WelbeLix.VSTO.Core;

namespace WelbeLix.VSTO.Logic
{
    using Core = Microsoft.Office.Core;

    /// <summary>
    /// All state is read from the running add-in and the settings singleton at call time, so no
    /// method here depends on an earlier call.
    /// </summary>
    public static class InsertLogic
    {
        /// <summary>
        /// Read again on every access, so each use sees whichever presentation is active at that
        /// moment.
        /// </summary>
        private static PowerPoint.Presentation ActivePresentation => Globals.ThisAddIn.Application.ActivePresentation;

        /// <summary>
        /// Returns the slide shown in the active window, or the presentation's first slide when
        /// there is no slide view (for example, in slide sorter, or when no window is active).
        /// Slides is 1-based, so index 1 is the first slide.
        /// </summary>
        private static PowerPoint.Slide ActiveSlide
        {
            get
            {
                // msoffice.tlbに定義がないため、dynamicでキャストして回避。かつtry/catchで囲んで落ちないように対応。
                try
                {
                    dynamic window = Globals.ThisAddIn.Application.ActiveWindow;
                    // The dynamic access is resolved only at run time, so a view without a Slide
                    // member throws here and is handled by the catch below.
                    return (PowerPoint.Slide)window.View.Slide;
                }
                catch
                {
                    return ActivePresentation.Slides[1];
                }
            }
        }

        /// <summary>
        /// Adds one header bar: the rectangle size comes from the Shaft settings, and the position
        /// comes from the fixed or aligned rules in CalculatePosition.
        /// </summary>
        public static void InsertShaft()
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance.Shaft;
            
            var presentation = ActivePresentation;
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            // The Right and Bottom insets are subtracted from the slide size, so bodyRight and
            // bodyBottom are absolute coordinates, not margins.
            float bodyLeft = SettingsManager.ActiveBodyRange.Left_px;
            float bodyRight = slideWidth - SettingsManager.ActiveBodyRange.Right_px;
            float bodyTop = SettingsManager.ActiveBodyRange.Top_px;
            float bodyBottom = slideHeight - SettingsManager.ActiveBodyRange.Bottom_px;
            
            float width = settings.Width;
            float height = settings.Height;

            // The width and height are passed in so that centre and far-edge alignment keep the
            // whole bar inside the body range.
            float left = CalculatePosition(settings.DisplayPosition_Left_Flag, settings.DisplayPosition_Left,
                                 settings.DisplayPosition_Body_Horizontal, bodyLeft, bodyRight, width);
            float top = CalculatePosition(settings.DisplayPosition_Top_Flag, settings.DisplayPosition_Top,
                                settings.DisplayPosition_Body_Vertical, bodyTop, bodyBottom, height);

            var shaftShape = InsertShaftObject(left, top, width, height, settings);
            shaftShape?.Select(Core.MsoTriState.msoTrue);
        }

        /// <summary>
        /// Builds the shape shared by InsertShaft and CreateChart: a text rectangle with no
        /// outline, plus a line along its bottom edge, grouped together. The group is returned so
        /// the caller can select it or collect it.
        /// </summary>
        private static PowerPoint.Shape InsertShaftObject(float left, float top, float width, float height, ShaftSettings settings)
        {
            var slide = ActiveSlide;
            // The rectangle is added to ActiveSlide, not to a slide the caller passes in, so
            // CreateChart's shafts land on whatever slide ActiveSlide resolves to at that point.
            var shape = slide.Shapes.AddShape(Core.MsoAutoShapeType.msoShapeRectangle, left, top, width, height);
            var tf = shape.TextFrame;
            // Placeholder text, so the font settings below apply to a visible run.
            tf.TextRange.Text = "XXX";
            tf.TextRange.Font.Name = settings.Font_Name;
            tf.TextRange.Font.Size = settings.Font_Size;
            tf.TextRange.Font.Color.RGB = ToBgr(settings.Font_Color_R, settings.Font_Color_G, settings.Font_Color_B);

            // Margins are stored in centimetres and scaled to points here; a setting of 0.5
            // becomes 0.5 × PointsPerCm.
            const float FACTOR = SettingsManager.PointsPerCm; // CM to point conversion
            tf.MarginLeft = settings.Margin_Left;
            tf.MarginLeft = settings.Margin_Left * FACTOR;
            tf.MarginRight = settings.Margin_Right * FACTOR;
            tf.MarginTop = settings.Margin_Top * FACTOR;
            tf.MarginBottom = settings.Margin_Bottom * FACTOR;
            
            shape.Line.Visible = Core.MsoTriState.msoFalse;
            shape.Fill.ForeColor.RGB = ToBgr(settings.Fill_Color_R, settings.Fill_Color_G, settings.Fill_Color_B);
            // The fill colour is set before Visible, so the stored colour is still kept when the
            // fill is hidden.
            shape.Fill.Visible = settings.Fill_Color_None ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;

            // The underline runs from the bottom-left to the bottom-right corner of the rectangle,
            // at y = top + height.
            var line = slide.Shapes.AddLine(left, top + height, left + width, top + height);
            line.Line.Weight = settings.Underline_Thickness;
            line.Line.ForeColor.RGB = ToBgr(settings.Underline_Color_R, settings.Underline_Color_G, settings.Underline_Color_B);

            // The two shapes are grouped by name through a Range, so one object moves and selects
            // as a unit.
            return slide.Shapes.Range(new object[] { shape.Name, line.Name }).Group();
        }

        /// <summary>
        /// Fills the body range with a grid: one row of header bars across the top, then rows ×
        /// cols label cells beneath it, optionally with a dashed line between rows. The shapes are
        /// collected in newShapes so they can all be selected at the end.
        /// </summary>
        public static void CreateChart(int rows, int cols, bool useDashedLine)
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var slide = ActiveSlide;

            var settings = SettingsManager.Instance;
            var shaftSettings = settings.Shaft;
            var chartSettings = settings.Chart;
            var dashedSettings = settings.DashedLine;

            var presentation = ActivePresentation;
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            float bodyLeft = SettingsManager.ActiveBodyRange.Left_px;
            float bodyRight = slideWidth - SettingsManager.ActiveBodyRange.Right_px;
            float bodyTop = SettingsManager.ActiveBodyRange.Top_px;
            float bodyBottom = slideHeight - SettingsManager.ActiveBodyRange.Bottom_px;

            // The column width divides this span after removing the 5pt gaps between columns; for
            // example, 800 wide with 3 columns gives (800 − 10) / 3 ≈ 263.3.
            float totalWidth = bodyRight - bodyLeft;

            // Chart cells
            float gap_cols = 5f;
            
            // Width layout
            float cellWidth = (totalWidth - (gap_cols * (cols - 1))) / cols;

            // Header (Shaft)
            float shaftHeight = shaftSettings.Height;
            float gapHeader = 5f;

            // Content cells
            float gap_rows = 5f;
            
            // Height layout
            float totalAvailableHeight = bodyBottom - bodyTop;
            // With 400 of height, a 30 header, the 5 header gap and 4 rows: (400 − 30 − 5 − 15) /
            // 4 = 87.5 per row.
            float cellHeight = (totalAvailableHeight - shaftHeight - gapHeader - (gap_rows * (rows - 1))) / rows;
            // When the computed height is below 10, a fixed 50 is used instead, and the grid may
            // then reach past bodyBottom.
            if (cellHeight < 10) cellHeight = 50f; // Fallback

            var newShapes = new List<PowerPoint.Shape>();

            // 1. Create Shafts (Header Top Row)
            float currentX = bodyLeft;
            // Each header bar shares its column's x position and width with the cells below it, so
            // the columns line up.
            for (int c = 0; c < cols; c++)
            {
                var shaftShape = InsertShaftObject(currentX, bodyTop, cellWidth, shaftHeight, shaftSettings);
                if (shaftShape != null) newShapes.Add(shaftShape);
                currentX += cellWidth + gap_cols;
            }

            // 2. Create Text Labels
            float contentTop = bodyTop + shaftHeight + gapHeader;
            const float cmToPointsChart = SettingsManager.PointsPerCm;

            for (int r = 0; r < rows; r++)
            {
                currentX = bodyLeft;
                // Each row's top is found from its index rather than accumulated, so rounding does
                // not build up; row 2 with 87.5 cells starts at contentTop + 185.
                float currentY = contentTop + r * (cellHeight + gap_rows);
                for (int c = 0; c < cols; c++)
                {
                    // Label cells are built inline rather than through InsertShaftObject, because
                    // they use the Chart label settings and have an optional outline instead of an
                    // underline.
                    var shape = slide.Shapes.AddShape(Core.MsoAutoShapeType.msoShapeRectangle, currentX, currentY, cellWidth, cellHeight);
                    var tf = shape.TextFrame;
                    tf.TextRange.Text = "XXX";
                    tf.TextRange.Font.Name = chartSettings.TextLabel_Font_Name;
                    tf.TextRange.Font.Size = chartSettings.TextLabel_Font_Size;
                    tf.TextRange.Font.Color.RGB = ToBgr(chartSettings.TextLabel_Font_Color_R, chartSettings.TextLabel_Font_Color_G, chartSettings.TextLabel_Font_Color_B);
                    tf.MarginLeft = chartSettings.TextLabel_Margin_Left * cmToPointsChart;
                    tf.MarginRight = chartSettings.TextLabel_Margin_Right * cmToPointsChart;
                    tf.MarginTop = chartSettings.TextLabel_Margin_Top * cmToPointsChart;
                    tf.MarginBottom = chartSettings.TextLabel_Margin_Bottom * cmToPointsChart;

                    // Visible is set first, and the colour is written only when the fill is shown;
                    // the same pattern is used for the outline below.
                    shape.Fill.Visible = chartSettings.TextLabel_Fill_Color_None ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;
                    if (shape.Fill.Visible == Core.MsoTriState.msoTrue)
                    {
                        shape.Fill.ForeColor.RGB = ToBgr(chartSettings.TextLabel_Fill_Color_R, chartSettings.TextLabel_Fill_Color_G, chartSettings.TextLabel_Fill_Color_B);
                    }
                    
                    shape.Line.Visible = chartSettings.TextLabel_Outline_Color_None ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;
                    if (shape.Line.Visible == Core.MsoTriState.msoTrue)
                    {
                        shape.Line.ForeColor.RGB = ToBgr(chartSettings.TextLabel_Outline_Color_R, chartSettings.TextLabel_Outline_Color_G, chartSettings.TextLabel_Outline_Color_B);
                        shape.Line.Weight = chartSettings.TextLabel_Outline_Thickness;
                    }

                    newShapes.Add(shape);

                    currentX += cellWidth + gap_cols;
                }

                // Dashed Line below row
                if (useDashedLine && r < rows - 1)
                {
                    // The line sits halfway through the 5pt row gap (2.5 below the cell bottom)
                    // and spans the whole body width rather than just the cells. No line is drawn
                    // after the last row.
                    float lineY = currentY + cellHeight + (gap_rows / 2f);
                    var dl = slide.Shapes.AddLine(bodyLeft, lineY, bodyRight, lineY);
                    dl.Line.Weight = dashedSettings.Thickness;
                    dl.Line.DashStyle = (Core.MsoLineDashStyle)dashedSettings.DashStyle;
                    dl.Line.ForeColor.RGB = ToBgr(dashedSettings.Color_R, dashedSettings.Color_G, dashedSettings.Color_B);
                    newShapes.Add(dl);
                }
            }

            // Select all newly created
            for (int i = 0; i < newShapes.Count; i++)
            {
                // Each Select is wrapped on its own, so a shape that cannot be selected does not
                // stop the rest from joining the selection.
                try
                {
                    // 最初の一つ目だけ replace=true（既存の選択を置き換え）、残りを false（選択に加える）
                    newShapes[i].Select(i == 0 ? Core.MsoTriState.msoTrue : Core.MsoTriState.msoFalse);
                }
                catch { }
            }
        }

        /// <summary>
        /// Adds one horizontal dashed line, using the width, thickness, dash style and colour from
        /// the DashedLine settings.
        /// </summary>
        public static void InsertDashedLine()
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance.DashedLine;
            var slide = ActiveSlide;

            var presentation = ActivePresentation;
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            float bodyLeft = SettingsManager.ActiveBodyRange.Left_px;
            float bodyRight = slideWidth - SettingsManager.ActiveBodyRange.Right_px;
            float bodyTop = SettingsManager.ActiveBodyRange.Top_px;
            float bodyBottom = slideHeight - SettingsManager.ActiveBodyRange.Bottom_px;

            float width = settings.Width;
            // With zero height, vertical centring puts the line exactly midway between bodyTop and
            // bodyBottom, and bottom alignment puts it on bodyBottom.
            float height = 0f;
            
            float left = CalculatePosition(settings.DisplayPosition_Left_Flag, settings.DisplayPosition_Left,
                                           settings.DisplayPosition_Body_Horizontal, bodyLeft, bodyRight, width);
            float top = CalculatePosition(settings.DisplayPosition_Top_Flag, settings.DisplayPosition_Top,
                                          settings.DisplayPosition_Body_Vertical, bodyTop, bodyBottom, height);

            // The stored DashStyle integer is cast straight to MsoLineDashStyle, so it must hold
            // one of that enum's values.
            var line = slide.Shapes.AddLine(left, top, left + width, top);
            line.Line.Weight = settings.Thickness;
            line.Line.DashStyle = (Core.MsoLineDashStyle)settings.DashStyle;
            line.Line.ForeColor.RGB = ToBgr(settings.Color_R, settings.Color_G, settings.Color_B);
            line.Select(Core.MsoTriState.msoTrue);
        }

        /// <summary>
        /// Adds a sticky-note rectangle snapped to a slide corner. It is measured against the full
        /// slide, not the body range.
        /// </summary>
        public static void InsertStickyNote()
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance.StickyNote;
            var slide = ActiveSlide;

            var presentation = ActivePresentation;
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            float width = settings.Width;
            float height = settings.Height;
            float left = 0, top = 0;

            // The flags are checked in order and the first true one wins; when none is set, the
            // note stays at the top-left (0, 0).
            if (settings.DisplayPosition_LeftTop) { left = 0; top = 0; }
            else if (settings.DisplayPosition_RightTop) { left = slideWidth - width; top = 0; }
            else if (settings.DisplayPosition_LeftBottom) { left = 0; top = slideHeight - height; }
            else if (settings.DisplayPosition_RightBottom) { left = slideWidth - width; top = slideHeight - height; }

            var shape = slide.Shapes.AddShape(Core.MsoAutoShapeType.msoShapeRectangle, left, top, width, height);
            var tf = shape.TextFrame;
            tf.TextRange.Text = "XXX";
            tf.TextRange.Font.Name = settings.Font_Name;
            tf.TextRange.Font.Size = settings.Font_Size;
            tf.TextRange.Font.Color.RGB = ToBgr(settings.Font_Color_R, settings.Font_Color_G, settings.Font_Color_B);

            // The outline colour and weight are applied only when the outline is visible.
            shape.Line.Visible = settings.Outline_None_Flag ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;
            if (shape.Line.Visible == Core.MsoTriState.msoTrue)
            {
                shape.Line.ForeColor.RGB = ToBgr(settings.Outline_Color_R, settings.Outline_Color_G, settings.Outline_Color_B);
                shape.Line.Weight = settings.Outline_Thickness;
            }

            shape.Fill.Visible = settings.Fill_Color_None ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;
            if (shape.Fill.Visible == Core.MsoTriState.msoTrue)
            {
                shape.Fill.ForeColor.RGB = ToBgr(settings.Fill_Color_R, settings.Fill_Color_G, settings.Fill_Color_B);
            }

            shape.Select(Core.MsoTriState.msoTrue);
        }

        /// <summary>
        /// Adds a takeaway box. It is placed like the shaft, but has a configurable outline and no
        /// underline.
        /// </summary>
        public static void InsertTakeAway()
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance.TakeAway;
            var slide = ActiveSlide;

            var presentation = ActivePresentation;
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            float bodyLeft = SettingsManager.ActiveBodyRange.Left_px;
            float bodyRight = slideWidth - SettingsManager.ActiveBodyRange.Right_px;
            float bodyTop = SettingsManager.ActiveBodyRange.Top_px;
            float bodyBottom = slideHeight - SettingsManager.ActiveBodyRange.Bottom_px;

            float width = settings.Width;
            float height = settings.Height;

            float left = CalculatePosition(settings.DisplayPosition_Left_Flag, settings.DisplayPosition_Left,
                                           settings.DisplayPosition_Body_Horizontal, bodyLeft, bodyRight, width);
            float top = CalculatePosition(settings.DisplayPosition_Top_Flag, settings.DisplayPosition_Top,
                                          settings.DisplayPosition_Body_Vertical, bodyTop, bodyBottom, height);

            var shape = slide.Shapes.AddShape(Core.MsoAutoShapeType.msoShapeRectangle, left, top, width, height);
            var tf = shape.TextFrame;
            tf.TextRange.Text = "XXX";
            tf.TextRange.Font.Name = settings.Font_Name;
            tf.TextRange.Font.Size = settings.Font_Size;
            tf.TextRange.Font.Color.RGB = ToBgr(settings.Font_Color_R, settings.Font_Color_G, settings.Font_Color_B);

            // The margins are in centimetres, as with the shaft.
            const float TakeAwayFactor = SettingsManager.PointsPerCm;
            tf.MarginLeft = settings.Margin_Left * TakeAwayFactor;
            tf.MarginRight = settings.Margin_Right * TakeAwayFactor;
            tf.MarginTop = settings.Margin_Top * TakeAwayFactor;
            tf.MarginBottom = settings.Margin_Bottom * TakeAwayFactor;

            shape.Line.Visible = settings.Outline_Color_None ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;
            if (shape.Line.Visible == Core.MsoTriState.msoTrue)
            {
                shape.Line.ForeColor.RGB = ToBgr(settings.Outline_Color_R, settings.Outline_Color_G, settings.Outline_Color_B);
                shape.Line.Weight = settings.Outline_Thickness;
            }

            shape.Fill.Visible = settings.Fill_Color_None ? Core.MsoTriState.msoFalse : Core.MsoTriState.msoTrue;
            if (shape.Fill.Visible == Core.MsoTriState.msoTrue)
            {
                shape.Fill.ForeColor.RGB = ToBgr(settings.Fill_Color_R, settings.Fill_Color_G, settings.Fill_Color_B);
            }

            shape.Select(Core.MsoTriState.msoTrue);
        }

        /// <summary>
        /// Adds a Harvey ball at the slide's centre: a white circle outlined in the configured
        /// colour, with a filled pie on top covering angle degrees starting at startAngle.
        /// </summary>
        public static void InsertHarveyBall(float angle, float startAngle)
        {
            Globals.ThisAddIn.Application.StartNewUndoEntry();
            var settings = SettingsManager.Instance.HarveyBall;
            var slide = ActiveSlide;

            float diameter = settings.Diameter;
            // Centring subtracts the diameter before halving; for a 720-wide slide and a 40
            // diameter, left is 340.
            float left = (Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideWidth - diameter) / 2f;
            float top = (Globals.ThisAddIn.Application.ActivePresentation.PageSetup.SlideHeight - diameter) / 2f;

            // 1. 背景円
            var bg = slide.Shapes.AddShape(Core.MsoAutoShapeType.msoShapeOval, left, top, diameter, diameter);
            bg.Fill.ForeColor.RGB = ToBgr(255, 255, 255); // White
            bg.Line.ForeColor.RGB = ToBgr(settings.Color_R, settings.Color_G, settings.Color_B);
            bg.Line.Weight = settings.Outline_Thickness;

            // With zero or negative angle, no pie is made and only the empty circle is inserted.
            if (angle > 0)
            {
                // 2. 扇形（Pie）部分
                var pie = slide.Shapes.AddShape(Core.MsoAutoShapeType.msoShapePie, left, top, diameter, diameter);
                pie.Fill.ForeColor.RGB = ToBgr(settings.Color_R, settings.Color_G, settings.Color_B);
                pie.Line.ForeColor.RGB = ToBgr(settings.Color_R, settings.Color_G, settings.Color_B);
                pie.Line.Weight = settings.Outline_Thickness;

                // 角度調整 (PowerPoint側は右3時方向が0)
                pie.Adjustments[1] = -90 + startAngle;
                // PowerPoint measures pie angles from 3 o'clock, so subtracting 90 moves zero to
                // 12 o'clock. angle 90 with startAngle 0 gives −90 and 0, a quarter from 12 to 3
                // o'clock.
                pie.Adjustments[2] = -90 + angle + startAngle;

                // 3. グループ化
                var group = slide.Shapes.Range(new object[] { bg.Name, pie.Name }).Group();
                // The aspect ratio is locked so that later resizing keeps the ball circular.
                group.LockAspectRatio = Core.MsoTriState.msoTrue;
                group.Select(Core.MsoTriState.msoTrue);
            }
            else
            {
                bg.LockAspectRatio = Core.MsoTriState.msoTrue;
                bg.Select(Core.MsoTriState.msoTrue);
            }
        }

        /// <summary>
        /// Copies one of two selected shapes and places the copy beyond them in the given
        /// direction, keeping the same gap. direction must be exactly "Right", "Left", "Below" or
        /// "Above"; any other value inserts nothing.
        /// </summary>
        public static void InsertNewObject(string direction)
        {
            dynamic selection = Globals.ThisAddIn.Application.ActiveWindow.Selection;
            // Returns silently when the selection is not shapes, for example text or nothing at
            // all.
            if (selection.Type != PowerPoint.PpSelectionType.ppSelectionShapes) return;

            Globals.ThisAddIn.Application.StartNewUndoEntry();
            dynamic sr = selection.ShapeRange;
            // The undo entry has already been opened at this point, so a wrong count still shows
            // the message only after that.
            if (sr.Count != 2)
            {
                System.Windows.MessageBox.Show("間隔を決める図形を2つ選択してください。");
                return;
            }

            dynamic shape1 = sr[1];
            dynamic shape2 = sr[2];

            dynamic sourceS = null;
            double targetX = 0, targetY = 0;

            var bounds1 = GeometryHelper.GetVisualBounds(shape1);
            var bounds2 = GeometryHelper.GetVisualBounds(shape2);

            // For "Right", the shape further right is copied; if both Left values are equal, the
            // second shape is used.
            if (direction == "Right")
            {
                bool isFirstRight = bounds1.Left > bounds2.Left;
                var right = isFirstRight ? bounds1 : bounds2;
                var left = isFirstRight ? bounds2 : bounds1;
                sourceS = isFirstRight ? shape1 : shape2;

                // Example: shapes spanning 100–150 and 200–250 give a gap of 50, so the copy
                // starts at 300.
                double gap = right.Left - left.Right;
                targetX = right.Right + gap;
                targetY = right.Top;
            }
            else if (direction == "Left")
            {
                bool isFirstLeft = bounds1.Left < bounds2.Left;
                var first = isFirstLeft ? bounds1 : bounds2;
                var second = isFirstLeft ? bounds2 : bounds1;
                sourceS = isFirstLeft ? shape1 : shape2;

                double gap = second.Left - first.Right;
                // The copy is placed to the left of the leftmost shape; with the same shapes, 100
                // − 50 − 50 = 0, so the copy spans 0–50. The width used is that of the shape being
                // copied.
                targetX = first.Left - first.Width - gap;
                targetY = first.Top;
            }
            else if (direction == "Below")
            {
                bool isFirstBottom = bounds1.Top > bounds2.Top;
                var bottom = isFirstBottom ? bounds1 : bounds2;
                var top = isFirstBottom ? bounds2 : bounds1;
                sourceS = isFirstBottom ? shape1 : shape2;

                double gap = bottom.Top - top.Bottom;
                targetY = bottom.Bottom + gap;
                targetX = bottom.Left;
            }
            else if (direction == "Above")
            {
                bool isFirstTop = bounds1.Top < bounds2.Top;
                var top = isFirstTop ? bounds1 : bounds2;
                var bottom = isFirstTop ? bounds2 : bounds1;
                sourceS = isFirstTop ? shape1 : shape2;

                double gap = bottom.Top - top.Bottom;
                // This mirrors "Left" vertically: the copy ends one gap above the topmost shape.
                targetY = top.Top - top.Height - gap;
                targetX = top.Left;
            }

            if (sourceS != null)
            {
                dynamic targetSlide = (PowerPoint.Slide)sourceS.Parent;
                // The copy goes through the clipboard, replacing its contents, and is pasted onto
                // the source shape's own slide.
                sourceS.Copy();
                // Paste returns a ShapeRange; index 1 is the pasted shape.
                dynamic newS = targetSlide.Shapes.Paste()[1];
                // Position is set through the same visual-bounds helper used for measuring, so the
                // new gap matches the measured one.
                GeometryHelper.SetVisualLeft(newS, targetX);
                GeometryHelper.SetVisualTop(newS, targetY);

                ResetText(newS);
                newS.Select(Core.MsoTriState.msoTrue);
            }
        }

        /// <summary>
        /// Replaces text with the placeholder, recursing into groups so that every grouped item is
        /// reached. GroupItems is 1-based.
        /// </summary>
        private static void ResetText(dynamic shape)
        {
            if (shape.Type == Core.MsoShapeType.msoGroup)
            {
                for (int i = 1; i <= shape.GroupItems.Count; i++)
                {
                    ResetText(shape.GroupItems[i]);
                }
            }
            else if (shape.HasTextFrame == Core.MsoTriState.msoTrue && !string.IsNullOrEmpty(shape.TextFrame.TextRange.Text))
            {
                // Only shapes that already hold text are changed, so empty text boxes stay empty.
                shape.TextFrame.TextRange.Text = "XXX";
            }
        }

        /// <summary>
        /// Office RGB values hold red in the low byte, so red is added as is and blue is shifted 16
        /// bits: ToBgr(0, 0, 255) is 16711680.
        /// </summary>
        private static int ToBgr(int r, int g, int b) { return r + (g << 8) + (b << 16); }
        
        /// <summary>
        /// Returns a coordinate on one axis. A fixed setting wins; otherwise alignMode picks the
        /// near edge, the centre or the far edge of the [min, max] span for an item of the given
        /// size.
        /// </summary>
        private static float CalculatePosition(bool isFixed, float fixedVal, string alignMode, float min, float max, float size)
        {
            if (isFixed) return fixedVal;
            if (alignMode == "左端" || alignMode == "上端") return min;
            // Centring leaves equal space on both sides; for min 50, max 650 and size 100, the
            // result is 300.
            if (alignMode == "左右中央" || alignMode == "上下中央") return min + (max - min - size) / 2f;
            if (alignMode == "右端" || alignMode == "下端") return max - size;
            // An unrecognised alignMode falls back to the near edge.
            return min;
        }
    }
}
