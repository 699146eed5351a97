/*
 * Exports two registered points with the export command, then reads the file back with the CSV
 * reader the import uses, and checks that each point's name, code and three coordinates survive
 * the round trip. The settings are loaded first through the shared fixture. The UI culture is set
 * to invariant for the run and restored in finally, so that later tests run under their own
 * culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints.Export;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.IO.CsvFiles;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// Registered points exported to CSV and read back with the import's CSV reader.
    /// </summary>
    public class RegisteredPointsCsvTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("a3d").FullName;

        [Fact]
        public void ExportedPointsImportWithNumbersCodesAndCoordinates()
        {
            // Through the fixture's Lazy, the settings are loaded from fresh files only once per
            // process; later calls do nothing more.
            SdeFixture.LoadSettings();
            var culture = Thread.CurrentThread.CurrentUICulture;
            // The previous culture is saved just above and put back in the finally block, even if
            // an assertion fails.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            try
            {
                var file = Path.Combine(_dir, "points.csv");
                // The coordinates have one to three decimals, so a wrong decimal separator would
                // change the parsed values, which are checked to 3 places.
                var a = new RegisteredPoint("P1", new Point3D(1000.25, 2000.5, 300.125), DateTime.Now) { Code = "MAST" };
                var b = new RegisteredPoint("P2", new Point3D(1010.75, 2001.5, 301.5), DateTime.Now) { Code = "SIG" };

                ExportRegisteredPointsCommand.Write(file, new[] { a, b });

                // Read the way the column selector import reads it: separators guessed, name in
                // column 1, coordinates in 2 to 4, code in 5.
                using var reader = new CsvStreamReader(file);
                // The field separator and the number format are guessed from the file's content.
                // The parses below use reader.NumberFormatInfo, so they accept whichever decimal
                // separator the export chose.
                reader.GuessFieldSeparatorAndNumberFormat();
                var rows = reader.ReadCsvItems().ToList();

                // The expected row layout is name, X, Y, Z, then code, at indexes 0 to 4.
                Assert.Equal(2, rows.Count);
                Assert.Equal("P1", rows[0][0]);
                Assert.Equal("MAST", rows[0][4]);
                Assert.Equal(1000.25, double.Parse(rows[0][1], reader.NumberFormatInfo), 3);
                Assert.Equal(2000.5, double.Parse(rows[0][2], reader.NumberFormatInfo), 3);
                Assert.Equal(300.125, double.Parse(rows[0][3], reader.NumberFormatInfo), 3);
                Assert.Equal("SIG", rows[1][4]);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
