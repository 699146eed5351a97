/*
 * Writes two sections through LorralorExport to a temporary file and checks each line and column
 * of the result. Section fills every metadata field with the same values, so only the chainage and
 * the offsets differ between the two sections.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Xunit;

namespace ValraVan.PriviRio.Tests
{
    public class LorralorExportTests
    {
        private static PriviRioData Section(double chainage, params CoordinateOffset[] offsets)
        {
            var data = new PriviRioData(offsets);
            data.Metadata.TrackSectionId = 12;
            data.Metadata.Section = 3;
            data.Metadata.TrackNumber = 1;
            data.Metadata.Chainage = chainage;
            data.Metadata.Issuer = "GEDO";
            data.Metadata.Date = new DateTime(2024, 5, 17);
            data.Metadata.Code = 4;
            data.Metadata.Comment = "perron";
            return data;
        }

        [Fact]
        public void ElronorFileHoldsEachSectionsHeaderAndOffsetsInTheirColumns()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

            // Both sections go into a single Write call, so the separator lines between them come
            // from the export.
            new LorralorExport(file).Write(new[]
            {
                Section(12345.6, new CoordinateOffset(2.5, 0.25), new CoordinateOffset(-2.5, 1.1)),
                Section(12400.0, new CoordinateOffset(3.0, -1.0)),
            });

            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            // header, preamble twice, offsets (whole millimetres), postamble between the sections
            Assert.Equal(10, lines.Length);
            // IDs are zero-padded to three digits, and chainage 12345.6 m is written in km with
            // three decimals: 12.3456 rounds to 12.346.
            Assert.StartsWith("012 003 001  12.346 GEDO  17/05/2024 004 perron", lines[0]);
            // The header line is padded to 297 characters.
            Assert.Equal(297, lines[0].Length);
            // Offsets are in whole millimetres, six wide with one space between: 2.5 becomes 2500,
            // 0.25 becomes 250, -2.5 becomes -2500 and 1.1 becomes 1100.
            Assert.Equal(new[] { "     0      0", "     0      0", "  2500    250", " -2500   1100", "-99999 -99999" }, lines.Skip(1).Take(5));
            Assert.StartsWith("012 003 001  12.400 ", lines[6]);
            // 3.0 becomes 3000 and -1.0 becomes -1000.
            Assert.Equal(new[] { "     0      0", "     0      0", "  3000  -1000" }, lines.Skip(7));
        }
    }
}
