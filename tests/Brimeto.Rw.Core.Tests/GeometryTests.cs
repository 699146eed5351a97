/*
 * Checks the vector-math, interpolation and geometry code against inputs whose answers are known
 * in closed form. It covers rotations by matrix, quaternion and Euler angles, eigen decomposition,
 * a B-spline byte round trip and projection, and clearance profiles, including arcs and a dynamic
 * profile on the straight track from TrackTests. It also covers total station conversion, segment
 * and polygon intersection, iterative closest point fits in 2D and 3D, and an overhead line point
 * byte round trip. Tolerances are given to Assert.Equal as decimal places or, for sequences,
 * through ToleranceComparer.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Devices.Totalstations;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Xunit;

namespace Brimeto.Rw.Core.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void Rotation_matrix_quaternion_and_bearing_agree()
        {
            // The axis (1, 2, 3) is not of unit length, so the matrix and quaternion constructors
            // must treat an unnormalised axis alike for the three components to agree to twelve
            // decimals.
            var axis = new Vector3D(1, 2, 3);
            var v = new Vector3D(0.5, -1, 2);

            var byMatrix = Matrix3D.Rotate(axis, 0.7) * v;
            var byQuaternion = new Quaternion(axis, 0.7).Rotate(v);

            Assert.Equal(byQuaternion.X, byMatrix.X, 12);
            Assert.Equal(byQuaternion.Y, byMatrix.Y, 12);
            Assert.Equal(byQuaternion.Z, byMatrix.Z, 12);
            // a quarter turn counter-clockwise about Z takes north (Y) to west (-X): bearing -90°
            var west = Matrix3D.Rotate(Vector3D.ZAxis, Math.PI / 2) * Vector3D.YAxis;
            // The test expects HorizontalAngle to be measured from +Y with +X positive, so (−1, 0,
            // 0) gives −π/2.
            Assert.Equal(-Math.PI / 2, west.HorizontalAngle(), 12);
            // the XZY angles of ScanGeometry come back from the matrix they build
            var m = Matrix3D.Rotate(Vector3D.XAxis, 0.1) * Matrix3D.Rotate(Vector3D.ZAxis, -0.2) * Matrix3D.Rotate(Vector3D.YAxis, 0.3);
            // The matrix is composed X·Z·Y, yet the angles come back ordered X, Y, Z: 0.1, 0.3,
            // −0.2. The comparer allows 1e-12 per element.
            Assert.Equal(new[] { 0.1, 0.3, -0.2 }, m.EulerAnglesFromRotationMatrixXzy(), new ToleranceComparer(1e-12));
        }

        [Fact]
        public void Eigenvalues_alone_are_found_for_a_symmetric_matrix()
        {
            // symmetric, with the eigenvalues 10, 5, 2 and 1
            var values = new EigenVectorDecomposition(new double[,] { { 5, 4, 1, 1 }, { 4, 5, 1, 1 }, { 1, 1, 4, 2 }, { 1, 1, 2, 4 } }, false, false);

            // Rounding to nine decimals lets exact equality hold, and the expected order shows the
            // eigenvalues indexed from largest to smallest. As a check, the trace 5 + 5 + 4 + 4 =
            // 18 equals 10 + 5 + 2 + 1.
            Assert.Equal(new[] { 10.0, 5, 2, 1 }, Enumerable.Range(0, 4).Select(i => Math.Round(values.GetRealEigenValue(i), 9)));
        }

        [Fact]
        public void Eigenvectors_of_a_2x2_matrix_are_found()
        {
            var decomposition = new EigenVectorDecomposition(new double[,] { { 1, 2 }, { 3, 4 } });

            // Trace 5 and determinant −2 give λ = (5 ± √33) / 2, about 5.372 and −0.372, and index
            // 0 holds the larger one.
            Assert.Equal((5 + Math.Sqrt(33)) / 2, decomposition.GetRealEigenValue(0), 9);
            Assert.Equal((5 - Math.Sqrt(33)) / 2, decomposition.GetRealEigenValue(1), 9);
            var v = decomposition.GetEigenVector(0);
            // Checks the first row of A·v = λ·v: 1·v0 + 2·v1 must equal λ·v0, which holds for any
            // scaling of v.
            Assert.Equal(v[0] * decomposition.GetRealEigenValue(0), v[0] + 2 * v[1], 9);
        }

        [Fact]
        public void Eigenvalues_of_a_block_with_equal_diagonal_entries_are_split()
        {
            // 2 ± 1, with and without the eigenvectors
            var withVectors = new EigenVectorDecomposition(new double[,] { { 2, 1 }, { 1, 2 } });
            // Equal diagonal entries give the characteristic polynomial (2 − λ)² − 1, with roots 3
            // and 1, which both forms must find.
            var valuesOnly = new EigenVectorDecomposition(new double[,] { { 2, 1 }, { 1, 2 } }, false, false);

            Assert.Equal(new[] { 3.0, 1 }, new[] { Math.Round(withVectors.GetRealEigenValue(0), 9), Math.Round(withVectors.GetRealEigenValue(1), 9) });
            Assert.Equal(new[] { 3.0, 1 }, new[] { Math.Round(valuesOnly.GetRealEigenValue(0), 9), Math.Round(valuesOnly.GetRealEigenValue(1), 9) });
        }

        [Fact]
        public void BSpline_survives_a_binary_round_trip_and_projects_points()
        {
            // Twenty-one points lie on a helix of radius 10. The angle steps 0.05 rad, 1 rad in
            // all, while the height rises 0.1 per point.
            var points = new Point3D[21];
            for (var i = 0; i < points.Length; i++)
                points[i] = new Point3D(10 * Math.Cos(i * 0.05), 10 * Math.Sin(i * 0.05), 0.1 * i);
            var spline = new BSpline(points, 0.01);

            var bytes = BSpline.ToBytes(spline);
            // FromBytes reads from offset 0 into copy. The copy must match the control points
            // exactly and give the same point at parameter 0.37.
            BSpline.FromBytes(bytes, 0, out var copy);
            Assert.Equal(spline.ControlPoints, copy.ControlPoints);
            Assert.Equal(spline.EvaluateAtParametric(0.37), copy.EvaluateAtParametric(0.37));

            // a point 0.25 outside the helix, along its radius, which is normal to the curve
            var onCurve = spline.EvaluateAtParametric(0.5);
            // The offset is horizontal and radial, and a helix tangent has no radial part, so the
            // expected distance is the full 0.25, checked to four decimals.
            var outward = new Vector3D(onCurve.X, onCurve.Y, 0).ScaleToLength(0.25);
            var projection = BSplineProjection.CreateProjection(spline, true).Project(onCurve + outward);
            Assert.Equal(0.25, projection.Distance, 4);
        }

        [Fact]
        public void Clearance_profile_tells_inside_from_outside()
        {
            var profile = PolyLineClearanceProfile.Create("box", new[]
            {
                new[] { -2.0, 0.0 }, new[] { 2.0, 0.0 }, new[] { 2.0, 4.0 }, new[] { -2.0, 4.0 },
            });

            // The box spans x −2 to 2 and y 0 to 4, so (2.5, 2) lies 0.5 right of the edge x = 2.
            // Abs is taken because the test does not fix the sign of the distance.
            Assert.True(profile.IsPointInside(0, 2, 0));
            Assert.False(profile.IsPointInside(2.5, 2, 0));
            Assert.Equal(0.5, Math.Abs(profile.ComputeDistanceToProfile(2.5, 2, 0)), 9);
            Assert.Throws<ArgumentNullException>(() => PolyLineClearanceProfile.Create("none", null));
        }

        [Fact]
        public void Clearance_profile_arc_with_positive_radius_bulges_counterclockwise()
        {
            // a box with a half circle on top: the arc runs counterclockwise from (1, 0) over (0, 1)
            var profile = PolyLineClearanceProfile.Create("dome", new[]
            {
                new[] { -1.0, -1.0 }, new[] { 1.0, -1.0 }, new[] { 1.0, 0.0, 0.0, 0.0, 1.0 }, new[] { -1.0, 0.0 },
            });

            // The entry (1, 0, 0, 0, 1) adds a circle centred at (0, 0) with radius 1, which is
            // the distance to both (1, 0) and (−1, 0), so the counterclockwise arc peaks at y = 1.
            // The linearised outline need only reach that height to two decimals.
            Assert.Equal(1.0, profile.Bounds.MaxY, 9);
            Assert.True(profile.IsPointInside(0, 0.5, 0));
            Assert.Equal(1.0, profile.Linearized.Max(p => p[1]), 2);
        }

        [Fact]
        public void Dynamic_profile_cuts_an_arc_at_the_cut_height()
        {
            // the right arc bulges out to x = 1.45 and crosses the cut height 0 set by (-2, 0)
            var profile = PolyLineClearanceProfile.Create("bulge", new[]
            {
                new[] { 0.5, -1.0, 0.45, 0.0, Math.Sqrt(1.0025) }, new[] { 0.4, 1.0 }, new[] { -2.0, 0.0 },
            });
            // The trailing values of the first entry give centre (0.45, 0) and radius √1.0025, the
            // distance to both (0.5, −1) and (0.4, 1). The arc's rightmost point is therefore 0.45
            // + 1.00125 ≈ 1.45.
            var track = TrackTests.StraightTrack();
            var dynamic = SimpleDynamicClearanceProfile.Create("wide", new DynamicClearanceOffset(0, 0.1, 0.1, 0.1, 0), profile, track);

            var segments = dynamic.GetDynamicSegments(track.LocalBeginStation + 10).ToArray();

            // The expected top, 1.1, is the profile's highest vertex y = 1 lifted by 0.1.
            Assert.Equal(1.1, segments.Max(s => Math.Max(s.StartPoint.Y, s.EndPoint.Y)), 9);
        }

        [Fact]
        public void Total_station_measurement_turns_into_coordinates_and_back()
        {
            var station = new CalculationTotalstation(new Point3D(100, 200, 10));

            // A 10 m shot at Hz 90° and V 90° lands 10 m along +Y at the station's own height. So
            // here V counts from the zenith and Hz 90° points to +Y.
            var point = station.CalculateToPickUpPoint(new Measurement(10, Angle.FromDeg(90), Angle.FromDeg(90)));

            Assert.Equal(100, point.X, 9);
            Assert.Equal(210, point.Y, 9);
            Assert.Equal(10, point.Z, 9);
            SphericalPoint back = station.CalculateFromPickUpPoint(point);
            Assert.Equal(10, back.Distance, 9);
            Assert.Equal(90, back.Hz.Deg, 9);
        }

        [Fact]
        public void Crossing_segments_intersect_once_and_parallel_ones_not()
        {
            var a = new LineSegment2D(new Point2D(0, 0), new Point2D(2, 2));

            // (0, 0)–(2, 2) and (0, 2)–(2, 0) cross at (1, 1), while (0, 1)–(2, 3) runs parallel
            // one unit above and never meets it.
            Assert.True(a.DoLineSegmentsIntersect(new Point2D(0, 2), new Point2D(2, 0)));
            Assert.False(a.DoLineSegmentsIntersect(new Point2D(0, 1), new Point2D(2, 3)));
        }

        [Fact]
        public void Collision_lines_cover_the_closing_edge_of_an_open_outline()
        {
            var square = new Polygon2D(new[] { new Point2D(0, 0), new Point2D(10, 0), new Point2D(10, 10), new Point2D(0, 10) });
            var other = new Polygon2D(new[] { new Point2D(-2, 5), new Point2D(5, -2), new Point2D(20, -20) });

            // The outline's first edge, from (−2, 5) to (5, −2), lies on y = 3 − x, meeting x = 0
            // at y = 3 and y = 0 at x = 3; its second edge stays outside the square. The square's
            // closing edge, from (0, 10) back to (0, 0), is not listed, so the expected entry
            // point exists only if that edge is included.
            var lines = Polygon2D.GetCollisionLines(square, other);

            // the first edge enters through the square's closing edge x = 0 and leaves through y = 0
            Assert.Equal(0, lines[0].StartPoint.X, 9);
            Assert.Equal(3, lines[0].StartPoint.Y, 9);
            Assert.Equal(3, lines[0].EndPoint.X, 9);
            Assert.Equal(0, lines[0].EndPoint.Y, 9);
        }

        [Fact]
        public void Iterative_closest_point_recovers_a_shift()
        {
            // x steps 0.1, while y repeats a 0.05 staircase every ten points and jumps 0.3 per
            // block. The points are thus not collinear, so the shift is fixed in both directions.
            var reference = new Point2D[40];
            for (var i = 0; i < reference.Length; i++)
                reference[i] = new Point2D(i * 0.1, (i % 10) * 0.05 + (i / 10) * 0.3);
            var shift = new Vector2D(0.02, -0.03);
            var source = Array.ConvertAll(reference, p => p + shift);
            var icp = new Brimeto.Rw.Core.PatternMatching.IterativeClosestPoint2D(source, reference, Matrix2D.Identity, Vector2D.Zero);

            Assert.True(icp.IterateUntilConverged(50, 1e-9));
            // The result maps source back onto reference, so it is the negated shift, (−0.02,
            // 0.03), to four decimals.
            Assert.Equal(-0.02, icp.Translation.X, 4);
            Assert.Equal(0.03, icp.Translation.Y, 4);
        }

        [Fact]
        public void Iterative_closest_point_recovers_a_turn_and_shift()
        {
            var reference = new Point2D[60];
            for (var i = 0; i < reference.Length; i++)
                reference[i] = new Point2D(100 + i * 0.05, 200 + (i % 7) * 0.04 + (i % 3) * 0.03);
            // the source is in a local frame, turned a little; its place is roughly known
            var place = new Vector2D(100, 200);
            // The source is the reference moved by −place and turned by 0.002 rad. Undoing that
            // needs Rotation ≈ turn⁻¹ and Translation ≈ place, and the start guess is off by
            // (0.003, −0.002).
            var turn = Matrix2D.Rotate(0.002);
            var source = Array.ConvertAll(reference, p => turn * (p - place));
            var icp = new Brimeto.Rw.Core.PatternMatching.IterativeClosestPoint2D(source, reference, Matrix2D.Identity, place + new Vector2D(0.003, -0.002));

            Assert.True(icp.IterateUntilConverged(50, 1e-9));
            // Instead of comparing the parameters, one transformed point must land within 1e-4 of
            // its reference.
            var moved = icp.Rotation * source[30] + icp.Translation;
            Assert.True(moved.Distance(reference[30]) < 1e-4, moved.ToString());
        }

        [Fact]
        public void Iterative_closest_point_3d_recovers_a_turn_and_shift()
        {
            // The 125 points form a 5 × 5 × 5 grid with 0.1 spacing, odd indices nudged 0.01 in y.
            // Index 62 is the grid centre (2, 2, 2).
            var reference = new Point3D[125];
            for (var i = 0; i < reference.Length; i++)
                reference[i] = new Point3D(100 + (i % 5) * 0.1, 200 + (i / 5 % 5) * 0.1 + (i % 2) * 0.01, 10 + (i / 25) * 0.1);
            var place = new Vector3D(100, 200, 10);
            var turn = Matrix3D.Rotate(new Vector3D(1, 2, 3), 0.004);
            var source = Array.ConvertAll(reference, p => turn * (p - place));
            var icp = new Brimeto.Rw.Core.PatternMatching.IterativeClosestPoint3D(source, reference, Matrix3D.Identity, place + new Vector3D(0.003, -0.002, 0.001));

            Assert.True(icp.IterateUntilConverged(50, 1e-9));
            var moved = icp.Rotation * source[62] + icp.Translation;
            Assert.True(moved.Distance(reference[62]) < 1e-4, moved.ToString());
        }

        [Fact]
        public void Overhead_line_point_survives_its_byte_format()
        {
            var point = new Brimeto.Rw.Core.Track.Lines.OverheadLinePoint("M12", Brimeto.Rw.Core.Track.Lines.OverheadLinePointType.Pole, new Point3D(1, 2, 6.2));

            var bytes = Brimeto.Rw.Core.Track.Lines.OverheadLinePoint.ToBytes(point);
            var offset = 0;
            // The reader advances offset by what it consumes, so ending at bytes.Length shows it
            // reads exactly what ToBytes wrote.
            var copy = Brimeto.Rw.Core.Track.Lines.OverheadLinePoint.FromBytes(bytes, ref offset);

            Assert.Equal(bytes.Length, offset);
            Assert.Equal(point.PointNumber, copy.PointNumber);
            Assert.Equal(point.Type, copy.Type);
            Assert.Equal(point.Coordinate, copy.Coordinate);
        }

        /// <summary>
        /// Treats doubles as equal within a fixed tolerance, for Assert.Equal on sequences.
        /// </summary>
        private sealed class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double _tolerance;
            public ToleranceComparer(double tolerance) { _tolerance = tolerance; }
            public bool Equals(double x, double y) => Math.Abs(x - y) <= _tolerance;
            /// <summary>
            /// Equality within a tolerance is not transitive, so a constant hash keeps any
            /// hash-based comparison from separating values that Equals would accept.
            /// </summary>
            public int GetHashCode(double obj) => 0;
        }
    }
}
