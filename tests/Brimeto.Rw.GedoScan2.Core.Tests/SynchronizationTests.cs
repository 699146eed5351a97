using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    [Collection("SDE")]
    public class SynchronizationTests
    {
        private static TrolleyData Run()
        {
            var items = new List<ITrolleyItem>
            {
                new TrolleySynchronizationPoint("P1", 0, 0),
                new TrolleySynchronizationPoint("P2", 30_000, 30)
            };
            items.AddRange(Enumerable.Range(0, 51).Select(i => new TrolleyMeasurement(i * 1000L, i, 0, 1.435)));
            return new TrolleyData(items);
        }

        private static BSplineTrackWithSyncPoints DesignTrack(SyntheticScene scene, TrolleyData trolley)
        {
            var references = new Dictionary<string, Point3D> { ["P1"] = new Point3D(0, 10, 0), ["P2"] = new Point3D(0, 40, 0) };
            return SynchronizationTrackService.CreateDesignDataTrack(scene.Track, trolley, references, null);
        }

        /// <summary>
        /// The trolley runs 50 m at 1 m per 1000 ticks along a straight design track (Y axis,
        /// chainage 1000 at Y 0). Its two sync points are surveyed at Y 10 and Y 40, which it passed
        /// at odometer 0 and 30, so a scan line taken at odometer o lies at Y 10 + o.
        /// </summary>
        [Fact]
        public void ScanLinesArePlacedOnTheDesignTrackBetweenTheSyncPoints()
        {
            using var scene = new SyntheticScene();
            var trolley = Run();
            var track = DesignTrack(scene, trolley);
            var geometry = new ScanGeometry(new ScanGeometryDevice { DeviceId = 0 }) { TowerPositionOnTrolley = ScanGeometry.TowerPosition.FixedSide };
            var service = new SynchronizationService(geometry, SynchronizationMode.AbsoluteStations, new Dictionary<int, TrolleyData> { [0] = trolley }, track, 10, false);

            var world = service.TransformToWorld(new[]
            {
                new PreprocessedScanPoint(10_000, 1, 0, 0, 0, 100),
                new PreprocessedScanPoint(25_500, 2, 0, 0, 0, 200)
            }, 0).ToArray();

            Assert.False(service.IsTrackReversed);
            Assert.Equal(new[] { 20.0, 35.5 }, world.Select(p => System.Math.Round(p.Y, 2)));
        }

        /// <summary>
        /// The same run as above; the sync points reach the correction latest first, as a list of
        /// matched items may hold them. Odometer 15 lies 25 m along the track.
        /// </summary>
        [Fact]
        public void SyncPointsInAnyOrderGiveTheSameTravelDistance()
        {
            using var scene = new SyntheticScene();
            var track = DesignTrack(scene, Run());

            var correction = new OdometerCorrection(track.SynchronizationPoints.OrderByDescending(p => p.Odometer).ToArray(), track);

            Assert.False(correction.IsTrackReversed);
            Assert.Equal(25.0, System.Math.Round(correction.Trolley2Spline(15), 2));
        }
    }
}
