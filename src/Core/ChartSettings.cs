/*
 * Holds the style for a chart's text labels: font, fill and outline colours as separate R, G and B
 * integers, alignment choices as text, and margins in centimetres, plus the DashedLine_True
 * switch. SettingsManager keeps one instance in Chart and saves it to XML with the other settings.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// チャートのテキストラベルの設定。余白は cm。
    /// </summary>
    public class ChartSettings
    {
        public string TextLabel_Font_Name { get; set; } = "";
        public bool TextLabel_Font_Name_Auto { get; set; } = true;
        public float TextLabel_Font_Size { get; set; } = 12;
        public int TextLabel_Font_Color_R { get; set; } = 0;
        public int TextLabel_Font_Color_G { get; set; } = 0;
        public int TextLabel_Font_Color_B { get; set; } = 0;
        public bool TextLabel_Fill_Color_None { get; set; } = true;
        public int TextLabel_Fill_Color_R { get; set; } = 255;
        public int TextLabel_Fill_Color_G { get; set; } = 255;
        public int TextLabel_Fill_Color_B { get; set; } = 255;
        public bool TextLabel_Outline_Color_None { get; set; } = true;
        public int TextLabel_Outline_Color_R { get; set; } = 255;
        public int TextLabel_Outline_Color_G { get; set; } = 255;
        public int TextLabel_Outline_Color_B { get; set; } = 255;
        /// <summary>
        /// Thickness is in points, so the 0.75 default is about 0.26 mm.
        /// </summary>
        public float TextLabel_Outline_Thickness { get; set; } = 0.75f;
        public string TextLabel_Alignment_Horizontal { get; set; } = "左右中央揃え";
        public string TextLabel_Alignment_Vertical { get; set; } = "上下中央揃え";
        /// <summary>
        /// Margins are in cm, unlike the point sizes in the other settings classes, so 0.25 here
        /// equals 0.25 × 28.3465 ≈ 7.09 pt.
        /// </summary>
        public float TextLabel_Margin_Left { get; set; } = 0.25f;
        public float TextLabel_Margin_Right { get; set; } = 0.25f;
        public float TextLabel_Margin_Top { get; set; } = 0.25f;
        public float TextLabel_Margin_Bottom { get; set; } = 0.25f;
        public bool DashedLine_True { get; set; } = true;
    }
}
