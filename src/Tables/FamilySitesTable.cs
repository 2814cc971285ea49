/*
 * Loads the family-sites table from an embedded resource, one entry per row, keyed by the integer
 * in the first column.
 */
using System;
using System.Linq;

namespace Launcher.Tables
{
    [Serializable]
    public class FamilySitesTable : TableBase<FamilySitesTable, int, FamilySitesDesc>
    {
        public FamilySitesTable()
            : base(GetManifestStream("LauncherFamilySitesTable.csv"))
        {
        }

        protected override (int, FamilySitesDesc) ReadLine(string[] words)
        {
            int Key = int.Parse(words[0]);

            // Column 4 holds comma-separated codes, each trimmed, so "ko, en" becomes ["ko",
            // "en"].
            var Value = new FamilySitesDesc()
            {
                Description = words[1],
                ImageUrl = words[2],
                WebUrlKey = words[3],
                IsoLanguageCode = words[4]
                    .Split(',')
                    .Select(code => code.Trim())
                    .ToArray()
            };
            return (Key, Value);
        }
    }
}
