/*
 * Holds the dashed line's look and placement: grey colour parts of 127, a 0.75 pt thickness, the
 * dash style as an MsoLineDashStyle number, and a width of 5 cm, about 141.73 pt.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// 点線の設定。幅・位置は pt、DashStyle は MsoLineDashStyle の値。
    /// </summary>
    public class DashedLineSettings
    {
        public int Color_R { get; set; } = 127;
        public int Color_G { get; set; } = 127;
        public int Color_B { get; set; } = 127;
        public float Thickness { get; set; } = 0.75f;
        public int DashStyle { get; set; } = 4;
        public float Width { get; set; } = 5.0f * SettingsManager.PointsPerCm;
        /// <summary>
        /// On each axis, a flag and a value in points sit beside a named body position stored as
        /// text.
        /// </summary>
        public bool DisplayPosition_Left_Flag { get; set; } = false;
        public float DisplayPosition_Left { get; set; } = 0;
        public string DisplayPosition_Body_Horizontal { get; set; } = "左端";
        public bool DisplayPosition_Top_Flag { get; set; } = false;
        public float DisplayPosition_Top { get; set; } = 0;
        public string DisplayPosition_Body_Vertical { get; set; } = "上下中央";
    }
}
