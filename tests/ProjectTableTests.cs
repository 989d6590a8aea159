/*
 * Tests of ProjectTable's round trip through a System.Data.DataTable as the grid edits it, of row
 * removal, and of CsvExtraction parsing an extraction's lines. Their expectations set the rules.
 * Columns and rows added in the grid are added to the table, and null or DBNull cells become empty
 * strings. A grid with fewer columns, a renamed column or fewer rows is refused with a plain
 * Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TitleBlock.Project;
using TitleBlock.Project.Transitionary;
using Xunit;
using static TitleBlock.Tests.ProjectFileTests;

namespace TitleBlock.Tests
{
    /// <summary>The grid's tables and the extraction's CSV lines.</summary>
    public class ProjectTableTests
    {
        [Fact]
        public void GridEditsRoundTripIntoTheTable()
        {
            var table = Table("a.dgn", "b.dgn");
            // One column per field, named after it, and one row per value index.
            var grid = table.ToDataTable();
            Assert.Equal("b.dgn", grid.Rows[1]["File"]);

            grid.Columns.Add("Title");
            // A complete new row and one whose ElementId is null, both with a value in the column
            // added above.
            grid.Rows.Add("c.dgn", "3", "T");
            grid.Rows.Add("d.dgn", null, "U");
            grid.Rows[0]["ElementId"] = DBNull.Value;
            table.UpdateFromDataTable(grid);

            Assert.Equal(new[] { "File", "ElementId", "Title" }, table.Fields.Select(f => f.Name));
            Assert.Equal(new[] { "a.dgn", "b.dgn", "c.dgn", "d.dgn" }, table.Fields[0].Values);
            // Traced per row: a's DBNull gives "", b keeps "2", c has "3", and d's null gives "".
            // Rows a and b had no Title, so they get "".
            Assert.Equal(new[] { "", "2", "3", "" }, table.Fields[1].Values);
            Assert.Equal(new[] { "", "", "T", "U" }, table.Fields[2].Values);
        }

        [Fact]
        public void UpdateRefusesFewerColumnsARenamedColumnOrFewerRows()
        {
            var table = Table("a.dgn", "b.dgn");
            var fewerColumns = table.ToDataTable();
            fewerColumns.Columns.RemoveAt(1);
            var renamed = table.ToDataTable();
            renamed.Columns[1].ColumnName = "Id";
            var fewerRows = table.ToDataTable();
            fewerRows.Rows.RemoveAt(1);

            // Each case is caught by the start of its message.
            Assert.StartsWith("Data table has less fields", Assert.Throws<Exception>(() => table.UpdateFromDataTable(fewerColumns)).Message);
            Assert.StartsWith("Field name mismatch", Assert.Throws<Exception>(() => table.UpdateFromDataTable(renamed)).Message);
            Assert.StartsWith("Data table has less rows", Assert.Throws<Exception>(() => table.UpdateFromDataTable(fewerRows)).Message);
        }

        [Fact]
        public void DeleteRowRemovesTheRowOfTheFileAndElement()
        {
            var table = Table("a.dgn", "b.dgn");
            // Both rows now share element id 1, so a match needs the file as well: a.dgn with 9
            // and c.dgn with 1 find nothing, and only b.dgn with 1 removes a row.
            table.Fields[1].Values[1] = "1";
            Assert.False(table.RemoveRowFromProjectTable("a.dgn", "9"));
            Assert.False(table.RemoveRowFromProjectTable("c.dgn", "1"));
            Assert.True(table.RemoveRowFromProjectTable("b.dgn", "1"));
            Assert.Equal(new[] { "a.dgn" }, table.Fields[0].Values);
            Assert.Equal(new[] { "1" }, table.Fields[1].Values);
        }

        [Fact]
        public void ExtractionLinesBecomeFieldsAndRows()
        {
            // Header names are trimmed (" Model" becomes "Model"). Quotes are removed, a quoted
            // comma stays inside its cell, and a doubled quote becomes one. In "b.dgn, " the blank
            // cell and the missing last cell both become null.
            var csv = CsvExtraction.ExtractFromCsvLines(new List<string> { "File, Model,Title", "\"a.dgn\",Default,\"T 1\"", "b.dgn, ", "\"c, d.dgn\",Default,\"T, \"\"2\"\"\"" });
            Assert.Equal(new[] { "File", "Model", "Title" }, csv.Fields);
            Assert.Equal(new[] { "a.dgn", "Default", "T 1" }, csv.Rows[0]);
            Assert.Equal(new[] { "b.dgn", null, null }, csv.Rows[1]);
            Assert.Equal(new[] { "c, d.dgn", "Default", "T, \"2\"" }, csv.Rows[2]);

            // Repeated field names and rows wider than the header are refused with these exact
            // messages.
            Assert.Equal("Duplicate field", Assert.Throws<Exception>(() => CsvExtraction.ExtractFromCsvLines(new List<string> { "File,File" })).Message);
            Assert.Equal("Row has more columns than there are fields",
                Assert.Throws<Exception>(() => CsvExtraction.ExtractFromCsvLines(new List<string> { "File,Model", "a,b,c" })).Message);
        }
    }
}
