/*
 * Checks that fitting a coil outline to scan points finds the coil in 3D, and that a fit with too
 * few points is reported. Both tests build a straight track and project a pick point onto it. The
 * resulting TrackPlaneProjection converts between track-plane XYZ and 3D coordinates. The first
 * test builds a synthetic scan by moving a dense outline away from the pick. It then fits a
 * coarser template outline to that scan and compares the result with the known centre.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.VectorMath;
using Xunit;

namespace Brimeto.Bellerio.GedoScanOfficeTool.Tests
{
    public class GroundCoilDetectionTests
    {
        // A straight, level track running north along the Y axis, chainage 1000 to 1200.
        private static BSplineTrack StraightTrack()
        {
            // 41 points spaced 5 m apart give a 200 m line, which is the length of the chainage
            // range from 1000 to 1200.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            // The chainage line runs through the same points as the track data, so the geometry
            // and the chainage describe the same line.
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            return new BSplineTrack(local, chainage);
        }

        // Outline of a 0.5 m x 0.3 m coil centred on the origin, sampled every step metres.
        private static List<Point3D> Outline(double step)
        {
            var points = new List<Point3D>();
            // The 1e-9 slack keeps the end value 0.25 inside the loop even though adding step
            // repeatedly builds up rounding error. With step 0.01 this gives 51 x values, from
            // -0.25 to 0.25.
            for (var x = -0.25; x <= 0.25 + 1e-9; x += step)
            {
                points.Add(new Point3D(x, -0.15, 0));
                points.Add(new Point3D(x, 0.15, 0));
            }
            // Starting one step in and stopping short of 0.15 keeps the corners from being added
            // twice. With step 0.01, y runs from -0.14 to 0.14, giving 29 values and 160 outline
            // points in total.
            for (var y = -0.15 + step; y < 0.15 - 1e-9; y += step)
            {
                points.Add(new Point3D(-0.25, y, 0));
                points.Add(new Point3D(0.25, y, 0));
            }
            return points;
        }

        [Fact]
        public void Coil_is_found_at_its_position_near_the_pick()
        {
            var track = StraightTrack();
            // The pick is 0.6 m east of the track line at northing 50, so it is off the centreline
            // but still close enough to project.
            var pick = new Point3D(0.6, 50, 0);
            Assert.True(track.TryProject(false, pick, true, out ITrackProjectionResult info));
            var projection = new TrackPlaneProjection(info, GroundCoilOrientation.FixedToRail);

            // The scanned coil lies 4 cm right and 3 cm back of the pick, in the track plane.
            var centre = projection.GetProjectionToXYZ(pick) + new Vector3D(0.04, -0.03, 0);
            // The 2 mm sampling gives 800 scan points around the shifted centre, converted into 3D
            // the same way a measured scan would be.
            var scan = Outline(0.002).Select(p => projection.Get3DCoortinate(centre + (Vector3D)p)).ToList();
            var expected = projection.Get3DCoortinate(centre);

            // The template is sampled at 1 cm, more coarsely than the scan, so the fit has to
            // align the two shapes rather than match points one to one. The empty sequence means
            // the template has no measurement points.
            var geometry = new GroundCoilGeometry("coil", Outline(0.01), Enumerable.Empty<Point3D>());
            // The scan is converted back into track-plane coordinates before fitting, because the
            // fit works in those coordinates.
            var fit = new GroundCoilICPFit(scan.Select(projection.GetProjectionToXYZ).ToList(), projection, geometry);
            var result = fit.FitPoint(pick);

            Assert.Equal(GroundCoilDetectorIssue.None, result.Status);
            Assert.Equal(50, result.Chainage, 1);
            // Each coordinate is compared after rounding to two decimal places, so the fitted
            // centre must land at the expected point to about the centimetre.
            Assert.Equal(expected.X, result.Coordinates.X, 2);
            Assert.Equal(expected.Y, result.Coordinates.Y, 2);
            Assert.Equal(expected.Z, result.Coordinates.Z, 2);
        }

        [Fact]
        public void Too_few_scan_points_are_reported()
        {
            var track = StraightTrack();
            var pick = new Point3D(0.6, 50, 0);
            Assert.True(track.TryProject(false, pick, true, out ITrackProjectionResult info));
            var projection = new TrackPlaneProjection(info, GroundCoilOrientation.FixedToRail);

            var geometry = new GroundCoilGeometry("coil", Outline(0.01), Enumerable.Empty<Point3D>());
            // A single scan point at the origin cannot be fitted, and the fit reports this as a
            // status instead of throwing.
            var result = new GroundCoilICPFit(new[] { new Point3D(0, 0, 0) }, projection, geometry).FitPoint(pick);

            Assert.Equal(GroundCoilDetectorIssue.InsufficientScanPoints, result.Status);
        }
    }
}
