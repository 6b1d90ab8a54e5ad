/*
 * Builds the palette entries the add-in shows: fixed basic and standard colors, plus shade and
 * tint rows derived from the active presentation's slide master theme. GetThemeColors reads ten
 * theme scheme colors and converts each from an OLE BGR integer to a WPF color. For each color it
 * gets six brightness offsets from GetDynamicVariations and turns each offset into a ColorModel
 * through ApplyBrightness, placing separator entries between groups. Theme entries keep their
 * Office theme color index and brightness next to the RGB value. GetThemeSignature condenses three
 * theme colors into a string that changes when those colors change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using WelbeLix.VSTO.Models;
using AltShift_VSTO;

namespace WelbeLix.VSTO.Logic
{
    public static class ThemeColorHelper
    {
        /// <summary>
        /// Both entries carry msoNotThemeColor, marking them as fixed RGB colors with no theme
        /// link, and reuse the shared Brushes.White and Brushes.Black instances.
        /// </summary>
        public static List<ColorModel> GetBasicColors()
        {
            return new List<ColorModel>
            {
                new ColorModel 
                { 
                    Name = "White", 
                    Group = "Basic", 
                    Color = Colors.White, 
                    Brush = Brushes.White, 
                    ThemeColorIndex = (int)Microsoft.Office.Core.MsoThemeColorIndex.msoNotThemeColor 
                },
                new ColorModel 
                { 
                    Name = "Black", 
                    Group = "Basic", 
                    Color = Colors.Black, 
                    Brush = Brushes.Black, 
                    ThemeColorIndex = (int)Microsoft.Office.Core.MsoThemeColorIndex.msoNotThemeColor 
                }
            };
        }

        /// <summary>
        /// Returns a new list on each call with ten fixed RGB entries, Dark Red through Purple, all
        /// in the "Standard" group.
        /// </summary>
        public static List<ColorModel> GetStandardColors()
        {
            var list = new List<ColorModel>();

            // 標準カラー
            // 濃い赤、赤、オレンジ、黄、黄緑、緑、水色、青、濃い青、紫
            list.Add(CreateStandardColor("Dark Red", 192, 0, 0));
            list.Add(CreateStandardColor("Red", 255, 0, 0));
            list.Add(CreateStandardColor("Orange", 255, 192, 0));
            list.Add(CreateStandardColor("Yellow", 255, 255, 0));
            list.Add(CreateStandardColor("Light Green", 146, 208, 80));
            list.Add(CreateStandardColor("Green", 0, 176, 80));
            list.Add(CreateStandardColor("Light Blue", 0, 176, 240));
            list.Add(CreateStandardColor("Blue", 0, 112, 192));
            list.Add(CreateStandardColor("Dark Blue", 0, 32, 96));
            list.Add(CreateStandardColor("Purple", 112, 48, 160));

            return list;
        }

        private static ColorModel CreateStandardColor(string name, byte r, byte g, byte b)
        {
            // Each entry gets its own SolidColorBrush built from the same RGB value, e.g. Orange
            // is (255, 192, 0).
            var color = System.Windows.Media.Color.FromRgb(r, g, b);
            return new ColorModel
            {
                Name = name,
                Group = "Standard",
                Color = color,
                Brush = new System.Windows.Media.SolidColorBrush(color),
                ThemeColorIndex = (int)Microsoft.Office.Core.MsoThemeColorIndex.msoNotThemeColor // 標準色としてThemeColorIndexは設定しない
            };
        }

        /// <summary>
        /// 現在のプレゼンテーションのテーマを特定するための署名を取得します。
        /// テーマカラー（背景、文字、アクセント1）を組み合わせた文字列を返します。
        /// </summary>
        public static string GetThemeSignature()
        {
            // The window count is checked first and ActivePresentation is read outside the try
            // block, so with no window open the result is an empty string.
            if (Globals.ThisAddIn.Application.Windows.Count == 0) return "";
            
            var presentation = Globals.ThisAddIn.Application.ActivePresentation;
            if (presentation == null) return "";

            try
            {
                var colorScheme = presentation.SlideMaster.Theme.ThemeColorScheme;
                
                // 背景1, 文字1, アクセント1 を取得して署名にする
                int dark1 = colorScheme.Colors(Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark1).RGB;
                int light1 = colorScheme.Colors(Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight1).RGB;
                int accent1 = colorScheme.Colors(Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent1).RGB;

                // Example: dark 1 = 0, light 1 = 16777215 and accent 1 = 12611584 give
                // "0_16777215_12611584"; two themes that share these three colors give the same
                // signature.
                return $"{dark1}_{light1}_{accent1}";
            }
            catch
            {
                // Each failure yields a fresh GUID string, which matches no earlier result, so any
                // comparison with a stored signature sees a difference.
                return Guid.NewGuid().ToString();
            }
        }

        public static List<ColorModel> GetThemeColors()
        {
            var list = new List<ColorModel>();
            
            // With no window open, or a theme that cannot be read, the result is an empty list,
            // not an exception.
            if (Globals.ThisAddIn.Application.Windows.Count == 0) return list;
            
            var presentation = Globals.ThisAddIn.Application.ActivePresentation;
            if (presentation == null) return list;

            Microsoft.Office.Core.ThemeColorScheme themeColorScheme;
            try
            {
                themeColorScheme = presentation.SlideMaster.Theme.ThemeColorScheme;
            }
            catch
            {
                return list;
            }

            // PowerPointのデフォルトの順序に基づきます
            var indices = new List<Microsoft.Office.Core.MsoThemeColorSchemeIndex>
            {
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight1,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark1,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight2,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark2,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent1,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent2,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent3,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent4,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent5,
                Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent6
            };

            // When every read succeeds the list holds 69 entries: ten groups of six variations
            // plus nine separators. A group whose base color read throws is skipped whole,
            // separator included.
            for (int i = 0; i < indices.Count; i++)
            {
                var index = indices[i];
                try
                {
                    // The scheme returns an OLE color, so the value is converted before any
                    // brightness is applied; every variation in the group derives from this one
                    // base color.
                    System.Windows.Media.Color baseMediaColor = ConvertOleColor(themeColorScheme.Colors(index).RGB);
                    var variations = GetDynamicVariations(index, baseMediaColor);

                    foreach (var brightness in variations)
                    {
                        try
                        {
                            var variantColor = ApplyBrightness(baseMediaColor, brightness);
                            // The name pairs the display label with the offset as a whole percent,
                            // e.g. "アクセント 1 (+80%)" for 0.8 or "背景 1 (-5%)" for -0.05, with no
                            // sign at 0. The theme index and the raw offset are stored with the
                            // computed RGB, so the entry keeps its link to the theme slot.
                            list.Add(new ColorModel
                            {
                                Name = $"{GetThemeColorDisplayName(index)} ({(brightness > 0 ? "+" : "")}{brightness:P0})",
                                Group = "Theme",
                                Color = variantColor,
                                Brush = new SolidColorBrush(variantColor),
                                ThemeColorIndex = (int)GetThemeColorIndex(index),
                                Brightness = brightness
                            });
                        }
                        catch { /* 特定バリエーションの生成エラーは無視 */ }
                    }

                    // テーマグループ間にセパレータを追加（最後のグループを除く）
                    if (i < indices.Count - 1)
                    {
                        // Separators sit in the "Theme" group with a transparent brush and
                        // IsSeparator set, and leave Color at its default.
                        list.Add(new ColorModel
                        {
                            IsSeparator = true,
                            Group = "Theme",
                            Name = "Separator",
                            Brush = Brushes.Transparent
                        });
                    }
                }
                catch { /* 個別のグループ取得エラーは無視して他の色を表示 */ }
            }

            return list;
        }

        /// <summary>
        /// The list starts with 0.0 for the base color and then adds five offsets, so every group
        /// has six entries; in ApplyBrightness positive offsets lighten toward white and negative
        /// ones darken toward black.
        /// </summary>
        private static List<double> GetDynamicVariations(Microsoft.Office.Core.MsoThemeColorSchemeIndex index, System.Windows.Media.Color baseColor)
        {
            var variations = new List<double> { 0.0 }; // 基本色

            switch (index)
            {
                // A white base stays white under any positive offset, so Light 1 gets only
                // negative offsets; Dark 1 mirrors this with only positive ones.
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight1:
                    // 背景1 (白ベース)
                    variations.AddRange(new[] { -0.05, -0.15, -0.25, -0.35, -0.50 });
                    break;
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark1:
                    // テキスト1 (黒ベース)
                    variations.AddRange(new[] { 0.50, 0.35, 0.25, 0.15, 0.05 });
                    break;
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight2:
                    // 背景2
                    variations.AddRange(new[] { -0.10, -0.25, -0.50, -0.75, -0.90 });
                    break;
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark2:
                    // テキスト2
                    variations.AddRange(new[] { 0.80, 0.60, 0.40, -0.25, -0.50 });
                    break;
                // GetBrightness is HSL lightness, (max + min) / 2 of the channels scaled to 0–1.
                // Orange (255, 192, 0) gives 0.5 and takes the lightening set, while (240, 240,
                // 200) gives about 0.86, which is above 0.8, and takes the darkening set.
                default:
                    // アクセント1-6 など。色が明るければ(>0.8)暗くする方向（負）、そうでなければ明るくする方向（正）を中心にする
                    if (System.Drawing.Color.FromArgb(baseColor.A, baseColor.R, baseColor.G, baseColor.B).GetBrightness() > 0.8f)
                    {
                        variations.AddRange(new[] { -0.10, -0.25, -0.50, -0.75, -0.90 });
                    }
                    else
                    {
                        variations.AddRange(new[] { 0.80, 0.60, 0.40, -0.25, -0.50 });
                    }
                    break;
            }

            return variations;
        }

        private static bool IsColorDark(System.Windows.Media.Color color)
        {
            // Uses the same HSL lightness with 0.5 as the cut-off; gray (128, 128, 128) gives
            // about 0.502 and so does not count as dark.
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetBrightness() < 0.5f;
        }

        private static string GetThemeColorDisplayName(Microsoft.Office.Core.MsoThemeColorSchemeIndex index)
        {
            switch (index)
            {
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight1: return "背景 1";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark1: return "テキスト 1";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight2: return "背景 2";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark2: return "テキスト 2";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent1: return "アクセント 1";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent2: return "アクセント 2";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent3: return "アクセント 3";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent4: return "アクセント 4";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent5: return "アクセント 5";
                case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent6: return "アクセント 6";
                // Any scheme index outside the ten listed falls back to the enum member's name.
                default: return index.ToString();
            }
        }

        /// <summary>
        /// Light slots map to the Background members and Dark slots to the Text members; any index
        /// without a case maps to msoThemeColorMixed.
        /// </summary>
        private static Microsoft.Office.Core.MsoThemeColorIndex GetThemeColorIndex(Microsoft.Office.Core.MsoThemeColorSchemeIndex schemeIndex)
        {
             // PowerPointでの「塗りつぶし色」として適用するためのインデックスマッピング
             switch (schemeIndex)
             {
                 // msoThemeLight1 は背景1(Background 1)
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight1: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorBackground1;
                 
                 // msoThemeDark1 は文字1(Text 1)
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark1:  return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorText1;
                 
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeLight2: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorBackground2;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeDark2:  return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorText2;
                 
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent1: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorAccent1;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent2: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorAccent2;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent3: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorAccent3;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent4: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorAccent4;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent5: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorAccent5;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeAccent6: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorAccent6;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeHyperlink: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorHyperlink;
                 case Microsoft.Office.Core.MsoThemeColorSchemeIndex.msoThemeFollowedHyperlink: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorFollowedHyperlink;
                 
                 default: return Microsoft.Office.Core.MsoThemeColorIndex.msoThemeColorMixed;
             }
        }

        /// <summary>
        /// ColorTranslator.FromOle reads the integer as 0x00BBGGRR, so 12611584 (0xC07000) becomes
        /// R 0, G 112, B 192; Color.FromRgb then makes the WPF color fully opaque.
        /// </summary>
        private static System.Windows.Media.Color ConvertOleColor(int oleColor)
        {
            // 色の変換: OLE BGRからWPF RGB
            var drawingColor = System.Drawing.ColorTranslator.FromOle(oleColor);
            return System.Windows.Media.Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B);
        }

        /// <summary>
        /// Offsets very close to zero, such as the 0.0 base entry, return the input unchanged.
        /// Positive offsets move each channel toward 255 by that fraction and negative ones scale
        /// it toward 0: (0, 112, 192) at +0.4 becomes (102, 169, 217), and at -0.25 becomes (0, 84,
        /// 144).
        /// </summary>
        private static System.Windows.Media.Color ApplyBrightness(System.Windows.Media.Color color, double brightness)
        {
            // ゼロに近い値は処理をスキップ
            if (Math.Abs(brightness) < 0.000000001) return color;

            double r = color.R;
            double g = color.G;
            double b = color.B;

            // For offsets between -1 and 1 every channel already stays within 0–255; the clamp
            // below covers larger offsets before the byte cast.
            if (brightness > 0)
            {
                r = r + (255 - r) * brightness;
                g = g + (255 - g) * brightness;
                b = b + (255 - b) * brightness;
            }
            else if (brightness < 0)
            {
                double factor = 1.0 + brightness;
                r = r * factor;
                g = g * factor;
                b = b * factor;
            }

            // 値を0-255に制限
            r = Math.Min(255, Math.Max(0, r));
            g = Math.Min(255, Math.Max(0, g));
            b = Math.Min(255, Math.Max(0, b));

            // Math.Round uses banker's rounding by default, so a channel of 84.5 becomes 84 and
            // 85.5 becomes 86.
            return System.Windows.Media.Color.FromRgb((byte)Math.Round(r), (byte)Math.Round(g), (byte)Math.Round(b));
        }
    }
}
