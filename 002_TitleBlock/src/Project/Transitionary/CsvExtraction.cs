/*
 * Parses CSV lines already in memory into a header list and rows. It applies the same rules as the
 * legacy project CSV loader, but returns them in a CsvExtractionResult instead of keeping state.
 * The first line gives trimmed, non-empty, distinct field names, and each later line becomes a row
 * padded with null to the field count. A bad header or an over-wide row throws out of
 * ExtractFromCsvLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TitleBlock.Project.Transitionary
{
    public class CsvExtraction
    {
        /// <summary>
        /// Blank lines are not removed here: an empty first line throws the whitespace-field error,
        /// and a blank later line is parsed as a row.
        /// </summary>
        public static CsvExtractionResult ExtractFromCsvLines(List<string> csvLines)
        {
            CsvExtractionResult csv = new CsvExtractionResult();
            SetFields(csv, csvLines);
            SetRows(csv, csvLines);
            return csv;
        }

        private static void SetFields(CsvExtractionResult csv, List<string> lineList)
        {
            csv.Fields.Clear();
            if (lineList.Count == 0) { return; }

            string[] fields = lineList[0].Split(',');

            if (fields.Length == 0) { throw new Exception("Empty CSV fields"); }

            for (int i = 0; i < fields.Length; ++i)
            {
                fields[i] = fields[i].Trim();
                if (string.IsNullOrWhiteSpace(fields[i])) { throw new Exception("Null, empty, or whitespace field"); }
            }

            if (fields.GroupBy(v => v).Any(g => g.Count() > 1)) { throw new Exception("Duplicate field"); }

            csv.Fields = fields.ToList();
        }

        private static void SetRows(CsvExtractionResult csv, List<string> lineList)
        {
            csv.Rows.Clear();
            if (lineList.Count == 1) { return; }

            // Index starts at 1 to skip the field row
            for (int i = 1; i < lineList.Count; ++i)
            {
                List<string> row = new List<string>();
                string[] values = CSVUtilities.SplitLine(lineList[i]);

                // Width is checked against the header parsed just before, which is why SetFields
                // must run first.
                if (values.Length > csv.Fields.Count) { throw new Exception("Row has more columns than there are fields"); }

                foreach (string value in values)
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        row.Add(null);
                        continue;
                    }

                    string newStr = value;
                    // Matching outer quote pairs are stripped repeatedly, so ""x"" becomes x,
                    // while a lone quote character is kept.
                    while (newStr.Length > 1 && newStr.First() == '"' && newStr.Last() == '"')
                    {
                        newStr = newStr.Remove(0, 1);
                        newStr = newStr.Remove(newStr.Length - 1, 1);
                    }
                    row.Add(string.IsNullOrWhiteSpace(newStr) ? null : newStr);
                }

                while (row.Count < csv.Fields.Count) row.Add(null);
                csv.Rows.Add(row);
            }
        }

        public class CsvExtractionResult
        {
            public List<string> Fields = new List<string>();
            public List<List<string>> Rows = new List<List<string>>();
        }
    }
}
