/*
 * Checks that the rail detector finds both rails of a synthetic cross-section when the predicted
 * track centre is a few centimetres off. The test builds a left rail head profile, mirrors it for
 * the right rail, and sweeps it along Y into a scan. It then asks the detector for the track data
 * at station 30, starting from a deliberately shifted prediction.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Sde;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    [Collection("SDE")]
    public class RailDetectionTests
    {
        private sealed class Settings : ITrackDetectorSettings
        {
            public bool AutomaticDetection { get; set; }
            public double AutomationThreshold => 0.5;
            public double BaseCant { get; set; } = 1.5;
            public RailGeometry RailGeometry { get; set; }
            public RailInclinationRatio RailInclinationRatio { get; set; }
            public double ReferenceGauge { get; set; } = 1.435;
            public double StepSize { get; set; } = 1;
            public VisibleRailPart VisiblePart { get; set; }
        }

        /// <summary>Left rail head: top at 0 from the inner edge (x = 0) 0.07 outwards, sides 0.04 down.</summary>
        private static List<Point2D> RailHead()
        {
            // 15 top points from the inner edge at x = 0 outwards to -0.07, every 0.005.
            var head = Enumerable.Range(0, 15).Select(i => new Point2D(-0.005 * i, 0)).ToList();
            // Both sides of the head: 8 points each at x = 0 and x = -0.07, going down to -0.04.
            head.AddRange(Enumerable.Range(1, 8).SelectMany(i => new[] { new Point2D(0, -0.005 * i), new Point2D(-0.07, -0.005 * i) }));
            return head;
        }

        [Fact]
        public void RailsAreFoundFromAnOffPrediction()
        {
            using var scene = new SyntheticScene();
            var head = RailHead();
            // The left inner edge sits at -0.7175 and the mirrored right one at 0.7175, 1.435
            // apart, matching the reference gauge. The profile repeats in 21 slices from Y 29.9 to
            // 30.1.
            var scan = Enumerable.Range(0, 21).SelectMany(k => head.SelectMany(p => new[]
            {
                new Point3D(-0.7175 + p.X, 29.9 + 0.01 * k, p.Y),
                new Point3D(0.7175 - p.X, 29.9 + 0.01 * k, p.Y),
            }));
            var settings = new Settings { RailGeometry = new RailGeometry("head", head) };
            var system = new CoordinateSystem3D(Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);
            // The prediction puts the centre 0.03 sideways and 0.01 up from the true centre (0,
            // 30, 0); the result must land within 5 mm of the true centre.
            var prediction = new LocalTrackData(30, system, new Point3D(0.03, 30, 0.01), 1.435, 1.5);

            using var detector = new RailDetector(new IMergeablePointSet[] { scene.Scan(scan) }, settings, new List<DetectionResult>());
            var result = detector.DetectRailsAt(prediction);

            Assert.True(result.IsValid, result.ToString());
            Assert.True(result.LocalTrackData.TrackCenter.Distance(new Point3D(0, 30, 0)) < 0.005, result.LocalTrackData.TrackCenter.ToString());
        }
    }
}
