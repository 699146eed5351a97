/*
 * Builds and tests oriented 3D boxes, mainly around stretches of track. A box is stored as one
 * corner, Origin, plus three edge vectors scaled to the box's extents, so Origin + Axis1 + Axis2 +
 * Axis3 is the opposite corner. The point-set constructor derives a right-handed frame from a
 * chosen first axis, measures every point in that frame, keeps per-axis minima and maxima, and
 * maps the minimum corner back to world coordinates. The Create factories feed it the four
 * cross-section corners at each sampled track station, streamed lazily. Intersects runs cheap
 * sphere tests before a full separating-axis test.
 */
namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Brimeto.Rw.Core.Track;

    public class OrientedBoundingBox3D
    {
        /// <summary>
        /// These are edge vectors, not unit directions: their lengths are the box extents, which
        /// Volume, Centroid and the radii rely on.
        /// </summary>
        private readonly Vector3D _axis1;
        private readonly Vector3D _axis2;
        private readonly Vector3D _axis3;

        /// <summary>
        /// Allows flat boxes: a point set with no spread along a frame axis gives a zero-length
        /// edge and zero volume.
        /// </summary>
        public OrientedBoundingBox3D(Vector3D axis1, IEnumerable<Point3D> points)
            : this(axis1, points, false)
        {
        }
        
        public OrientedBoundingBox3D(
            Vector3D axis1, IEnumerable<Point3D> points, bool throwOnEmptyDimension)
        {
            var axis1Norm = axis1;
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            
            // create a right handed coordinate system with axis1 as the first dimension
            CreateCoordinateSystem(axis1Norm, out var axis1RightHanded, out var axis2, out var axis3);

            // now perform the same as AABB computing, but in this local coordinate system
            SVD svd = new SVD(axis1RightHanded, axis2, axis3);
            // The NaN values are placeholders only until the first point seeds both minimum and
            // maximum; the flag, not the NaN, marks that state.
            double startX = double.NaN, startY = double.NaN, startZ = double.NaN;
            double maxX = double.NaN, maxY = double.NaN, maxZ = double.NaN;
            bool firstPointPending = true;
            // points is enumerated once, so lazy sequences such as EnumeratePointsAlongTrack are
            // evaluated here. Each point is solved against the three frame axes, and the result is
            // read as its local x, y and z.
            foreach (var point in points)
            {
                var solvedPoint = svd.Solve(point.ToArray());
                if (firstPointPending)
                {
                    startX = maxX = solvedPoint[0];
                    startY = maxY = solvedPoint[1];
                    startZ = maxZ = solvedPoint[2];
                    firstPointPending = false;
                }
                else
                {
                    UpdateMinMax(solvedPoint[0], ref startX, ref maxX);
                    UpdateMinMax(solvedPoint[1], ref startY, ref maxY);
                    UpdateMinMax(solvedPoint[2], ref startZ, ref maxZ);
                }
            }
            
            // The flag is still set here only for an empty sequence, because null was rejected
            // before enumeration.
            if (firstPointPending)
                throw new ArgumentException("no points given?");

            var dX = maxX - startX;
            var dY = maxY - startY;
            var dZ = maxZ - startZ;

            // With the flag set, any extent up to 1e-10 counts as empty, for example when all
            // points lie in one plane perpendicular to a frame axis.
            if (throwOnEmptyDimension && (dX <= 0.0000000001 || dY <= 0.0000000001 || dZ <= 0.0000000001))
                throw new ArgumentException("points are coplanar (zero volume)");

            // rotate the new local AABB origin back to the world coordinate system again
            this.Origin = new Matrix3D( // transforms from local points back to the global CS
                axis1RightHanded.X, axis2.X, axis3.X,
                axis1RightHanded.Y, axis2.Y, axis3.Y,
                axis1RightHanded.Z, axis2.Z, axis3.Z) * new Point3D(startX, startY, startZ);
            // Origin, computed above with a matrix whose columns are the orthonormal frame axes,
            // is the world position of the local minimum corner. Scaling each unit axis by its
            // extent makes the stored edges span the box from that corner.
            _axis1 = dX * axis1RightHanded;
            _axis2 = dY * axis2;
            _axis3 = dZ * axis3;
        }

        /// <summary>
        /// Stores the vectors as given. Volume and the radii treat them as perpendicular edges
        /// starting at origin.
        /// </summary>
        public OrientedBoundingBox3D(Point3D origin, Vector3D axis1, Vector3D axis2, Vector3D axis3)
        {
            this.Origin = origin;
            _axis1 = axis1;
            _axis2 = axis2;
            _axis3 = axis3;
        }

        public Point3D Origin { get; }

        /// <summary>
        /// The product of the edge lengths is the volume because the edges are perpendicular; it is
        /// zero for a flat box.
        /// </summary>
        public double Volume => this.Axis1.Length() * this.Axis2.Length() * this.Axis3.Length();

        public Vector3D Axis1 => _axis1;

        public Vector3D Axis2 => _axis2;

        public Vector3D Axis3 => _axis3;

        /// <summary>
        /// Origin is a corner, so the centre is half of every edge away from it.
        /// </summary>
        public Point3D Centroid => this.Origin + 0.5 * this.Axis1 + 0.5 * this.Axis2 + 0.5 * this.Axis3;

        /// <summary>
        /// Return the minimum radius of any point on the inscribed (unit) sphere of the box.
        /// </summary>
        public double InscribedCircleRadius => 0.5*Math.Min(Math.Min(Axis1.Length(), Axis2.Length()), Axis3.Length());

        /// <summary>
        /// Return the maximum radius of any point on the circumscribed (unit) sphere of the box.
        /// This point is on a corner of the box.
        /// </summary>
        public double CircumCircleRadius => Point3D.Distance(Centroid, Origin);

        /// <summary>
        /// Returns false for null. The sphere tests only shortcut the answer: a ball of half the
        /// shortest edge fits inside each box, and a ball of half the diagonal contains the box.
        /// Example: a 2 by 2 by 1 box has inscribed radius 0.5 and circumscribed radius 1.5.
        /// </summary>
        public bool Intersects(OrientedBoundingBox3D other)
        {
            // https://github.com/gszauer/GamePhysicsCookbook/blob/master/Code/Geometry3D.cpp
            if (other == null)
                return false;

            Point3D c1 = this.Centroid;
            Point3D c2 = other.Centroid;
            // This is a squared distance, compared below with squared radius sums so that no
            // square root is needed; zero means the centres coincide.
            double dist = Point3D.SquaredDistance(c1, c2);
            if (dist <= 0)
                return true;

            // perform the computationally more expensive circumscribing circle test
            double r = this.CircumCircleRadius + other.CircumCircleRadius;
            if (r * r < dist)
                return false; // the circles don't overlap, so no need to continue with further test steps.

            // perform the not-so expensive  inscribed circle test
            r = this.InscribedCircleRadius + other.InscribedCircleRadius;
            if (dist <= r * r)
                return true;

            /*
            The test works by projecting both OBBs onto an axis and then checks for collisions on
            that axis. If no collision occurs, there is a gap between the OBBs on that axis and therefore
            no collision. Of  cause, this axis is the separating axis in this case.

            If no separating axis is found, then the OBBs intersect.
            
            First axis

            A.PointA' = A.PointA * A.Axis0
            A.PointB' = A.PointB * A.Axis0
            B.PointA' = B.PointA * A.Axis0
            B.PointB' = B.PointB * A.Axis0

            Second axis

            A.PointA' = A.PointA * A.Axis1
            A.PointB' = A.PointB * A.Axis1
            B.PointA' = B.PointA * A.Axis1 
            B.PointB' = B.PointB * A.Axis1

            ...

            Crossproduct of both axis, thats 3 x 3 axes

            A.Axis0 x B.Axis0
            A.Axis0 x B.Axis1
            A.Axis0 x B.Axis2

            A.Axis1 x B.Axis0
            ...
            */

            Vector3D deltaC = new Vector3D(c1, c2);

            // check 6 potential separating axes
            // the three directions of box A
            if (IsSeparatingAxis(Axis1, deltaC, this, other)) return false;
            if (IsSeparatingAxis(Axis2, deltaC, this, other)) return false;
            if (IsSeparatingAxis(Axis3, deltaC, this, other)) return false;
            
            // the three directions of box B
            if (IsSeparatingAxis(other.Axis1, deltaC, this, other)) return false;
            if (IsSeparatingAxis(other.Axis2, deltaC, this, other)) return false;
            if (IsSeparatingAxis(other.Axis3, deltaC, this, other)) return false;

            // the crossproducts of A[0], [1], [2].
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis1, other.Axis1), deltaC, this, other)) return false;
            // When two edges are parallel their cross product is the zero vector. Every projection
            // onto it is zero, so IsSeparatingAxis returns false and that axis is passed over.
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis1, other.Axis2), deltaC, this, other)) return false;
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis1, other.Axis3), deltaC, this, other)) return false;
            
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis2, other.Axis1), deltaC, this, other)) return false;
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis2, other.Axis2), deltaC, this, other)) return false;
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis2, other.Axis3), deltaC, this, other)) return false;
            
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis3, other.Axis1), deltaC, this, other)) return false;
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis3, other.Axis2), deltaC, this, other)) return false;
            if (IsSeparatingAxis(Vector3D.CrossProduct(Axis3, other.Axis3), deltaC, this, other)) return false;
            // No separating axis among the 15 candidates means the boxes overlap; boxes that only
            // touch also count, because a separating axis needs a strict gap.
            return true;
        }

        // if project(deltaC) longer than sum of half boxA + half boxB then there is a separating axis
        // if Separating axis found, return true.
        // if Separating axis not found, return false.
        private static bool IsSeparatingAxis(Vector3D axis, Vector3D deltaC, OrientedBoundingBox3D box1, OrientedBoundingBox3D box2)
        {
            // The candidate axis need not be unit length: both sides scale with its length, so the
            // result is the same as for the normalized axis. The right side sums both boxes'
            // projected half-edges.
            return (Math.Abs(Vector3D.DotProduct(deltaC, axis)) >
                    Math.Abs(Vector3D.DotProduct(0.5 * box1.Axis1, axis)) +
                    Math.Abs(Vector3D.DotProduct(0.5 * box1.Axis2, axis)) +
                    Math.Abs(Vector3D.DotProduct(0.5 * box1.Axis3, axis)) +
                    Math.Abs(Vector3D.DotProduct(0.5 * box2.Axis1, axis)) +
                    Math.Abs(Vector3D.DotProduct(0.5 * box2.Axis2, axis)) +
                    Math.Abs(Vector3D.DotProduct(0.5 * box2.Axis3, axis)));
        }

        public override string ToString()
        {
            // Invariant culture keeps number formatting independent of the current locale.
            return string.Format(CultureInfo.InvariantCulture,
                "OOB at {0}, V={1}, axes {2}{3}{4}",
                this.Origin, this.Volume, this.Axis1, this.Axis2, this.Axis3);
        }
        
        /// <summary>
        /// Builds an orthonormal right-handed frame with axis first. The second vector is axis
        /// crossed with -Z, or with Y when axis is parallel to Z, and the third is axis crossed
        /// with the second. Example: axis (1,0,0) gives (0,1,0) and (0,0,1).
        /// </summary>
        private static void CreateCoordinateSystem(Vector3D axis, out Vector3D v1, out Vector3D v2, out Vector3D v3)
        {
            var secondAxis = Vector3D.CrossProduct(axis, -Vector3D.ZAxis);
            if (secondAxis.SquaredLength() <= 0.0000000001)
                secondAxis = Vector3D.CrossProduct(axis, Vector3D.YAxis);
            var thirdAxis = Vector3D.CrossProduct(axis, secondAxis);
            v1 = axis.Normalize();
            v2 = secondAxis.Normalize();
            v3 = thirdAxis.Normalize();
        }

        /// <summary>
        /// The early return is sound: after seeding, minimum &lt;= maximum, so a value below the
        /// minimum can never also exceed the maximum.
        /// </summary>
        private static void UpdateMinMax(double value, ref double minimum, ref double maximum)
        {
            if (value < minimum)
            {
                minimum = value;
                return;
            }

            if (value > maximum)
            {
                maximum = value;
            }
        }

        /// <summary>
        /// Axis1 runs from the first knot's track centre to the last knot's, and every listed knot
        /// contributes a cross-section. Only the first and last knots set the direction, while the
        /// extents come from the minima and maxima over all points.
        /// </summary>
        public static OrientedBoundingBox3D Create(BSplineTrack track, double[] parametricKnotValues, Bounds2D bounds)
        {
            if (track == null || parametricKnotValues == null)
                throw new ArgumentNullException(nameof(track));

            // At least two knots are needed, because a single station would give a zero first
            // axis.
            int numKnots = parametricKnotValues.Length;
            if (numKnots < 2)
                throw new ArgumentException("not enough knot values: " + numKnots);
            
            var trackInfoStart = track.LocalTrack.EvaluateAtParametric(parametricKnotValues[0]);
            var trackInfoEnd = track.LocalTrack.EvaluateAtParametric(parametricKnotValues[numKnots - 1]);
            var axis1 = new Vector3D(trackInfoStart.TrackCenter, trackInfoEnd.TrackCenter);
            var points = EnumeratePointsAlongTrack(
                track, parametricKnotValues, bounds);
            return new OrientedBoundingBox3D(axis1, points);
        }

        public static OrientedBoundingBox3D Create(
            BSplineTrack track, ILocalTrackInfo from, ILocalTrackInfo to, Bounds2D bounds)
        {
            if (track == null || from == null || to == null)
                throw new ArgumentNullException(nameof(track));
            var axis1 = new Vector3D(from.TrackCenter, to.TrackCenter);
            // The station parameters between the two locations come from the track's linearization
            // with ConsiderInclination, so the box covers the stations the track supplies along
            // that stretch.
            var values = track.LocalTrack.ComputeLinearizedKnotValues(
                Brimeto.Rw.Core.Track.Geometry.LinearizationMode.ConsiderInclination,
                from.ParametricSplineLocation, to.ParametricSplineLocation);
            var points = EnumeratePointsAlongTrack(track, values, bounds);
            return new OrientedBoundingBox3D(axis1, points);
        }

        /// <summary>
        /// Evaluates both parameters and defers to the station overload, so the sampled knots come
        /// from the same linearization.
        /// </summary>
        public static OrientedBoundingBox3D Create(
            BSplineTrack track, double tStart, double tEnd, Bounds2D bounds)
        {
            if (track == null)
                throw new ArgumentNullException(nameof(track));
            var trackInfoStart = track.LocalTrack.EvaluateAtParametric(tStart);
            var trackInfoEnd = track.LocalTrack.EvaluateAtParametric(tEnd);
            return Create(track, trackInfoStart, trackInfoEnd, bounds);
        }
        
        /// <summary>
        /// Lazy iterator: EvaluateAtParametric runs only while the box constructor enumerates,
        /// yielding four points per knot in knot order.
        /// </summary>
        private static IEnumerable<Point3D> EnumeratePointsAlongTrack(
            BSplineTrack track, IEnumerable<double> knotValues, Bounds2D bounds)
        {
            foreach (var tParam in knotValues)
            {
                var localTrackInfo = track.LocalTrack.EvaluateAtParametric(tParam);
                foreach (var p in EnumeratePointsAtStation(localTrackInfo, bounds))
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Yields the corners of the bounds rectangle in the station's cross-section plane, offset
        /// from the track centre along DirectionRight for X and DirectionUpwards for Y. Example:
        /// MinX -2, MaxX 2, MinY 0, MaxY 5 gives points 2 to either side, at the centre's height
        /// and 5 up.
        /// </summary>
        private static IEnumerable<Point3D> EnumeratePointsAtStation(ILocalTrackInfo trackInfo, Bounds2D bounds)
        {
            Point3D center = trackInfo.TrackCenter;
            Vector3D right = trackInfo.DirectionRight;
            Vector3D up = trackInfo.DirectionUpwards;
            yield return center + bounds.MinX * right + bounds.MinY * up;
            yield return center + bounds.MinX * right + bounds.MaxY * up;
            yield return center + bounds.MaxX * right + bounds.MinY * up;
            yield return center + bounds.MaxX * right + bounds.MaxY * up;
        }
    }
}
