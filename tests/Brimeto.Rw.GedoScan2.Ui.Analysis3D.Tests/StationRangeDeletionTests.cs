/*
 * Writes a six-point cloud into the scan database and previews a deletion between stations 1010
 * and 1012 of the shared straight track, inside bounds of ±1. It then checks the deleted and
 * remaining counts, first for the plain selection and then for the inverted one. Each test opens
 * the database before PreviewAsync writes the scan. The collection attribute makes these tests run
 * one after another with the other tests that use the engine. The deletion source is built by
 * reflection through a non-public constructor, with a stub linked scan.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Sde;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// Deleting the points of a small cloud between two stations of a straight track, inside the
    /// lateral and height bounds.
    /// </summary>
    [Collection(SdeFixture.Name)]
    public class StationRangeDeletionTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("a3ddel").FullName;

        /// <summary>
        /// This needs an open SdeContext, because the cloud is written into
        /// SdeContext.Instance.Database. It returns the only deletion block that the mode yields
        /// for the single source.
        /// </summary>
        private async Task<DeletionBlock> PreviewAsync(bool invert)
        {
            var track = ProfileTextOutputTests.StraightTrack();
            // The bounds are -1 to 1 on both axes, applied laterally and in height around the
            // track between the two stations.
            var mode = new DeleteScanPointsByStationRange(
                DeleteScanPointsByStationRange.DeletionDirectionMode.ExactPlaneCutForward,
                track, 1010, 1012, new Bounds2D(-1, -1, 1, 1)) { InvertSelection = invert };
            // The points' Y values are 5, 10.5, 11, 11.5, 11 and 20. The point (3, 11, 0) is
            // within the station range but lies 3 m to the side, outside the ±1 bounds.
            var cloud = SdeFixture.WriteScan(SdeContext.Instance.Database,
                (0, 5, 0), (0, 10.5, 0), (0, 11, 0.5), (0.5, 11.5, 0), (3, 11, 0), (0, 20, 0));
            var model = new SdeRenderModel(new Model(cloud), 0, 1, 0, 1, SdeColorMode.Reflectance);
            // The box spans -10 to 10 in X and Z and -10 to 30 in Y, so it encloses all six
            // points.
            var everything = new OrientedBoundingBox3D(new Point3D(-10, -10, -10),
                new Vector3D(20, 0, 0), new Vector3D(0, 40, 0), new Vector3D(0, 0, 20));
            // The cloud-node constructor takes a node type holding a WPF colour, which this runtime
            // lacks, so the source is made as a linked scan through its own constructor.
            var source = (DeletionScanDataSource)typeof(DeletionScanDataSource)
                .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, new[]
                {
                    typeof(SdeRenderModel), typeof(DbObject), typeof(OrientedBoundingBox3D), typeof(IAnalysis3D), typeof(ILinkedScan)
                })!
                .Invoke(new object[] { model, cloud, everything, null, new ScanNode() });

            // SingleAsync throws unless the mode yields exactly one block.
            return await mode.EnumerateCloudsAsync(new[] { source }, CancellationToken.None).SingleAsync();
        }

        [Fact]
        public async Task PointsInsideRangeAndBoundsAreDeleted()
        {
            using var context = SdeFixture.Open(_dir);
            var block = await PreviewAsync(invert: false);

            // 10.5, 11 and 11.5 lie in the range; the point 3 m aside and those at 5 and 20 stay.
            Assert.Equal(3, block.DeletedPointCount);
            // Six points minus three deleted leaves three.
            Assert.Equal(3, block.RemainingPointCount);
            Assert.Equal(3, block.RemainingCloud.PointCount);
        }

        [Fact]
        public async Task InvertedSelectionDeletesEverythingElse()
        {
            using var context = SdeFixture.Open(_dir);
            var block = await PreviewAsync(invert: true);

            // Inverting swaps the two groups of three, so the deleted count is 3 in both tests.
            Assert.Equal(3, block.DeletedPointCount);
            Assert.Equal(3, block.RemainingCloud.PointCount);
            // Only the points between stations 1010 and 1012, with Y from 10.5 to 11.5, remain.
            Assert.All(new SdeCloudIterator(block.RemainingCloud), p => Assert.InRange(p.Y, 10, 12));
        }

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// A minimal linked scan for the reflective constructor. Its PointCount of 6 matches the
        /// cloud written in PreviewAsync.
        /// </summary>
        private sealed class ScanNode : ILinkedScan
        {
            public string Analysis3DHeader => "A1";
            public IAnalysis3D Parent => null;
            public MeasurementMetadata MeasurementMetadata => null;
            public string Measurement => "M1";
            public string Name => "Scan 1";
            public int DeviceId => 0;
            public bool IsDisplayed => true;
            public Guid ScanId => Guid.Empty;
            public long PointCount => 6;
        }
    }
}
