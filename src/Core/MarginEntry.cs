/*
 * Holds one named set of text margins in centimetres: 0.25 left and right, 0.13 top and bottom.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// テキストの余白設定（cm）
    /// </summary>
    public class MarginEntry
    {
        public string Name { get; set; } = "";
        public float Left { get; set; } = 0.25f;
        public float Right { get; set; } = 0.25f;
        public float Top { get; set; } = 0.13f;
        public float Bottom { get; set; } = 0.13f;
    }
}
