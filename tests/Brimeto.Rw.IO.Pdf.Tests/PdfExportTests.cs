/*
 * Exercises the PDF export base class through small subclasses that build their pages in the
 * constructor. The tests check the saved file's raw bytes, the computed table layout, how blank
 * cells are stored, and that the report images are embedded resources. TwoPageExport is shared by
 * the save test and the column-size test, so changing its content affects both.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Brimeto.Rw.IO.Pdf;
using Brimeto.Rw.IO.Pdf.PdfObjects;
using Brimeto.Rw.IO.Pdf.Resources;
using Xunit;

namespace Brimeto.Rw.IO.Pdf.Tests
{
    public class PdfExportTests
    {
        /// <summary>
        /// Builds a two-page report in its constructor: a bold heading and a two-by-two table on
        /// the first page, and plain text on the second. It keeps the table so the tests can
        /// inspect its computed sizes.
        /// </summary>
        private sealed class TwoPageExport : PdfExportBase
        {
            public PdfTable Table;

            public TwoPageExport()
            {
                Title = "Calibration Report";
                Creator = "tests";
                AddPage();
                AddText("Scanner calibration", 50, PageHeight - 50, font: new PdfFont("Arial", 10, true));
                var font = new PdfFont();
                // The last argument gives per-column minimum widths. 0 lets the first column size
                // to its text, while 100 is expected to win over the short second-column text, as
                // the sizing test asserts. The lower-right cell is null on purpose.
                Table = AddTable(new[,]
                {
                    { new PdfTableCell("Offset X", font), new PdfTableCell("0.002 m", font) },
                    { new PdfTableCell("Roll", font), null }
                }, 50, PageHeight - 80, 1, new double[] { 0, 100 });
                AddPage();
                AddText("Page 2", 50, PageHeight - 50);
            }
        }

        [Fact]
        public void Save_WritesPdfWithItsPagesAndText()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            try
            {
                new TwoPageExport().Save(file);

                // Latin1 maps every byte to one char, so binary stream content cannot break the
                // text searches.
                var text = Encoding.Latin1.GetString(File.ReadAllBytes(file));
                Assert.StartsWith("%PDF", text);
                // The \b stops the pattern from matching the /Type /Pages tree node, so only the
                // two page objects are counted.
                Assert.Equal(2, Regex.Matches(text, @"/Type\s*/Page\b").Count);
                Assert.Contains("Calibration Report", text);
                Assert.Contains("%%EOF", text);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Table_SizesColumnsToCellsAndMinimums()
        {
            var table = new TwoPageExport().Table;

            Assert.Equal(2, table.Rows);
            Assert.True(table.ColumnWidths[0] > 2);
            Assert.Equal(100, table.ColumnWidths[1]);
            // Row 1 holds only a label and a null cell, yet it still needs a height above 2.
            Assert.True(table.RowHeights[1] > 2);
        }

        private sealed class EmptyCellsExport : PdfExportBase
        {
            public PdfTable Table;

            public EmptyCellsExport()
            {
                AddPage();
                var font = new PdfFont();
                Table = AddTable(new[,]
                {
                    { new PdfTableCell("Offset X", font), new PdfTableCell("", font) },
                    { new PdfTableCell(null, font), new PdfTableCell(" ", font) }
                }, 50, PageHeight - 80);
            }
        }

        [Fact]
        public void Table_LeavesCellsWithoutTextBlank()
        {
            var table = new EmptyCellsExport().Table;

            // An empty string, a null text and a whitespace-only text all leave the cell slot
            // null, while a real label gets a content object.
            Assert.NotNull(table.Content[0, 0]);
            Assert.Null(table.Content[0, 1]);
            Assert.Null(table.Content[1, 0]);
            Assert.Null(table.Content[1, 1]);
        }

        [Fact]
        public void ReportImages_AreEmbeddedUnderTheNamesTheReportLoads()
        {
            var names = typeof(EmbeddedResources).Assembly.GetManifestResourceNames();

            foreach (var file in new[] { "BrimetoTaglineFooter.png", "CalibrationSetupRequirementsMetric.png", "CalibrationSetupRequirementsFeet.png" })
            {
                // Each image must sit under the Resources prefix; renaming or moving a file
                // changes the name the report has to load.
                Assert.Contains("Brimeto.Rw.IO.Pdf.Resources." + file, names);
            }
        }
    }
}
