/*
 * Tests the database helpers for deactivated regions and collision lines against a fresh database
 * file in a temporary directory. The constructor sets the database path and migrates it. It then
 * saves a profile, an export group and an export entry, and each test stores its lines and regions
 * under that entry's id. Dispose closes the database and deletes the directory, so every test
 * starts from an empty database.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Xunit;

namespace Brimeto.Rw.GedoScan2.DB.Logic.Tests
{
    public class DbLogicTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "gs2logic-" + Guid.NewGuid().ToString("N"));
        private readonly long _exportEntryID;

        public DbLogicTests()
        {
            Directory.CreateDirectory(_directory);
            ScanOfficeDatabase.SetDatabasePath(Path.Combine(_directory, "GedoScanOffice2.db"));
            ScanOfficeDatabase.MigrateDatabase();
            // The profile joins the standard group of the migrated database. Each record is saved
            // before the next one reads its id, because the ids are read back from the saved
            // objects.
            var profile = new ProfileEntry { SectionFile = "s.sec", ProfileGroupID = ScanOfficeDatabase.GetStandardGroup().ProfileGroupID };
            ScanOfficeDatabase.SaveProfileEntry(profile);
            var group = new ExportGroup { Name = "E" };
            ScanOfficeDatabase.SaveExportGroup(group);
            var entry = new ExportEntry { ExportGroupID = group.ExportGroupID, ProfileEntryID = profile.ProfileEntryID };
            ScanOfficeDatabase.SaveExportEntry(entry);
            _exportEntryID = entry.ExportEntryID;
        }

        public void Dispose()
        {
            ScanOfficeDatabase.CloseDatabase();
            Directory.Delete(_directory, true);
        }

        private void StoreLine(string layer, params (double X, double Y)[] points)
        {
            ScanOfficeDatabase.SavePolyLine(new PolyLineAnnotation
            {
                ExportEntryID = _exportEntryID,
                Layer = layer,
                PolyLineAnnotationPointPoints = points.Select(p => new PolyLineAnnotationPoint { Coordinate = new DBCoordinate2D(p.X, p.Y) }).ToList()
            });
        }

        [Fact]
        public void DeactivatedRegionIsStoredAsTwoCorners()
        {
            // A 10 by 5 bounds with type 7; it is expected to be stored as the two corners (0, 5)
            // and (10, 0), in that order.
            var region = DeactivatedRegionHelper.GetDeactivatedRegion(new Bounds2D(0, 0, 10, 5), 2, _exportEntryID, 7);
            ScanOfficeDatabase.SavedDeactivatedRegion(region);

            var read = Assert.Single(ScanOfficeDatabase.GetDeactivatedRegions(2, _exportEntryID));
            Assert.Equal(7, read.Type);
            // Ordering by point id checks the order in which the corners were stored, not just
            // which corners they are.
            var corners = read.DeactivatedRegionsPoints.OrderBy(p => p.DeactivatedRegionsPointID).Select(p => (p.DbCoordinate.X, p.DbCoordinate.Y)).ToArray();
            Assert.Equal(new[] { (0d, 5d), (10d, 0d) }, corners);
        }

        [Fact]
        public void CollisionIsThePartOfAnAdditionalLineInsideTheClearance()
        {
            // The clearance is a closed 10 by 10 square. The polyline crosses it along y = 5 and
            // the custom line along y = 2.
            StoreLine(PolyLineHelper.ClearanceLayer, (0, 0), (10, 0), (10, 10), (0, 10), (0, 0));
            StoreLine(PolyLineHelper.PolyLineLayer, (-5, 5), (15, 5), (15, 8));
            StoreLine(PolyLineHelper.CustomLineLayer, (-5, 2), (15, 2));

            // A single collision is expected even though the custom line also crosses the square,
            // so only the polyline layer yields one here.
            var collision = Assert.Single(PolyLineHelper.CreateCollision(_exportEntryID, 0, 1));

            Assert.Equal(PolyLineHelper.CollisionLayer, collision.Layer);
            Assert.Equal(new[] { (0d, 5d), (10d, 5d) }, collision.PolyLineAnnotationPointPoints.Select(p => (p.Coordinate.X, p.Coordinate.Y)).ToArray());
        }

        [Fact]
        public void NoClearanceGivesNoCollision()
        {
            StoreLine(PolyLineHelper.PolyLineLayer, (-5, 5), (15, 5));
            // Without any clearance line the helper returns null, not an empty list.
            Assert.Null(PolyLineHelper.CreateCollision(_exportEntryID, 0, 1));
        }

        [Fact]
        public void SegmentEndingInsideTheClearanceCollidesFromTheCrossingToItsEnd()
        {
            var clearance = new[] { new Point2D(0, 0), new Point2D(10, 0), new Point2D(10, 10), new Point2D(0, 10), new Point2D(0, 0) };
            // The segment enters the square at x = 0 and ends at (5, 5) inside it, so the
            // collision runs from that crossing to the segment's end.
            var points = PolyLineHelper.GetCollisionPoints(clearance, new[] { new[] { new Point2D(-5, 5), new Point2D(5, 5) } });
            Assert.Equal(new[] { new Point2D(0, 5), new Point2D(5, 5) }, points);
        }
    }
}
