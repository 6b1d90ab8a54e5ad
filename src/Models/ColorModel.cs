/*
 * Data record for one palette swatch: its display data and flags, plus the theme index and
 * brightness used to apply it as a theme color.
 */
using System.Windows.Media;

namespace WelbeLix.VSTO.Models
{
    public class ColorModel
    {
        public string Name { get; set; }
        public SolidColorBrush Brush { get; set; }
        public Color Color { get; set; }
        public double Brightness { get; set; }
        public int ThemeColorIndex { get; set; }
        public string Group { get; set; }
        public bool IsCustom { get; set; }
        public bool IsSeparator { get; set; }
    }
}
