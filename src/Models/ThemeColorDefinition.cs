/*
 * Holds theme color columns, each an index with its list of brightness levels. The columns are
 * stored as a list, which XML serialization writes, and are exposed as a dictionary keyed by
 * index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace WelbeLix.VSTO.Models
{
    public class ThemeColorColumn
    {
        public int Index { get; set; }
        public List<double> BrightnessLevels { get; set; } = new List<double>();
    }

    public class ThemeColorDefinition
    {
        [XmlIgnore]
        public Dictionary<int, ThemeColorColumn> Columns
        {
            // The getter builds a new dictionary on each read, so edits to that dictionary are not
            // kept. Duplicate Index values make ToDictionary throw. The setter overwrites each
            // column's Index with its key, then sorts by index.
            get { return ColumnList.ToDictionary(c => c.Index, c => c); }
            set
            {
                ColumnList = value
                    .Select(kv =>
                    {
                        kv.Value.Index = kv.Key;
                        return kv.Value;
                    })
                    .OrderBy(c => c.Index)
                    .ToList();
            }
        }

        public List<ThemeColorColumn> ColumnList { get; set; } = new List<ThemeColorColumn>();
    }
}
