using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// ユーザー設定を保持し、%AppData%\WelbeLix\settings.xml に XML で保存・読込するクラス
    /// </summary>
    public class SettingsManager
    {
        private const string SettingsFileName = "settings.xml";

        /// <summary>既定値の cm を pt に換算する係数（72 / 2.54）</summary>
        internal const float PointsPerCm = 28.3465f;

        private static SettingsManager _instance;

        /// <summary>
        /// 初回アクセス時に設定ファイルから読み込みます。ファイルが無い・読めない場合は初期値です。
        /// </summary>
        public static SettingsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = LoadFromDisk();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The entry at ActiveBodyRangeIndex, or the first entry when the index is out of range.
        /// </summary>
        public static BodyRangeEntry ActiveBodyRange
        {
            get
            {
                var list = Instance.BodyRanges;
                int i = Instance.ActiveBodyRangeIndex;
                return (i >= 0 && i < list.Count) ? list[i] : list[0];
            }
        }

        /// <summary>
        /// The entry at ActiveMarginIndex, or the first entry when the index is out of range.
        /// </summary>
        public static MarginEntry ActiveMargin
        {
            get
            {
                var list = Instance.Margins;
                int i = Instance.ActiveMarginIndex;
                return (i >= 0 && i < list.Count) ? list[i] : list[0];
            }
        }

        /// <summary>
        /// 設定ファイルを読み直します。保存していない変更は破棄されます。
        /// </summary>
        public static void Load()
        {
            _instance = LoadFromDisk();
        }

        /// <summary>
        /// 現在の設定を設定ファイルに書き込みます。
        /// </summary>
        public static void Save()
        {
            string p = GetSettingsPath();
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            // Serialized in memory first, so a failure does not leave a half-written file.
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(typeof(SettingsManager)).Serialize(ms, Instance);
                File.WriteAllBytes(p, ms.ToArray());
            }
        }

        private static string GetSettingsPath()
        {
            string f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelbeLix");
            return Path.Combine(f, SettingsFileName);
        }

        private static SettingsManager LoadFromDisk()
        {
            SettingsManager s = null;
            try
            {
                string p = GetSettingsPath();
                if (File.Exists(p))
                {
                    using (var fs = File.OpenRead(p))
                    {
                        s = (SettingsManager)new XmlSerializer(typeof(SettingsManager)).Deserialize(fs);
                    }
                }
            }
            catch { s = null; }

            if (s == null) s = new SettingsManager();

            // XmlSerializer adds a file's list items to the list the property already holds, so
            // the one default entry is added here, after reading, and only when none was read.
            if (s.BodyRanges == null) s.BodyRanges = new List<BodyRangeEntry>();
            if (s.BodyRanges.Count == 0) s.BodyRanges.Add(new BodyRangeEntry());
            if (s.Margins == null) s.Margins = new List<MarginEntry>();
            if (s.Margins.Count == 0) s.Margins.Add(new MarginEntry());
            return s;
        }

        // 挿入オブジェクト
        public ShaftSettings Shaft { get; set; } = new ShaftSettings();
        public DashedLineSettings DashedLine { get; set; } = new DashedLineSettings();
        public StickyNoteSettings StickyNote { get; set; } = new StickyNoteSettings();
        public ChartSettings Chart { get; set; } = new ChartSettings();
        public TakeAwaySettings TakeAway { get; set; } = new TakeAwaySettings();
        public HarveyBallSettings HarveyBall { get; set; } = new HarveyBallSettings();

        /// <summary>
        /// Indexed 1 to 9 by indent level; element 0 is unused.
        /// </summary>
        public BulletSettings[] Bullets { get; set; } = Enumerable.Range(0, 10).Select(i => new BulletSettings()).ToArray();

        // ボディ範囲・余白（一覧は読込後に 1 件以上にそろえる）
        public List<BodyRangeEntry> BodyRanges { get; set; } = new List<BodyRangeEntry>();
        public int ActiveBodyRangeIndex { get; set; } = 0;
        public List<MarginEntry> Margins { get; set; } = new List<MarginEntry>();
        public int ActiveMarginIndex { get; set; } = 0;

        // カラーパレット
        public List<int> CustomColors { get; set; } = new List<int>();
        public List<string> ColorGroupOrder { get; set; } = new List<string>();

        public List<ShortcutSetting> Shortcuts { get; set; } = new List<ShortcutSetting>();

        // 基準オブジェクト
        public bool ReferenceObject_FirstSelected { get; set; } = true;
        public bool ReferenceObject_LastSelected { get; set; } = false;

        // オブジェクト位置
        public bool ObjectPosition_Left { get; set; } = true;
        public bool ObjectPosition_Center { get; set; } = false;
        public bool ObjectPosition_Right { get; set; } = false;
        public bool ObjectPosition_Top { get; set; } = true;
        public bool ObjectPosition_Middle { get; set; } = false;
        public bool ObjectPosition_Bottom { get; set; } = false;

        /// <summary>コピーした位置（pt）</summary>
        public double ReferencePosition_Left { get; set; } = 0;
        public double ReferencePosition_Top { get; set; } = 0;

        // お気に入りフォント
        public string FavoriteFont_Japanese { get; set; } = "";
        public string FavoriteFont_English { get; set; } = "";

        // 連番
        public bool SerialNumber_Order_LeftTop { get; set; } = true;
        public bool SerialNumber_Order_Selection { get; set; } = false;
        public bool SerialNumber_Style_FillIn { get; set; } = true;
        public bool SerialNumber_Style_Replace { get; set; } = false;

        public string SkippedVersion { get; set; } = "";
    }
}
