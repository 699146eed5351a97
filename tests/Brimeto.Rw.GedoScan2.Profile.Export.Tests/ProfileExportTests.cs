/*
 * Tests each profile export (ElroNor, DXF, WinLue, ClearRoute) by running its helper on a single
 * export entry and checking the file it writes. The constructor creates a fresh ScanOfficeDatabase
 * with one profile entry and a straight test track, and SaveGroupWithOutline then saves the
 * export's setting, a group of the right type, the entry and a three-point "Outline" polyline. The
 * exports load the setting and outline through the entry's ID, so the entry must be saved before
 * ExportSingleFile runs. Files go into the test folder, and the tests find them by name pattern
 * because several names carry a timestamp.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Profile.Export.Dxf;
using Brimeto.Rw.GedoScan2.Profile.Export.WinLue;
using Brimeto.Rw.GedoScan2.Profile.Export.ElroNor;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Profile.Export.Tests
{
    /// <summary>
    /// Each export writes its file from one section profile kept in a fresh project database: an
    /// outline annotation of three points on a straight track at chainage 1000 to 1200.
    /// </summary>
    public class ProfileExportTests : IDisposable
    {
        private readonly string _directory;
        private readonly ExportEntry _entry;
        private readonly ScanSection _section;

        public ProfileExportTests()
        {
            // Each test instance gets its own folder, and the database lives in its 4_Database
            // subfolder.
            _directory = Path.Combine(Path.GetTempPath(), "gs2export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_directory, "4_Database"));
            ScanOfficeDatabase.SetDatabasePath(Path.Combine(_directory, "4_Database", "GedoScanOffice2.db"));
            ScanOfficeDatabase.MigrateDatabase();

            var profile = new ProfileEntry { SectionFile = "s.sec", ProfileGroupID = ScanOfficeDatabase.GetStandardGroup().ProfileGroupID };
            ScanOfficeDatabase.SaveProfileEntry(profile);
            // The entry gets its ExportGroupID and ExportEntryID only when SaveGroupWithOutline
            // saves it.
            _entry = new ExportEntry { ProfileEntryID = profile.ProfileEntryID };

            // Straight level track along Y with chainage 1000 to 1200, so the section at 50 lies
            // at chainage 1050.
            var data = Enumerable.Range(0, 41).Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left)).ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            _section = new ScanSection("a3d", new BSplineTrack(local, chainage), 50, 0.05, Array.Empty<BSplineTrack>());
        }

        public void Dispose()
        {
            ScanOfficeDatabase.CloseDatabase();
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// The group's type picks the export kind; the outline points (-1.5, 0.25), (0, 4.5) and
        /// (1.2345, 0.25) are the values the tests expect back in each format.
        /// </summary>
        private void SaveGroupWithOutline(Setting setting, int type)
        {
            ScanOfficeDatabase.SaveSetting(setting);
            var group = new ExportGroup { Name = "G", Type = type, SettingsID = setting.SettingID };
            ScanOfficeDatabase.SaveExportGroup(group);
            _entry.ExportGroupID = group.ExportGroupID;
            ScanOfficeDatabase.SaveExportEntry(_entry);
            ScanOfficeDatabase.SavePolyLine(new PolyLineAnnotation
            {
                ExportEntryID = _entry.ExportEntryID,
                Layer = "Outline",
                PolyLineAnnotationPointPoints = new[]
                {
                    new PolyLineAnnotationPoint { Coordinate = new DBCoordinate2D(-1.5, 0.25) },
                    new PolyLineAnnotationPoint { Coordinate = new DBCoordinate2D(0, 4.5) },
                    new PolyLineAnnotationPoint { Coordinate = new DBCoordinate2D(1.2345, 0.25) }
                }
            });
        }

        [Fact]
        public void ElroNorWritesTheHeaderAndTheOutlineInMillimetres()
        {
            SaveGroupWithOutline(new ElroNorSetting { Name = "E", RouteID = 7, Section = 12, TrackNumber = 1, Issuer = "", Code = "ABCD", Date = new DateTime(2024, 3, 5), Comment = "c" }, 3);

            // The entry's outline is read from the database through its ID, and the file is
            // written as entry_ plus a timestamp with .txt.
            Assert.True(new ElroNorExportHelper(_directory).ExportSingleFile("entry", _section, _entry.ExportEntryID, 0));

            // Exactly one matching file is expected in the folder, which also holds the database
            // folder.
            var lines = File.ReadAllLines(Directory.GetFiles(_directory, "entry_*.txt").Single());
            // Metres become whole millimetres: -1.5 becomes -1500 and 1.2345 becomes 1234. The
            // header carries the zero-padded route, section and track numbers, the station 1.05
            // and the date as day/month/year, and the code is cut from "ABCD" to "ABC".
            Assert.Equal(new[]
            {
                "007 012 001    1.05 ????? 05/03/2024 ABC c",
                "     0      0",
                "     0      0",
                " -1500    250",
                "     0   4500",
                "  1234    250"
            }, lines);
        }

        [Fact]
        public void ElroNorKeepsADottedEntryNameAndTheTimestampInTheFileName()
        {
            SaveGroupWithOutline(new ElroNorSetting { Name = "E", RouteID = 7, Section = 12, TrackNumber = 1, Issuer = "", Code = "ABCD", Date = new DateTime(2024, 3, 5), Comment = "c" }, 3);

            Assert.True(new ElroNorExportHelper(_directory).ExportSingleFile("km 1.05", _section, _entry.ExportEntryID, 0));

            // The whole name "km 1.05" is kept in the file name, followed by an underscore and a
            // 14-digit timestamp.
            Assert.Matches(@"^km 1\.05_\d{14}\.txt$", Path.GetFileName(Directory.GetFiles(_directory, "*.txt").Single()));
        }

        // The DXF export scales by the distance unit of the settings, which load once per process.
        private static readonly Lazy<bool> SettingsLoaded = new(() =>
        {
            // A settings file that does not exist yet is loaded once for all DXF tests.
            Wpf.Core.WpfCoreSettings.Load(Path.Combine(Path.GetTempPath(), "gs2export-" + Guid.NewGuid().ToString("N") + ".settings"));
            return true;
        });

        [Fact]
        public void DxfWritesTheOutlineAsAPolylineOnItsLayer()
        {
            _ = SettingsLoaded.Value;
            // In the original coordinate system the outline is written as stored, and an empty
            // TemplateFile means no template is used.
            SaveGroupWithOutline(new DxfSetting { Name = "D", TemplateFile = "", CoordinateSystem = (int)OxyPlotCoordinateSystem.Original }, (int)ExportType.Dxf);
            var helper = new DxfExportHelper(_directory, _directory, System.Drawing.Color.Red, System.Drawing.Color.Blue, System.Drawing.Color.Green, System.Drawing.Color.Black);

            Assert.True(helper.ExportSingleFile("entry", _section, _entry.ExportEntryID, 0));

            var document = netDxf.DxfDocument.Load(Directory.GetFiles(_directory, "entry_*.dxf").Single());
            var outline = Assert.Single(document.Entities.Polylines2D);
            Assert.Equal("Outline", outline.Layer.Name);
            // Vertices are rounded to six decimals to allow for floating-point noise after
            // scaling.
            Assert.Equal(new[] { (-1.5, 0.25), (0, 4.5), (1.2345, 0.25) },
                outline.Vertexes.Select(v => (Math.Round(v.Position.X, 6), Math.Round(v.Position.Y, 6))));
        }

        // In the world system the outline is turned by the section's cant inclination.
        [Fact]
        public void DxfTurnsTheOutlineByTheCantInTheWorldSystem()
        {
            _ = SettingsLoaded.Value;
            // The fourth value, 0.1, gives the track cant, so the section gets a non-zero
            // inclination.
            var data = Enumerable.Range(0, 41).Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0.1, 1.435, Side.Left, Side.Left)).ToList();
            var canted = new BSplineTrack(new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN),
                                          new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200));
            var section = new ScanSection("a3d", canted, 50, 0.05, Array.Empty<BSplineTrack>());
            double theta = section.TrackInfo.Inclination;
            Assert.NotEqual(0, theta);
            SaveGroupWithOutline(new DxfSetting { Name = "D", TemplateFile = "", CoordinateSystem = (int)OxyPlotCoordinateSystem.World }, (int)ExportType.Dxf);

            Assert.True(new DxfExportHelper(_directory, _directory, System.Drawing.Color.Red, System.Drawing.Color.Blue, System.Drawing.Color.Green, System.Drawing.Color.Black)
                .ExportSingleFile("entry", section, _entry.ExportEntryID, 0));

            var outline = Assert.Single(netDxf.DxfDocument.Load(Directory.GetFiles(_directory, "entry_*.dxf").Single()).Entities.Polylines2D);
            var top = outline.Vertexes[1].Position;
            // Rotating the top point (0, 4.5) by theta gives (-4.5 sin theta, 4.5 cos theta).
            Assert.Equal((Math.Round(-4.5 * Math.Sin(theta), 6), Math.Round(4.5 * Math.Cos(theta), 6)), (Math.Round(top.X, 6), Math.Round(top.Y, 6)));
        }

        // The record's start-node distance comes from the nearest "wa" point at or behind the
        // section (station 1050): the one at 1040, plus the half thickness 0.05.
        [WindowsFact]
        public void WinLueWritesTheRecordAndItsImageMeasuredFromTheNearestStartNodePoint()
        {
            var track = MiniTrackFactoryTests.DesignTrack();
            var points = new[] { new ScanSectionPoint(-1.5f, 0.25f, 0, 100), new ScanSectionPoint(0, 4.5f, 0, 200), new ScanSectionPoint(1.2f, 0.3f, 0, 300) };
            // This constructor also takes the scanned section points, which the export draws into
            // its image.
            var section = new ScanSection("a3d", DateTimeOffset.Now, track, 50, 0.05, Array.Empty<BSplineTrack>(), points);
            string designTrack = Path.Combine(_directory, "design.trk");
            // The design track is written to a file that the WinLue setting refers to; the using
            // block closes it before the export reads it.
            using (var stream = File.Create(designTrack))
            {
                BSplineTrack.ToStream(track, stream);
            }
            SaveGroupWithOutline(new WinLueSetting { Name = "W", Track = designTrack, Database = 1 }, (int)ExportType.WinLue);
            // "WA" at Y 40 (chainage 1040) counts as a "wa" point despite its case, "km" at 1048
            // is nearer but has another code, and "wa" at 1060 lies ahead of the section, so 1050
            // - 1040 + 0.05 = 10.050.
            var helper = new WinLueExportHelper
            {
                RegisteredPoints = new[]
                {
                    new RegisteredPointData("1", "WA", new Point3D(0, 40, 0), null, DateTime.Now),
                    new RegisteredPointData("2", "km", new Point3D(0, 48, 0), null, DateTime.Now),
                    new RegisteredPointData("3", "wa", new Point3D(0, 60, 0), null, DateTime.Now)
                }
            };

            Assert.True(helper.ExportSingleFile(Path.Combine(_directory, "entry.lue"), section, _entry.ExportEntryID, 0));

            // The export adds "00" to the given name for both the record and its JPEG image.
            Assert.True(File.Exists(Path.Combine(_directory, "entry00.jpg")));
            var lines = File.ReadAllLines(Path.Combine(_directory, "entry00.lue"));
            // The record line names the sensor, the distance 10.050 and the image entry00JPG.
            Assert.Contains(lines, l => l.Contains("3-D Multisensor") && l.Contains("10.050") && l.EndsWith("entry00JPG"));
        }

        // The replace check in BaseExportHelper names the WPF dialog, so the method cannot even be
        // compiled without PresentationFramework: runs on Windows only. The entry name's dot stays.
        [WindowsFact]
        public void ClearRouteWritesTheHeaderRailsAndOutlineKeys()
        {
            var setting = new ClearRouteSetting { Name = "C", CustomerID = "N1", FileExtension = "SCP", Distance = 1.5, MeasurementDate = new DateTime(2024, 3, 5) };
            // A single track whose rails are 1.5 m apart at height 0, with curve radius 800.
            setting.Tracks.Add(new ClearRouteTrack { OrderNumber = 1, TrackID = 0, CurveRadius = 800, LeftRail = new DBCoordinate2D(-0.75, 0), RightRail = new DBCoordinate2D(0.75, 0) });
            SaveGroupWithOutline(setting, 4);

            var helper = new ClearRouteExportHelper(_directory, Path.Combine(_directory, "objects"));
            // The dotted name "km12.5" is kept and gets the setting's extension SCP.
            Assert.True(helper.ExportSingleFile("km12.5", _section, _entry.ExportEntryID, 0));

            var lines = File.ReadAllLines(Path.Combine(_directory, "km12.5.SCP"));
            Assert.Equal("VER=5.01", lines[0]);
            Assert.Contains("CUS=N1", lines);
            Assert.Contains("DIST=1.500000", lines);
            Assert.Contains("FLN=km12.5.SCP", lines);
            // The curve radius 800 is written as -800.
            Assert.Contains("RAD1=-800", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("R-J1="));
            // After NPT=5 come two rail points and then the three outline points, each as signed X
            // and Y with two integer digits and four decimals, followed by a three-digit number.
            Assert.Equal(new[]
            {
                "NPT=5",
                "-00.7500 +00.0000 003",
                "+00.7500 +00.0000 004",
                "-01.5000 +00.2500 001",
                "+00.0000 +04.5000 000",
                "+01.2345 +00.2500 002"
            }, lines.SkipWhile(l => !l.StartsWith("NPT=")));
        }
    }

    /// <summary>
    /// The WinLue image is drawn with System.Drawing and the ClearRoute replace check names a WPF
    /// dialog, both of which run on Windows only.
    /// </summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        /// <summary>
        /// On any other system Skip is set, so xUnit reports the test as skipped instead of running
        /// it.
        /// </summary>
        public WindowsFactAttribute()
        {
            if (!OperatingSystem.IsWindows())
                Skip = "System.Drawing and WPF run on Windows only";
        }
    }
}
