/*
 * Holds the shaft's text, fill, underline, size and placement settings as plain values for XML
 * saving. Colours are separate R, G and B integers, and alignments and body positions are text.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// シャフト（見出しバー）の設定。サイズ・位置は pt、余白は cm。
    /// </summary>
    public class ShaftSettings
    {
        public string Font_Name { get; set; } = "";
        public bool Font_Name_Auto { get; set; } = true;
        public float Font_Size { get; set; } = 14;
        public int Font_Color_R { get; set; } = 0;
        public int Font_Color_G { get; set; } = 0;
        public int Font_Color_B { get; set; } = 0;
        public bool Fill_Color_None { get; set; } = true;
        public int Fill_Color_R { get; set; } = 255;
        public int Fill_Color_G { get; set; } = 255;
        public int Fill_Color_B { get; set; } = 255;
        public string Alignment_Horizontal { get; set; } = "左右中央揃え";
        public string Alignment_Vertical { get; set; } = "下揃え";
        /// <summary>
        /// Margins are in cm, so 0.1 here is about 2.83 pt, while Height and Width below are
        /// already stored in points.
        /// </summary>
        public float Margin_Left { get; set; } = 0.1f;
        public float Margin_Right { get; set; } = 0.1f;
        public float Margin_Top { get; set; } = 0.1f;
        public float Margin_Bottom { get; set; } = 0.1f;
        public int Underline_Color_R { get; set; } = 127;
        public int Underline_Color_G { get; set; } = 127;
        public int Underline_Color_B { get; set; } = 127;
        public float Underline_Thickness { get; set; } = 0.75f;
        /// <summary>
        /// The 0.9 cm default height is 0.9 × 28.3465 ≈ 25.51 pt, and the 3 cm width is about 85.04
        /// pt.
        /// </summary>
        public float Height { get; set; } = 0.9f * SettingsManager.PointsPerCm;
        public float Width { get; set; } = 3.0f * SettingsManager.PointsPerCm;
        /// <summary>
        /// On each axis, a flag and a value in points sit beside a named body position stored as
        /// text.
        /// </summary>
        public bool DisplayPosition_Left_Flag { get; set; } = false;
        public float DisplayPosition_Left { get; set; } = 0;
        public string DisplayPosition_Body_Horizontal { get; set; } = "左端";
        public bool DisplayPosition_Top_Flag { get; set; } = false;
        public float DisplayPosition_Top { get; set; } = 0;
        public string DisplayPosition_Body_Vertical { get; set; } = "上端";
    }
}
