/*
 * These tests check the library's table helpers. They cover a CSV round-trip of awkward cells,
 * Excel import naming its columns from the header row, and GetFieldsContent on DataRow and
 * XmlElement. GetFieldsContent takes the first of several names that is present and falls back to
 * a default when nothing usable is found.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Bravevia.IMotion.Lib;
using Xunit;

namespace Bravevia.IMotion.Tests.Lib
{
    public class TableHelperTests
    {
        [Fact]
        public void CsvRoundTripKeepsQuotedCommasAndLineBreaks()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Text");
            table.Rows.Add("a", "1,2");
            // The cells cover an embedded quote pair with a line break, and a quote as the last
            // character, both of which the writer has to escape.
            table.Rows.Add("b", "say \"hi\"\nagain");
            table.Rows.Add("c", "5\"");
            string path = Path.GetTempFileName();

            CSVHelper.DataTableToCSV(path, table);
            var read = CSVHelper.CSVToDataTable(path);

            Assert.Equal(3, read.Rows.Count);
            Assert.Equal("1,2", read.Rows[0]["Text"]);
            Assert.Equal("say \"hi\"\nagain", read.Rows[1]["Text"]);
            Assert.Equal("5\"", read.Rows[2]["Text"]);
        }

        [Fact]
        public void ExcelImportNamesColumnsByTheirHeader()
        {
            var table = new DataTable("Sheet1");
            table.Columns.Add("Speed(mm/s)");
            table.Columns.Add("Name");
            table.Rows.Add("12", "a");
            // Appending the extension gives a different path from the temporary file the call
            // created.
            string path = Path.GetTempFileName() + ".xlsx";

            ExcelHelper.Export(path, table);
            var read = ExcelHelper.Import(path).Tables["Sheet1"];

            // The header "Speed(mm/s)" is read back as the column "Speed": the import drops the
            // bracketed part.
            Assert.Equal("12", read.Rows[0]["Speed"]);
            Assert.Equal("a", read.Rows[0]["Name"]);
        }

        [Fact]
        public void FieldsContentTakesTheFirstPresentColumnAndFallsBackToTheDefault()
        {
            var table = new DataTable();
            table.Columns.Add("MAX");
            table.Columns.Add("Sign");
            var row = table.Rows.Add("12", "x");

            // "MaxValue" is absent and "Max" matches "MAX" regardless of case, so the result is
            // 12.
            Assert.Equal(12L, row.GetFieldsContent<long>("MaxValue", "Max"));
            // The cell "x" does not convert to an int, so the default 1 is returned.
            Assert.Equal(1, row.GetFieldsContent(new[] { "Sign" }, 1));
            Assert.Equal(7, row.GetFieldsContent(new[] { "Missing" }, 7));
            Assert.Same(table.Columns["MAX"], DataTableHelper.GetDataColumn(table, "max"));
        }

        [Fact]
        public void XmlFieldsContentReadsTheFirstPresentElement()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<P><Assortment>3</Assortment><DataLength>bad</DataLength></P>");

            Assert.Equal(3, doc.DocumentElement.GetFieldsContent<int>("PrIndex", "Assortment"));
            // "bad" is not a byte, so the default 4 is returned.
            Assert.Equal((byte)4, XmlHelper.GetFieldsContent(doc.DocumentElement, new[] { "DataLength" }, (byte)4));
        }
    }
}
