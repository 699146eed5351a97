/*
 * Exercises the point-cloud detectors on synthetic scans. Each test builds points, stores them as
 * a scan in a SyntheticScene, and hands the scan, with the scene's straight track where needed, to
 * a detector. It then checks the detected position against the geometry it generated. The scene
 * opens an SDE database, so the class joins the SDE collection and disposes each scene. Random
 * noise uses fixed seeds, so every run sees the same points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.PatternMatching.Checkerboard;
using Brimeto.Rw.GedoScan2.Core.OverheadLineFinder;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.GedoScan2.Core.SleeperDetection;
using Brimeto.Sde;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    [Collection("SDE")]
    public class DetectionTests
    {
        [Fact]
        public void SleepersAreFoundWhereTheirTopSurfacesLie()
        {
            using var scene = new SyntheticScene();
            var random = new Random(1);
            var points = new List<Point3D>();
            // Ten sleeper centres from station 20 to 25.4, spaced 0.6 apart.
            double[] sleeperCentres = Enumerable.Range(0, 10).Select(k => 20 + 0.6 * k).ToArray();
            foreach (double centre in sleeperCentres)
            {
                // Each sleeper spans 0.3 along the track, sampled every 0.01. Its points reach 0.2
                // inwards from the left rail's inner edge and lie 0.25 below the rail top, with up
                // to 1 mm of noise.
                for (double s = centre - 0.15; s <= centre + 0.15; s += 0.01)
                {
                    var info = scene.Track.EvaluateAtLocalStation(s);
                    for (double across = 0.0; across <= 0.2; across += 0.01)
                    {
                        points.Add(info.LeftRailAtInnerEdge + info.DirectionRight * across
                                   - info.DirectionUpwards * (0.25 + 0.001 * random.NextDouble()));
                    }
                }
            }

            using var detector = new SleeperDetector(scene.Track, new IMergeablePointSet[] { scene.Scan(points) });
            // Runs over the whole track; one station in between is expected per sleeper, ten in
            // all.
            detector.RunDetection(scene.Track.InternalBeginStation, scene.Track.InternalEndStation, CancellationToken.None);

            Assert.Equal(sleeperCentres.Length, detector.StationsInBetween.Count);
        }
    
        [Fact]
        public void OverheadWireIsFollowedFromItsStartPoint()
        {
            using var scene = new SyntheticScene();
            var random = new Random(2);
            // 4000 points spaced 0.01 along Y run the wire from Y 10 to about Y 50, at x 0.3 and
            // height 5.5, with up to 4 mm of noise.
            var wire = Enumerable.Range(0, 4000).Select(i => new Point3D(0.3 + 0.004 * random.NextDouble(), 10 + 0.01 * i, 5.5 + 0.004 * random.NextDouble()));

            using var finder = new OverheadLineFinder.OverheadLineFinder(scene.Track, "T1", new IMergeablePointSet[] { scene.Scan(wire) }, new Point3D(0.3, 10, 5.5), 100);
            finder.DetectOverheadLine(Direction.Up, 30, CancellationToken.None);

            Assert.NotNull(finder.OverheadLine);
            Assert.InRange(finder.OverheadLine.Length, 20, 30.5);
            var end = finder.OverheadLine.Line.EvaluateAtParametric(1);
            Assert.Equal(0.3, end.X, 1);
            Assert.Equal(5.5, end.Z, 1);
            Assert.True(end.Y > 30);
        }
    
        [Fact]
        public void PlatformEdgeIsFittedNearThePick()
        {
            using var scene = new SyntheticScene();
            // platform right of the track: its edge at x = 1.7, its top 0.76 above the rails
            var corner = new Point3D(1.7, 50, 0.76);
            // Cross-section at Y 0: 50 points along the top from the edge outwards, then 38 points
            // down the face below the edge, all 0.02 apart.
            var profile = Enumerable.Range(0, 50).Select(i => new Point3D(1.7 + 0.02 * i, 0, 0.76))
                .Concat(Enumerable.Range(1, 38).Select(i => new Point3D(1.7, 0, 0.76 - 0.02 * i))).ToList();
            // Copies the profile into 11 slices from Y 49.9 to 50.1, around station 50.
            var scan = Enumerable.Range(0, 11).SelectMany(k => profile.Select(p => new Point3D(p.X, 49.9 + 0.02 * k, p.Z)));
            var plane = new TrackPlaneProjection(scene.Track.EvaluateAtLocalStation(50), PlatformOrientation.Flat);
            // The template is the profile projected into the track plane at station 50, shifted so
            // that the edge corner becomes its origin.
            var geometry = new PlatformGeometry("edge", profile.Select(p => plane.GetProjectionToXY(new Point3D(p.X, 50, p.Z)) - plane.GetProjectionToXY(corner)).Select(v => new Point2D(v.X, v.Y)).ToList(), new Point2D(0, 0));

            using var finder = new PlatformFinder(new IMergeablePointSet[] { scene.Scan(scan) }, geometry, PlatformOrientation.Flat, scene.Track);
            var result = finder.DetectPlatform(new Point3D(1.76, 50, 0.80));

            Assert.Equal(PlatFormDetectorIssue.None, result.Status);
            // within one raster step (0.02) of the edge; the pick was 0.07 away
            Assert.True(result.Coordinates.Distance(corner) < 0.025, result.Coordinates.ToString());
        }
    
        [Fact]
        public void ASphereIsFittedToFourPoints()
        {
            // All four points lie 0.1 from (1, 2, 3), so that centre and radius are the exact fit.
            var points = new[] { new Point3D(1.1, 2, 3), new Point3D(1, 2.1, 3), new Point3D(1, 2, 3.1), new Point3D(0.9, 2, 3) };

            // Runs on a task so that a fit that never ends fails the test after ten seconds
            // instead of hanging it; a fit that reports failure gives null.
            var fit = System.Threading.Tasks.Task.Run(() => new SphereFitter.SphereFitting(points).AdjustByRansac(0.005, out var result) ? result : null);

            Assert.True(fit.Wait(TimeSpan.FromSeconds(10)), "the fit does not end");
            Assert.True(fit.Result.Center.Distance(new Point3D(1, 2, 3)) < 1e-6, fit.Result.ToString());
            Assert.Equal(0.1, fit.Result.Radius, 6);
        }
    
        [Fact]
        public void CheckerboardIsFoundAtThePick()
        {
            using var scene = new SyntheticScene();
            // a wall at y = 20 with a board centred at (0, 20, 1): bright left and right wedges, dark top and
            // bottom, each with some spread of reflection
            var random = new Random(3);
            var board = new List<(Point3D, float)>();
            // An 81 by 81 grid spaced 0.005, a 0.4 square in x and z.
            for (int i = -40; i <= 40; i++)
            for (int k = -40; k <= 40; k++)
            {
                double x = 0.005 * i, z = 0.005 * k;
                // Points with |x| > |z| form the bright wedges with reflection 0.8 to 0.95; the
                // rest get 0.05 to 0.2.
                board.Add((new Point3D(x, 20, 1 + z), (Math.Abs(x) > Math.Abs(z) ? 0.8f : 0.05f) + 0.15f * (float)random.NextDouble()));
            }

            var finder = new CheckerBoardFinder.CheckerBoardFinder(0.2, 0, 0);
            // The pick lies 0.02 right of and 0.015 above the board centre. The second point lies
            // 5 back along Y, in front of the wall.
            var state = finder.TryGetCheckerBoard(new Point3D(0.02, 20, 1.015), new Point3D(0, 15, 1), new IMergeablePointSet[] { scene.Scan(board) }, out var result);

            Assert.True(state.HasResult(), state.ToString());
            Assert.True(result.BoardCenter.Distance(new Point3D(0, 20, 1)) < 0.005, result.BoardCenter.ToString());
        }
    }
}
