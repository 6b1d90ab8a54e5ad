/*
 * Holds the Harvey ball's diameter in points, 1 cm or about 28.35 pt by default, along with its
 * outline thickness and RGB colour.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// ハーベイボールの設定。直径は pt。
    /// </summary>
    public class HarveyBallSettings
    {
        public float Diameter { get; set; } = 1.0f * SettingsManager.PointsPerCm;
        public float Outline_Thickness { get; set; } = 0.5f;
        public int Color_R { get; set; } = 0;
        public int Color_G { get; set; } = 0;
        public int Color_B { get; set; } = 0;
    }
}
