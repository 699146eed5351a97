using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;
using Brimeto.Sde;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// One detection step with the track detector's settings on a synthetic rail pair, started the
    /// way the free start page starts it: from the two rail picks.
    /// </summary>
    [Collection(SdeFixture.Name)]
    public class TrackDetectorTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("a3d").FullName;

        [Fact]
        public void RailsAreDetectedFromTwoRailPicks()
        {
            using var context = SdeFixture.Open(_dir);
            var head = Enumerable.Range(0, 15).Select(i => new Point2D(-0.005 * i, 0)).ToList();
            head.AddRange(Enumerable.Range(1, 8).SelectMany(i => new[] { new Point2D(0, -0.005 * i), new Point2D(-0.07, -0.005 * i) }));
            var settings = new TrackDetectorSettingsViewModel { RailInclinationRatio = RailInclinationRatio.None, ReferenceGauge = 1.435, BaseCant = 1.5 };
            settings.RailGeometry = new RailGeometry("head", head);

            ScanId scan;
            using (var stream = new ScanStream2(context.Database))
            {
                foreach (var k in Enumerable.Range(0, 21))
                {
                    foreach (var p in head)
                    {
                        stream.AddPoint(-0.7175 + p.X, 29.9 + 0.01 * k, p.Y, 0.5f);
                        stream.AddPoint(0.7175 - p.X, 29.9 + 0.01 * k, p.Y, 0.5f);
                    }
                }

                scan = stream.Close();
            }

            // The picks sit on the two inner rail edges; the step starts half a gauge to the right
            // of the first one, in a frame whose first axis runs from pick to pick.
            var a = new Point3D(-0.7, 30, 0);
            var b = new Point3D(0.74, 30, 0);
            var frame = new CoordinateSystem3D(new Vector3D(b.X - a.X, b.Y - a.Y, 0));
            var target = new LocalTrackData(0, frame, a + settings.ReferenceGauge / 2 * frame.Axis1, settings.ReferenceGauge, settings.BaseCant);

            using var detector = new RailDetector(new IMergeablePointSet[] { scan }, settings, new List<DetectionResult>());
            var result = detector.DetectRailsAt(target);

            Assert.True(result.IsValid, result.ToString());
            Assert.True(result.LocalTrackData.TrackCenter.Distance(new Point3D(0, 30, 0)) < 0.01, result.LocalTrackData.TrackCenter.ToString());
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
