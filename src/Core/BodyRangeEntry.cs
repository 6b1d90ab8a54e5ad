/*
 * Holds one named body range as distances in points from each slide edge: by default 1 cm (about
 * 28.35 pt) on the left, right and bottom, and 4 cm (about 113.39 pt) at the top.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// ボディ範囲（スライド各辺からの距離、pt）
    /// </summary>
    public class BodyRangeEntry
    {
        public string Name { get; set; } = "";
        public float Left_px { get; set; } = 1f * SettingsManager.PointsPerCm;
        public float Right_px { get; set; } = 1f * SettingsManager.PointsPerCm;
        public float Top_px { get; set; } = 4f * SettingsManager.PointsPerCm;
        public float Bottom_px { get; set; } = 1f * SettingsManager.PointsPerCm;
    }
}
