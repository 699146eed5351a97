/*
 * Checks the plot helper's rectangle deactivation on a three-point profile. A deactivating
 * rectangle is stored in a fresh scan office database and reapplied after a reset, while an
 * activating rectangle keeps the points inside it and saves nothing. The static constructor loads
 * the settings once from a new INI path. Each test creates and migrates its own database file, and
 * Dispose closes it before deleting the folder. The plot helper is built around a plot whose
 * constructor never runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;
using OxyPlot;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Tests
{
    public class DeactivatedRegionTests : IDisposable
    {
        private readonly string _directory;

        // The removed points are rotated into the plot's coordinate system, read from the settings.
        static DeactivatedRegionTests()
        {
            // The file name is unique, so the settings are read from an empty file.
            AppSettings.Load(Path.Combine(Path.GetTempPath(), "gs2p2d-" + Guid.NewGuid().ToString("N") + ".ini"));
        }

        public DeactivatedRegionTests()
        {
            _directory = Path.Combine(Path.GetTempPath(), "gs2p2d-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_directory);
            // The path is set before MigrateDatabase, which then builds the schema in this test's
            // new file.
            ScanOfficeDatabase.SetDatabasePath(Path.Combine(_directory, "GedoScanOffice2.db"));
            ScanOfficeDatabase.MigrateDatabase();
        }

        public void Dispose()
        {
            // The database is closed before the folder that holds its file is deleted.
            ScanOfficeDatabase.CloseDatabase();
            Directory.Delete(_directory, true);
        }

        // A profile entry of a level straight track holding three scan points.
        private sealed class Entry : IProfile2DEntry
        {
            private readonly ScanSection _section;

            /// <summary>
            /// Eleven track points 10 apart run from station 0 to station 100, and the section sits
            /// at local station 50. The id ties the entry to a profile row in the database.
            /// </summary>
            public Entry(long id)
            {
                var data = Enumerable.Range(0, 11).Select(i => new TrackDataPoint(0, 10.0 * i, 0, 0, 1.435, Side.Left, Side.Left)).ToList();
                var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
                var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 0, 100);
                // In both tests the points (0.2, 0.5) and (-0.4, 1.2) fall inside the rectangle
                // and (2.5, 3) falls outside it.
                AllPoints = new[] { new ScanSectionPoint(0.2f, 0.5f, 0, 1), new ScanSectionPoint(-0.4f, 1.2f, 0, 1), new ScanSectionPoint(2.5f, 3f, 0, 1) };
                _section = new ScanSection("a", DateTimeOffset.Now, new BSplineTrack(local, chainage), 50, 0.1, Array.Empty<BSplineTrack>(), AllPoints);
                // DeactivatedPoints starts as all three points, the same state that a reset
                // restores.
                DeactivatedPoints = AllPoints;
                ProfileEntryID = id;
            }

            public long PointCount => AllPoints.Length;
            public PlotModel? PlotModel { get; set; }
            public ScanSectionHeader Metadata => null!;
            /// <summary>
            /// Returns the prepared section synchronously; the progress callback and the token go
            /// unused.
            /// </summary>
            public ValueTask<ScanSection> GetFullSectionAsync(IProgress<int>? progressCallback, CancellationToken ct) => new(_section);
            public bool TryGetLoadedSection(out ScanSection? section)
            {
                section = _section;
                return true;
            }
            public ScanSectionPoint[] AllPoints { get; }
            public ScanSectionPoint[] DeactivatedPoints { get; set; }
            public double LocalStation => 50;
            public string? ClearanceProfile { get; set; }
            public string Header => "p";
            public long ProfileEntryID { get; set; }
            public SectionMetaDataObject? SectionMetaData => null;
        }

        // The plot's constructor reads translated axis titles through WPF, which does not run
        // here; the helper needs only the plot's model and point series, shown in feet.
        private static OxyPlotHelper Helper()
        {
            // The instance is created without its constructor. The fields behind Model and
            // PointCloudSeries are then set by reflection. If either field lookup returns null,
            // the ! lets SetValue throw.
            var plot = (ProfilePlot)RuntimeHelpers.GetUninitializedObject(typeof(ProfilePlot));
            var model = new PlotModel();
            // The series shows feet, which the helper reads when it maps points into the plot.
            var series = new ScanSectionSeries { Unit = Unit.Foot };
            model.Series.Add(series);
            typeof(ProfilePlot).GetField("<Model>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(plot, model);
            typeof(ProfilePlot).GetField("<PointCloudSeries>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(plot, series);
            return new OxyPlotHelper(plot);
        }

        [Fact]
        public void Deactivated_rectangle_is_stored_and_reapplied_from_the_database()
        {
            // A profile row in the standard group must exist so that a region can be stored
            // against its id.
            var profile = new ProfileEntry { SectionFile = "s.sec", ProfileGroupID = ScanOfficeDatabase.GetStandardGroup().ProfileGroupID };
            ScanOfficeDatabase.SaveProfileEntry(profile);
            var entry = new Entry(profile.ProfileEntryID);
            var helper = Helper();

            // Only the outside point is left in DeactivatedPoints, and exactly one region row is
            // stored for the profile.
            helper.AddDeactivatedPoints(entry, new Bounds2D(-1, 0, 1, 2), DeactivationType.Deactivated);

            Assert.Equal(new[] { entry.AllPoints[2] }, entry.DeactivatedPoints);
            Assert.Single(ScanOfficeDatabase.GetDeactivatedRegions((int)EntryType.Profile, profile.ProfileEntryID));

            // The reset puts all three points back, and the stored region stays.
            helper.ResetDeactivatedPoints(entry);
            Assert.Equal(3, entry.DeactivatedPoints.Length);
            // The stored region is read back and applied: the same single point results, and the
            // region count stays at one.
            helper.ApplyDeactivatedPoints(entry);

            Assert.Equal(new[] { entry.AllPoints[2] }, entry.DeactivatedPoints);
            Assert.Single(ScanOfficeDatabase.GetDeactivatedRegions((int)EntryType.Profile, profile.ProfileEntryID));
        }

        [Fact]
        public void Activated_rectangle_keeps_only_the_points_inside_it()
        {
            // No profile row has id 7, so nothing can be stored for it.
            var entry = new Entry(7);
            var helper = Helper();

            // Activation keeps the first two points. With saveToDataBase false, no region is
            // written for id 7.
            helper.AddDeactivatedPoints(entry, new Bounds2D(-1, 0, 1, 2), DeactivationType.Activated, saveToDataBase: false);

            Assert.Equal(entry.AllPoints.Take(2), entry.DeactivatedPoints);
            Assert.Empty(ScanOfficeDatabase.GetDeactivatedRegions((int)EntryType.Profile, 7));
        }
    }
}
