// Stands in for the maker's in-house sheet library (MIVEFEN.GoogleDriveAccess): instead of online
// sheets it reads local tab-separated sheets from Resources (first line the column headers).
using System.Collections.Generic;
using UnityEngine;

namespace MIVEFEN.GoogleDriveAccess
{
    public class TSVData
    {
        /// <summary>One sheet line: column header to cell text.</summary>
        public class Row : Dictionary<string, string>
        {
        }

        public readonly List<Row> rows = new List<Row>();

        public TSVData(string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            string[] headers = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                {
                    continue;
                }
                string[] cells = lines[i].Split('\t');
                var row = new Row();
                for (int c = 0; c < headers.Length; c++)
                {
                    row[headers[c]] = c < cells.Length ? cells[c] : "";
                }
                rows.Add(row);
            }
        }

        /// <summary>Reads the sheet Resources/&lt;path&gt;; null when there is none.</summary>
        public static TSVData Load(string path)
        {
            TextAsset sheet = Resources.Load<TextAsset>(path);
            return sheet != null ? new TSVData(sheet.text) : null;
        }
    }
}
