/*
 * Tests for the logger and CSV helpers. The logger writes to `AppDataFolderPath` plus the
 * organization, `\Logger\` and the file name, and it rejects names without a leading backslash.
 * The CSV test round-trips quoted and null fields, reads an empty file, and rejects a ragged one.
 */
using System;
using System.Data;
using System.IO;
using Xunit;
using static TitleBlock.Tests.ProjectFileTests;

namespace TitleBlock.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void LoggerAppendsLinesAndNeedsBackslashedNames()
        {
            // A random suffix keeps each run in its own folder, which is deleted afterwards.
            var organization = @"\TitleBlockTests" + Path.GetRandomFileName();
            var logger = new ApplicationLogger(@"\test.log", organization);
            logger.WriteLine("one");
            logger.WriteLine("two");
            var folder = logger.AppDataFolderPath + organization;
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(folder + @"\Logger\test.log"));
            Directory.Delete(folder, true);

            Assert.Throws<ArgumentException>(() => new ApplicationLogger("test.log", organization));
            Assert.Throws<ArgumentException>(() => new ApplicationLogger(@"\test.log", "TitleBlockTests"));
        }

        [Fact]
        public void CsvFilesRoundTripQuotedFields()
        {
            var table = new DataTable();
            table.Columns.Add("Title");
            table.Columns.Add("Note");
            // The title holds a comma and quotes; the null note is expected back as `DBNull`.
            table.Rows.Add("Plan, \"North\"", null);
            var path = TempPath(".csv");

            CSVUtilities.ToCSV(table, path);
            var read = CSVUtilities.FromCSVFile(path);

            Assert.Equal("Plan, \"North\"", read.Rows[0]["Title"]);
            Assert.Equal(DBNull.Value, read.Rows[0]["Note"]);

            File.WriteAllText(path, "");
            // An empty file yields a table with no columns.
            Assert.Empty(CSVUtilities.FromCSVFile(path).Columns);
            // The row "b,c" has two fields against a single header, so reading must fail.
            File.WriteAllText(path, "Title\na\nb,c\nd\n");
            Assert.ThrowsAny<ArgumentException>(() => CSVUtilities.FromCSVFile(path));
        }
    }
}
