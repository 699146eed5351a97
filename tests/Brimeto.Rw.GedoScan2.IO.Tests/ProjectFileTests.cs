/*
 * Tests for the project file helpers, each working on files in its own temporary folder that
 * Dispose deletes. They cover the project lock file, reading the custom profile CSV in the display
 * unit, saving a setting to a template and loading it back, parsing key=value wagon parameter
 * files and writing registered points to CSV. Each test writes its input file, runs one helper on
 * it and checks the values it reads back or the lines it writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.Wagon3D;
using Brimeto.Rw.GedoScan2.IO.Exceptions;
using Brimeto.Rw.GedoScan2.IO.Profiles;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Xunit;

namespace Brimeto.Rw.GedoScan2.IO.Tests
{
    public class ProjectFileTests : IDisposable
    {
        /// <summary>
        /// Every test class instance gets a new folder, so tests that use the same file names do
        /// not clash.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("gs2io").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ASecondLockOnAProjectIsRefusedUntilTheFirstIsReleased()
        {
            string file = Path.Combine(_dir, "project.lock");
            // The first lock creates the file and holds it until it is disposed.
            using (var first = new LockFile(file))
            {
                Assert.True(first.HasLock);
                // The second LockFile opens the same path while the first is still held; it does
                // not get the lock but reads the holder's ProcessID and UserName from the file.
                using var second = new LockFile(file);
                Assert.False(second.HasLock);
                Assert.Equal(first.ProcessID, second.ProcessID);
                // ThrowIfNotLocked reports who holds the lock through the exception's UserName.
                var ex = Assert.Throws<LockAcquisitionException>(() => second.ThrowIfNotLocked());
                Assert.Equal(first.UserName, ex.UserName);
            }

            // Disposing the lock holder deletes the file, so a later LockFile can get the lock
            // again.
            Assert.False(File.Exists(file));
            using var third = new LockFile(file);
            Assert.True(third.HasLock);
        }

        [Fact]
        public void CustomProfileRowsAreReadInTheLargeUnit()
        {
            string file = Path.Combine(_dir, "profiles.csv");
            // The line starting with "#" is not read as a row; the other rows hold station and
            // thickness in the display unit, here millimetres.
            File.WriteAllText(file, "# station;thickness\n1250;300\n2500;150\n");
            using var reader = new CustomProfileCsvStreamReader(file, new UnitDisplayStyle(Unit.Millimeter, 0));

            var rows = reader.ReadCsvItems().ToArray();

            // Values are turned from the display unit into metres: 1250 mm becomes station 1.25
            // and 300 mm becomes thickness 0.3.
            Assert.Equal(new[] { 1.25, 2.5 }, rows.Select(r => r.ToGlobalStation(null).Value));
            Assert.Equal(new[] { 0.3, 0.15 }, rows.Select(r => r.Thickness));
        }

        [Fact]
        public void CustomProfileRowWithAnUnknownColumnCountIsRejected()
        {
            string file = Path.Combine(_dir, "profiles.csv");
            // Three columns fit neither known row layout, so reading throws InvalidDataException;
            // ToArray forces the lazy reading inside the assertion.
            File.WriteAllText(file, "1;2;3\n");
            using var reader = new CustomProfileCsvStreamReader(file, new UnitDisplayStyle(Unit.Meter, 3));
            Assert.Throws<InvalidDataException>(() => reader.ReadCsvItems().ToArray());
        }

        [Fact]
        public void CustomProfileCollisionExportRowsGiveTheMidChainageAndTheLength()
        {
            string file = Path.Combine(_dir, "collisions.csv");
            // A six-column row holds a start and an end position; the read row sits at the middle,
            // (1000 + 1100) / 2 = 1050 mm = 1.05 m, and its thickness is the length, 1100 - 1000 =
            // 100 mm = 0.1 m.
            File.WriteAllText(file, "1000;250;40;1100;250;40\n");
            using var reader = new CustomProfileCsvStreamReader(file, new UnitDisplayStyle(Unit.Millimeter, 0));

            var row = Assert.Single(reader.ReadCsvItems());

            Assert.Equal(1.05, row.ToGlobalStation(null).Value, 9);
            Assert.Equal(0.1, row.Thickness, 9);
        }

        [Fact]
        public void ATemplateKeepsItsMeasurementDate()
        {
            string templates = Directory.CreateDirectory(Path.Combine(_dir, "templates")).FullName;
            string empty = Path.Combine(_dir, "dxf.otpl");
            // A minimal template of type Dxf with ID 0 and no values serves as the starting point
            // for the template that is saved.
            File.WriteAllText(empty, "<Template><TemplateID>0</TemplateID><ExportType>Dxf</ExportType><Values /></Template>");

            // The setting is written as a new template file in the templates folder, based on the
            // empty one.
            new TemplateHelper(empty).SaveSettingToTemplateFile(new DxfSetting { Description = "Line 7", MeasurementDate = new DateTime(2024, 3, 5) }, templates);

            // The saved template is looked up in the folder under ID 1 and its values are read
            // back into a DxfSetting.
            var setting = (DxfSetting)new TemplateHelper(TemplateHelper.GetTemplateFile(templates, 1)).GetSetting();
            Assert.Equal(new DateTime(2024, 3, 5), setting.MeasurementDate);
        }

        [Fact]
        public void WagonParametersAreReadFromKeyValueLines()
        {
            string file = Path.Combine(_dir, "coach.wagon3D");
            // Spaces around "=" are allowed, as the first line shows.
            File.WriteAllText(file, "BogieDistance = 17.5\nExcessLength=3.2\nBogieLength=2.5\n");

            var p = Wagon3DParameterService.Load(file);

            // The name comes from the file name without its extension, and the ExcessLength key is
            // read into Throw.
            Assert.Equal(("coach", 17.5, 3.2, 2.5), (p.Name, p.BogieDistance, p.Throw, p.BogieLength));
        }

        [Fact]
        public void WagonParametersWithoutBogieDistanceAreRejected()
        {
            string file = Path.Combine(_dir, "coach.wagon3D");
            // BogieDistance is required; a file without it is refused even though the other keys
            // are valid.
            File.WriteAllText(file, "ExcessLength=3.2\n");
            Assert.Throws<InvalidDataException>(() => Wagon3DParameterService.Load(file));
        }

        [Fact]
        public void RegisteredPointsAreWrittenUnderTheirHeader()
        {
            string file = Path.Combine(_dir, "points.csv");
            var style = new UnitDisplayStyle(Unit.Meter, 3);
            // The writer is closed at the end of the using block before the file is read, so
            // everything has been written to disk.
            using (var writer = new RegisteredPointsWriterWithMeasurements(file, style, style, ";", NumberFormatInfo.InvariantInfo, GlobalStationFormat.Default))
            {
                writer.Write("1", "MAST", new Point3D(1, 2, 3.5),
                    "T1", new Station(12.5), 0.1, 1.435, "Center",
                    new CoordinateOffset(2, 0.5), new CoordinateOffset(2, 0.5), new CoordinateOffset(1.2, 0.5), new CoordinateOffset(1.2, 0.5), 0.4, Side.Left);
            }

            var lines = File.ReadAllLines(file);
            // One header line and one data line, and both have the same number of fields.
            Assert.Equal(2, lines.Length);
            var header = lines[0].Split(';');
            var row = lines[1].Split(';');
            Assert.Equal(header.Length, row.Length);
            // Columns are found by their header text, so the check does not depend on column
            // order; Z 3.5 is written with the three decimals of the metre style.
            Assert.Equal("3.500", row[Array.IndexOf(header, "Z [m]")]);
            Assert.Equal("1.435", row[Array.IndexOf(header, "Gauge [m]")]);
            // The side of the point is the last column.
            Assert.Equal("Left", row[^1]);
        }
    }
}
