/*
 * Holds the take-away box's text, fill, outline, margin, size and placement settings. By default
 * it has white 16 pt text on a black fill, with Outline_Color_None set.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// テイクアウェイの設定。サイズ・位置は pt、余白は cm。
    /// </summary>
    public class TakeAwaySettings
    {
        public string Font_Name { get; set; } = "";
        public bool Font_Name_Auto { get; set; } = true;
        public float Font_Size { get; set; } = 16;
        public int Font_Color_R { get; set; } = 255;
        public int Font_Color_G { get; set; } = 255;
        public int Font_Color_B { get; set; } = 255;
        public bool Fill_Color_None { get; set; } = false;
        public int Fill_Color_R { get; set; } = 0;
        public int Fill_Color_G { get; set; } = 0;
        public int Fill_Color_B { get; set; } = 0;
        public bool Outline_Color_None { get; set; } = true;
        public int Outline_Color_R { get; set; } = 0;
        public int Outline_Color_G { get; set; } = 0;
        public int Outline_Color_B { get; set; } = 0;
        public float Outline_Thickness { get; set; } = 0.75f;
        public string Alignment_Horizontal { get; set; } = "左右中央揃え";
        public string Alignment_Vertical { get; set; } = "上下中央揃え";
        /// <summary>
        /// Margins are in cm, so 0.25 equals about 7.09 pt, unlike Height and Width, which are in
        /// points.
        /// </summary>
        public float Margin_Left { get; set; } = 0.25f;
        public float Margin_Right { get; set; } = 0.25f;
        public float Margin_Top { get; set; } = 0.25f;
        public float Margin_Bottom { get; set; } = 0.25f;
        /// <summary>
        /// The 2 cm height is about 56.69 pt, and the 20 cm width is 20 × 28.3465 ≈ 566.93 pt.
        /// </summary>
        public float Height { get; set; } = 2.0f * SettingsManager.PointsPerCm;
        public float Width { get; set; } = 20.0f * SettingsManager.PointsPerCm;
        /// <summary>
        /// On each axis, a flag and a value in points sit beside a named body position stored as
        /// text.
        /// </summary>
        public bool DisplayPosition_Left_Flag { get; set; } = false;
        public float DisplayPosition_Left { get; set; } = 0;
        public string DisplayPosition_Body_Horizontal { get; set; } = "左右中央";
        public bool DisplayPosition_Top_Flag { get; set; } = false;
        public float DisplayPosition_Top { get; set; } = 0;
        public string DisplayPosition_Body_Vertical { get; set; } = "下端";
    }
}
