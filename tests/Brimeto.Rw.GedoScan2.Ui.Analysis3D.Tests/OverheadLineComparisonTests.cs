/*
 * Compares synthetic overhead wires, laid 5.5 m above the straight test track and 0.3 m to one
 * side, with the track through OverheadLine2TrackComparison, then checks the offsets it samples. A
 * minimal ILinkedTrack wrapper hands the comparison the track that is already built. The first
 * test checks offset sizes, point numbering and how the number of samples follows PointDistance.
 * The second checks that for a wire on the negative side the minimum and maximum deviations equal
 * the extreme offsets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// A synthetic contact wire 5.5 m above and 0.3 m beside a straight track, compared with it.
    /// </summary>
    public class OverheadLineComparisonTests
    {
        /// <summary>
        /// Stub linked track with fixed properties: GetTrackAsync completes at once with the held
        /// track, and SaveTrack does nothing.
        /// </summary>
        private sealed class Linked : ILinkedTrack
        {
            public Linked(BSplineTrack track) => Track = track;
            public string Analysis3DHeader => "A";
            public IAnalysis3D Parent => null;
            public string Name => "Track 1";
            public bool IsMeasurementTrajectory => false;
            public bool IsPrimaryTrack { get; set; } = true;
            public bool IsDisplayed => true;
            public Task<BSplineTrack> GetTrackAsync(TimeSpan fileSystemTimeout) => Task.FromResult(Track);
            public void SaveTrack() { }
            public BSplineTrack Track { get; }
        }

        [Fact]
        public void WireOffsetsAreMeasuredAtEveryInterval()
        {
            var track = ProfileTextOutputTests.StraightTrack();
            // 25 nodes 5 m apart put the wire from Y -10 to Y 110, at X 0.3 and height 5.5.
            var nodes = Enumerable.Range(-2, 25).Select(i => new Point3D(0.3, 5.0 * i, 5.5));
            var wire = new OverheadLine(nodes, Array.Empty<Point3D>(), "Track 1");

            // The last argument is the sampling interval; setting PointDistance later changes it.
            var comparison = new OverheadLine2TrackComparison(wire, new Linked(track), 10);

            // A range of 9 to 11 tolerates whether the ends of the line get a sample.
            Assert.InRange(comparison.Offsets.Count, 9, 11);
            Assert.All(comparison.Offsets, o =>
            {
                // Absolute values keep the check independent of the sign convention for side and
                // height.
                Assert.Equal(0.3, Math.Abs(o.OffsetLateral), 2);
                Assert.Equal(5.5, Math.Abs(o.OffsetHeight), 2);
            });
            Assert.StartsWith("I", comparison.Offsets[0].PointNumber);

            // Halving the interval to 5 roughly doubles the number of offsets, which are
            // recomputed after the property changes.
            comparison.PointDistance = 5;
            Assert.InRange(comparison.Offsets.Count, 19, 21);
        }

        [Fact]
        public void DeviationRangeOfALineWhollyOnTheNegativeSideIsTheRangeOfItsOffsets()
        {
            var track = ProfileTextOutputTests.StraightTrack();
            // The wire lies at X -0.3, wholly on the negative lateral side.
            var nodes = Enumerable.Range(-2, 25).Select(i => new Point3D(-0.3, 5.0 * i, 5.5));
            var wire = new OverheadLine(nodes, Array.Empty<Point3D>(), "Track 1");

            var comparison = new OverheadLine2TrackComparison(wire, new Linked(track), 10);

            Assert.NotEmpty(comparison.Offsets);
            // Each deviation bound must equal the extreme of the offsets themselves.
            Assert.Equal(comparison.Offsets.Max(o => o.OffsetLateral), comparison.MaxDeviationLateral, 6);
            Assert.Equal(comparison.Offsets.Min(o => o.OffsetLateral), comparison.MinDeviationLateral, 6);
            Assert.Equal(comparison.Offsets.Max(o => o.OffsetHeight), comparison.MaxDeviationHeight, 6);
            Assert.Equal(comparison.Offsets.Min(o => o.OffsetHeight), comparison.MinDeviationHeight, 6);
        }
    }
}
