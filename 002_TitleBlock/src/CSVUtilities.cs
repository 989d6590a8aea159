using System;
using System.Data;
using Microsoft.VisualBasic.FileIO;
using System.Text;
using System.IO;
using System.Linq;

namespace TitleBlock
{
    public static class CSVUtilities
    {
        /// <summary>
        /// USES TextFieldParser matching up to  System.Data.DataTable
        /// </summary>
        public static DataTable FromCSVFile(string csvfilespec)
        {
            DataTable csvData = new DataTable();
            try
            {
                //Create the TextFieldParser and specify that the fields are separated with commas.
                using (TextFieldParser csvParser = new TextFieldParser(csvfilespec))
                {
                    csvParser.SetDelimiters(new string[] { "," });
                    csvParser.HasFieldsEnclosedInQuotes = true;

                    // Add columns to DataTable from first row; an empty file has none
                    foreach (string columnName in csvParser.ReadFields() ?? new string[0])
                    {
                        DataColumn datacolumn = new DataColumn(columnName);
                        datacolumn.AllowDBNull = true;
                        csvData.Columns.Add(datacolumn);
                    }

                    while (!csvParser.EndOfData)
                    {
                        string[] fieldData = csvParser.ReadFields();
                        //Making empty value as null
                        for (int i = 0; i < fieldData.Length; i++)
                        {
                            if (fieldData[i] == "")
                            {
                                fieldData[i] = null;
                            }
                        }
                        // Throws if a row has more fields than there are columns; the exception
                        // is logged and passed on, so no partial table is returned.
                        csvData.Rows.Add(fieldData);
                    }
                }
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
                throw;
            }
            return csvData;
        }

        /// <summary>
        /// Splits one line at the commas outside quotes: "a, b",c gives a, b and c, and a doubled
        /// quote within quotes stands for one quote. A blank line gives itself as its one value.
        /// </summary>
        public static string[] SplitLine(string line)
        {
            using (TextFieldParser lineParser = new TextFieldParser(new StringReader(line)))
            {
                lineParser.SetDelimiters(new string[] { "," });
                lineParser.HasFieldsEnclosedInQuotes = true;
                lineParser.TrimWhiteSpace = false;
                return lineParser.ReadFields() ?? new string[] { line };
            }
        }

        /// <summary>
        /// Quotes a value for a line that SplitLine reads, doubling its quotes: a"b becomes "a""b".
        /// </summary>
        public static string QuoteValue(string value)
        {
            return "\"" + value?.Replace("\"", "\"\"") + "\"";
        }

/// <summary>
/// C# Read & Write to CSV File Example Using DataTable
/// to csv from http://csharpexamples.com/c-read-write-csv-file-using-datatable/
/// </summary>
        public static void ToCSV(DataTable dtCSV, string csvfilespec)
        {
            try
            {
                // An empty table writes no file at all, not even the header.
                if (dtCSV != null && dtCSV.Rows.Count > 0)
                {
                    var sb = new StringBuilder();

                    var headers = dtCSV.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
                    // Headers are written unquoted, so a comma inside a column name would shift
                    // the columns.
                    sb.AppendLine(string.Join(",", headers));

                    foreach (DataRow row in dtCSV.Rows)
                    {
                        // Each field is quoted and inner quotes are doubled: a"b becomes "a""b".
                        // DBNull is written as "".
                        var fields = row.ItemArray.Select(field => QuoteValue(field.ToString()));
                        sb.AppendLine(string.Join(",", fields));
                    }

                    File.WriteAllText(csvfilespec, sb.ToString());
                }
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
                throw;
            }
        }
    }
}
