/*
 * Holds the sticky note's text, fill, outline, size and corner placement. By default it has black
 * 14 pt text on a fill of R 255, G 255, B 0, with Fill_Color_None and Outline_None_Flag both false
 * and a black 0.75 pt outline colour.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// 付箋の設定。サイズは pt。
    /// </summary>
    public class StickyNoteSettings
    {
        public string Font_Name { get; set; } = "";
        public bool Font_Name_Auto { get; set; } = true;
        public float Font_Size { get; set; } = 14;
        public bool Bullet_Flag { get; set; } = true;
        public int Font_Color_R { get; set; } = 0;
        public int Font_Color_G { get; set; } = 0;
        public int Font_Color_B { get; set; } = 0;
        public bool Fill_Color_None { get; set; } = false;
        public int Fill_Color_R { get; set; } = 255;
        public int Fill_Color_G { get; set; } = 255;
        public int Fill_Color_B { get; set; } = 0;
        public bool Outline_None_Flag { get; set; } = false;
        public int Outline_Color_R { get; set; } = 0;
        public int Outline_Color_G { get; set; } = 0;
        public int Outline_Color_B { get; set; } = 0;
        public float Outline_Thickness { get; set; } = 0.75f;
        public string Alignment_Horizontal { get; set; } = "左揃え";
        public string Alignment_Vertical { get; set; } = "上下中央揃え";
        /// <summary>
        /// Sizes are in points: the 2 cm height is about 56.69 pt and the 4 cm width about 113.39
        /// pt.
        /// </summary>
        public float Height { get; set; } = 2.0f * SettingsManager.PointsPerCm;
        public float Width { get; set; } = 4.0f * SettingsManager.PointsPerCm;
        /// <summary>
        /// There are four corner flags, with only RightTop set by default, and nothing in this
        /// class keeps more than one from being true.
        /// </summary>
        public bool DisplayPosition_LeftTop { get; set; } = false;
        public bool DisplayPosition_RightTop { get; set; } = true;
        public bool DisplayPosition_LeftBottom { get; set; } = false;
        public bool DisplayPosition_RightBottom { get; set; } = false;
    }
}
