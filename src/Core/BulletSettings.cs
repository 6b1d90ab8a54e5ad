/*
 * Records one indent level's paragraph and bullet format as plain values that XmlSerializer can
 * write, with Flag marking whether the level has been recorded at all.
 */
namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// 1 インデント分の記録済みビュレット情報。列挙値は int で保持します。
    /// </summary>
    public class BulletSettings
    {
        /// <summary>記録済みかどうか</summary>
        public bool Flag { get; set; } = false;
        public int IndentLevel { get; set; } = 0;
        /// <summary>
        /// The _Value properties hold an enumeration value as a plain int, and the code that
        /// applies the settings converts it back to the enumeration.
        /// </summary>
        public int Alignment_Value { get; set; } = 0;
        public float FirstLineIndent { get; set; } = 0;
        public int HangingPunctuation_Value { get; set; } = 0;
        public float LeftIndent { get; set; } = 0;
        public int BulletVisible_Value { get; set; } = 0;
        public int BulletType_Value { get; set; } = 0;
        public float BulletRelativeSize { get; set; } = 0;
        public string BulletFontName { get; set; } = "";
        public string BulletFontNameAscii { get; set; } = "";
        public string BulletFontNameFarEast { get; set; } = "";
        public string BulletFontNameOther { get; set; } = "";
        public string BulletFontNameComplexScript { get; set; } = "";
        public int BulletStyle_Value { get; set; } = 0;
        public int BulletStartValue { get; set; } = 0;
        /// <summary>
        /// SettingsManager keeps ten of these in Bullets, one for each indent level from 1 to 9,
        /// with element 0 unused.
        /// </summary>
        public int BulletCharacter { get; set; } = 0;
    }
}
