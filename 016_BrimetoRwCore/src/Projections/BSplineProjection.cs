/*
 * Projects 2D or 3D points onto a BSpline curve in two stages. CreateProjection samples the spline
 * at evenly spaced parameter values and stores them in a balanced KD tree keyed by position, with
 * the parameter as payload. Project looks up the nearest sample to get a starting parameter, then
 * refines it with a 1D search that probes left and right of the current parameter and narrows the
 * step until it is no larger than ProjectionPrecision in metres. BSplineProjectionResult holds the
 * refined parameter, the spline point and the tangent, and derives the projection vector, the
 * projection-tangent angle, a validity test and track-relative offsets from them. In 2D mode the
 * tree keys and the distances use only X and Y.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Trees;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Projections
{
    /// <summary>
    /// BSpline3D projection searcher. Allows to project points in the 2D and 3D space onto a BSpline curve
    /// <seealso cref="BSplineProjectionResult"/>
    /// </summary>
    public class BSplineProjection
    {
        /// <summary>
        /// Minimum value (in meter) for the ProjectionPrecision property.
        /// </summary>
        public const double MinimumProjectionPrecision = 0.00001;

        /// <summary>
        /// Spline length cached at construction; Project multiplies the parametric probe width by
        /// it so that the stop test compares metres with ProjectionPrecision.
        /// </summary>
        private readonly double _bsplineLength;

        /// <summary>
        /// Starting probe width for every Project call, taken from the lookupPointDistance that
        /// CreateProjection computes as one divided by node count, in parametric units.
        /// </summary>
        private readonly double _initialIntervalWidth;

        /// <summary>
        /// Backing field for ProjectionPrecision; the setter rejects anything below
        /// MinimumProjectionPrecision, so this value is never below 0.00001.
        /// </summary>
        private double _projectionPrecision = 0.0001;

        /// <summary>
        /// Create a BSpline3D projection for fast nearest neighbor lookup of points in 2D and 3D space
        /// </summary>
        /// <param name="spline">BSpline to project to</param>
        /// <param name="perpendicularToGradient">If true, only points are projected perpendicular to the gradient of the spline</param>
        /// <returns>New BSpline3DProjection</returns>
        public static BSplineProjection CreateProjection(BSpline spline, bool perpendicularToGradient)
        {
            // Uses a lookupPrecision of 1 and a tree depth cap of 15, which gives at most 2^15 =
            // 32768 samples.
            return CreateProjection(spline, perpendicularToGradient, 1, 15);
        }

        /// <summary>
        /// Create a BSpline3D projection for fast and precise nearest neighbor lookup of points in 2D and 3D space
        /// </summary>
        /// <param name="spline">BSpline to project to</param>
        /// <param name="perpendicularToGradient">If true, only points are projected perpendicular to the gradient of the spline</param>
        /// <param name="lookupPrecision">Precision during hierarchy buildup (balanced KD Tree)</param>
        /// <param name="maxTreeDepth">Maximum permitted tree depth during hierarchy buildup (balanced KD tree)</param>
        /// <returns>New BSpline3DProjection</returns>
        public static BSplineProjection CreateProjection(BSpline spline, bool perpendicularToGradient, double lookupPrecision, int maxTreeDepth)
        {
            if (spline == null)
            {
                throw new ArgumentNullException(nameof(spline));
            }
            // Evaluation and Length() need at least two data points, so shorter splines are
            // rejected before any sampling.
            if (spline.NumDataPoints < 2)
            {
                throw new ArgumentException("invalid spline", nameof(spline));
            }

            // determine the optimal number of nodes to allocate based on the spline length and the lookup precision
            double splineLength = spline.Length();
            // Example: a 1000 m spline with lookupPrecision 1 gives h = 9 and 512 nodes.
            int numberOfNodes = GetOptimalNumberOfNodes(splineLength, lookupPrecision, maxTreeDepth);
            // With the numbers above this is 1 / 512, about the parametric spacing of the samples,
            // and it becomes the initial probe width used by Project.
            double lookupPointDistance = 1.0 / numberOfNodes;

            // create array of parametric positions
            var data = new NodeData<double>[numberOfNodes];
            for (int i = 0; i < numberOfNodes; i++)
            {
                // Dividing by numberOfNodes - 1 samples both ends, so parameters 0 and 1 are
                // always in the tree; numberOfNodes is at least 2, so the divisor is never zero.
                double param = i / (double)(numberOfNodes - 1);
                Point3D p = spline.EvaluateAtParametric(param);
                // The key is the full XYZ position or only XY, to match the dimension given to the
                // tree below; the payload is the parameter that NearestNeighbor returns to
                // Project.
                data[i] = perpendicularToGradient ? new NodeData<double>(p.ToArray(), param) : new NodeData<double>(new double[] {p.X, p.Y}, param);
            }

            // create hierarchy
            int dimension = perpendicularToGradient ? 3 : 2;
            // The dimension must match the key length chosen above, 3 or 2.
            var lookup = new BalancedKdTree<double>(data, dimension);

            return new BSplineProjection(spline, perpendicularToGradient, lookup, lookupPointDistance, numberOfNodes);
        }

        /// <summary>
        /// Determines the optimal number of nodes in the balanced KD tree
        /// </summary>
        /// <param name="splineLength">Length of the reference spline</param>
        /// <param name="lookupPrecision">Precision parameter, determines how many nodes are created</param>
        /// <param name="maxTreeDepth">Maximum allowed tree depth</param>
        /// <returns>a pure power of 2 that can serve as number of nodes for the underlying <see cref="BalancedKdTree{T}"/></returns>
        /// <remarks>Subsequent calls with identical arguments always return the same value, based on the given optimization heuristic.
        /// Note that the number of nodes increases logarithmically with the length of the spline </remarks>
        internal static int GetOptimalNumberOfNodes(double splineLength, double lookupPrecision, int maxTreeDepth)
        {
            // A negative length is rejected here; a length of zero is not.
            if (splineLength < 0)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "spline length must be greater/equal zero, but got {0}", splineLength);
                throw new ArgumentOutOfRangeException(nameof(splineLength), message);
            }

            // determine number of hierarchy levels (based on the precision)
            int h = (int)(Math.Log10(splineLength / lookupPrecision) / 0.30102999566398120);
            // Caps the depth so that a long spline or a fine precision cannot allocate an
            // unbounded number of nodes.
            if (h > maxTreeDepth)
            {
                h = maxTreeDepth;
            }

            // num nodes = 2^h
            int numNodes = 2;
            // Doubles h - 1 times starting from 2, so the result is 2^h for h of 1 or more; any
            // smaller h, such as a length below twice lookupPrecision, returns 2.
            for(int i=1;i<h;i++)
            {
                numNodes *= 2;
            }
            return numNodes;
        }

        /// <summary>
        /// Internal so that instances come only from CreateProjection, which builds a matching
        /// tree, parameter payloads and probe width.
        /// </summary>
        internal BSplineProjection(BSpline bspline, bool is3D, BalancedKdTree<double> inverseLookup, double lookupPointDistance, int numberOfNodes)
        {
            BSpline = bspline;
            Is3D = is3D;
            _bsplineLength = bspline.Length();
            InverseLookup = inverseLookup;
            _initialIntervalWidth = lookupPointDistance;
            NumberOfNodes = numberOfNodes;
        }

        internal BSpline BSpline { get; }

        internal BalancedKdTree<double> InverseLookup { get; }

        /// <summary>
        /// Gets a value indicating whether points are projected in 3D space.
        /// </summary>
        /// <value>
        /// <c>true</c> if points are projected in 3D space; <c>false</c> if they are projected in the horizontal plane.
        /// </value>
        public bool Is3D { get; }

        /// <summary>
        /// Gets the number of nodes.
        /// </summary>
        /// <value>
        /// The number of nodes.
        /// </value>
        public int NumberOfNodes { get; }

        /// <summary>
        /// Specifies the location precision when projecting points, default value is 0.0001 (one tenth of a millimeter).
        /// </summary>
        public double ProjectionPrecision
        {
            get => _projectionPrecision;
            set
            {
                // The check runs before the value is stored, so a rejected value leaves the
                // previous precision in place.
                if (value < MinimumProjectionPrecision)
                {
                    string msg = string.Format(CultureInfo.InvariantCulture, "projection precision {0} is smaller than minimum allowed value {1}", value, MinimumProjectionPrecision);
                    throw new ArgumentOutOfRangeException(nameof(value), msg);
                }

                _projectionPrecision = value;
            }
        }

        /// <summary>
        /// Project the given point onto the B-Spline curve
        /// </summary>
        /// <param name="point">The point of interest</param>
        /// <returns>BSplineProjectionResult containing information about the projection location on the spline as well as the projection vector, tangent and rotation angle</returns>
        public BSplineProjectionResult Project(Point3D point)
        {
            // Without extrapolation the parameter is clamped to [0,1], so the result always lies
            // on the spline itself.
            return Project(point, false);
        }

        /// <summary>
        /// Project the given point onto the B-Spline curve
        /// </summary>
        /// <param name="point">The point of interest</param>
        /// <param name="extrapolate">If true, will also consider the projection point outside the spline interval</param>
        /// <returns>BSplineProjectionResult containing information about the projection location on the spline as well as the projection vector, tangent and rotation angle.
        /// Also includes a parameter value in case the point was extrapolated outside the spline interval.</returns>
        public BSplineProjectionResult Project(Point3D point, bool extrapolate)
        {
            // location on the parametric spline
            // estimate match; we always initialize an interval of this width
            double tau = InverseLookup.NearestNeighbor(Is3D ? point.ToArray() : point.ToArray2D());
            double probeIntervalWidth = _initialIntervalWidth;
            // The distance function is chosen once per call, so the loop does not branch on mode;
            // it returns squared distances, which skips a square root on every probe, and the 2D
            // variants ignore Z.
            Func<double, Point3D, double> sdist;
            if (Is3D)
            {
                if (extrapolate)
                {
                    sdist = (t, p) => BSpline.ExtrapolateAtParametric(t).SquaredDistance(p);
                }
                else
                {
                    sdist = (t, p) => BSpline.EvaluateAtParametric(t).SquaredDistance(p);
                }
            }
            else
            {
                if (extrapolate)
                {
                    sdist = (t, p) => BSpline.ExtrapolateAtParametric(t).SquaredDistance2D(p);
                }
                else
                {
                    sdist = (t, p) => BSpline.EvaluateAtParametric(t).SquaredDistance2D(p);
                }
            }

            // compute squared distance
            double sqDist = sdist(tau, point);
            // Remembers whether the previous iteration moved tau; it decides how the width is
            // changed after a hit.
            bool hadMatch = false;

            // 1D gradient descent
            while (probeIntervalWidth * _bsplineLength > ProjectionPrecision)
            {
                // match found in current search?
                bool match = false;

                // left neighborhood
                double x1 = extrapolate ? tau - probeIntervalWidth / 2 : Math.Max(tau - probeIntervalWidth / 2, 0);
                // Left probe at half the width below tau, clamped at 0 unless extrapolating.
                double sqDist1 = sdist(x1, point);

                // The strict comparison means a tie keeps the current tau, so equal distances
                // never move the estimate.
                if (sqDist1 < sqDist)
                {
                    match = true;
                    tau = x1;
                    sqDist = sqDist1;
                }

                // right neighborhood
                double x2 = extrapolate ? tau + probeIntervalWidth / 2 : Math.Min(tau + probeIntervalWidth / 2, 1);
                // Measured from tau after the left step, so a single iteration can move left and
                // then right again.
                double sqDist2 = sdist(x2, point);

                if (sqDist2 < sqDist)
                {
                    match = true;
                    tau = x2;
                    sqDist = sqDist2;
                }

                // Only reachable when extrapolating, because the clamps keep tau in [0,1]
                // otherwise; it stops a search that keeps running away from the spline.
                if (tau < -20 || tau > 20)
                {
                    Debug.Print("stopped iteration; too far away");
                    break;
                }

                if (!match)
                {
                    // Example: a width w that misses on both sides becomes w/2, and the loop ends
                    // once width times spline length is at or below ProjectionPrecision.
                    probeIntervalWidth /= 2;
                }
                else
                {
                    // noise reduction, only do it on a match and if the previous step had no match
                    if (!hadMatch)
                    {
                        // Only the first hit after a miss shrinks the width, by 0.8; a run of hits
                        // keeps the width, so the estimate can keep moving in steps of the same
                        // size. Example: w, then a miss gives w/2, a hit gives 0.4w, another hit
                        // keeps 0.4w.
                        probeIntervalWidth *= 0.8;
                    }
                }

                hadMatch = match;
            }

            // The square root is taken once, on the best squared distance; in 2D mode this is the
            // horizontal distance only.
            double distance = Math.Sqrt(sqDist);

            // however, we need the point on the spline for the caller
            Point3D splinePoint = extrapolate ? BSpline.ExtrapolateAtParametric(tau, out Vector3D tangent) : BSpline.EvaluateAtParametric(tau, out tangent);

            // In 2D mode the stored spline point still has its Z value, while Distance measures
            // only the horizontal gap.
            return new BSplineProjectionResult(tau, point, splinePoint, tangent, distance, Is3D);
        }
    }

    /// <summary>
    /// Holds the result data after a call to the BSplineProjection.Project method.
    /// </summary>
    public class BSplineProjectionResult
    {
        /// <summary>
        /// The flag is kept so that the derived properties know whether to drop Z.
        /// </summary>
        public BSplineProjectionResult(double parametricSplineLocation, Point3D originalPoint, Point3D pointOnSpline, Vector3D tangent, double distance, bool is3D)
        {
            _is3D = is3D;
            ParametricSplineLocation = parametricSplineLocation;
            OriginalPoint = originalPoint;
            PointOnSpline = pointOnSpline;
            Tangent = tangent;
            Distance = distance;
        }

        /// <summary>
        /// Lies in [0,1] unless the projection was computed with extrapolation.
        /// </summary>
        public double ParametricSplineLocation { get; }

        public Point3D OriginalPoint { get; }

        public Point3D PointOnSpline { get; }

        public Vector3D Tangent { get; }

        public Vector3D ProjectionDirection
        {
            get
            {
                // Built from the original point and the spline point; CalculateCoordinateOffset
                // takes this vector as the difference it splits into track components.
                var v = new Vector3D(OriginalPoint, PointOnSpline);
                // In 2D mode the Z component is dropped, so height differences do not affect the
                // angle or the length checks.
                return _is3D ? v : Flatten(v);
            }
        }

        public double Distance { get; }

        /// <summary>
        /// Gets the projection - tangent angle. This angle can be useful for identifying where the projection point can be found with respect of to the spline.
        /// If the angle is between 90°(pi/2) and 270°(3pi/2), the projection point is before the starting point,
        /// otherwise, the projection point is on the spline after the starting point
        /// </summary>
        public double ProjectionTangentAngle
        {
            get
            {
                // The angle between the negated projection vector and the tangent, with the
                // tangent also flattened in 2D mode; a true perpendicular foot point gives pi/2,
                // which IsValid tests for.
                return (_is3D) ? Vector3D.Angle(-ProjectionDirection, Tangent) : Vector3D.Angle(-ProjectionDirection, Flatten(Tangent));
            }
        }

        /// <summary>
        /// Calculate the lateral, horizontal and height offset of this projection with respect to the coordinate system along the track
        /// </summary>
        /// <param name="inclinationCw">The local inclination</param>
        /// <returns>The 3D offset</returns>
        public CoordinateOffset3D CalculateCoordinateOffset(double inclinationCw)
        {
            // _is3D indicates that we're projecting within 3D (projection plane = perpendicular to tangent)
            // in the case of _is3D == false, the projection plane is given by perpendicular to the gradient
            Vector3D right, forward, up;
            // Builds the right, forward and up axes from the tangent, passing true for the cant
            // flag and the caller's inclination.
            Track.TrackInfo.LocalTrackInfoBase.ComputeCoordinateSystem(Tangent, _is3D, true, inclinationCw, out right, out forward, out up);
            // Solves for the coordinates of the projection vector in that frame, not just its dot
            // products, so axes that are not orthogonal still give exact components.
            return CoordinateOffset3D.Calculate(right, forward, up, ProjectionDirection);
        }

        /// <summary>
        /// Determines whether this instance has a valid match. Does not test for monotony, depending on the shape of the curve there may be
        /// multiple valid matches for each test point.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // empirical...
            double buffer = 0.000523599 / Math.Min(Math.Max(Distance, 0.001), 10.0);

            // if the parametric location is out of range (0,1), we allow for no validity by doubling the uncertainty buffer
            if (ParametricSplineLocation < 0 || ParametricSplineLocation > 1)
            {
                // Example: a parameter of 1.2 turns a tolerance of 0.000523599 into 0.001047198.
                buffer *= 2.0;
            }

            // Uses a fixed distance threshold of 0.001 together with the tolerance computed above.
            return IsValid(buffer, 0.001);
        }

        /// <summary>
        /// Determines whether this instance has a valid match
        /// Does not test for monotony, depending on the shape of the curve there may be multiple valid matches for each test point.
        /// </summary>
        /// <param name="angularToleranceInRadians">The angular tolerance.</param>
        /// <param name="distanceThreshold">The distance threshold.</param>
        /// <returns></returns>
        public bool IsValid(double angularToleranceInRadians, double distanceThreshold)
        {
            // A projection vector shorter than the threshold counts as valid whatever its angle,
            // because a near-zero vector gives no usable direction; otherwise the angle must be
            // within tolerance of pi/2.
            return this.ProjectionDirection.Length() < distanceThreshold || Math.Abs(this.ProjectionTangentAngle - Math.PI / 2.0) < angularToleranceInRadians;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The angle is converted from radians to degrees for display.
            return string.Format(CultureInfo.InvariantCulture, "{0}, d={1}, angle={2:F}°", PointOnSpline, Distance, ProjectionTangentAngle * 180 / Math.PI);
        }

        private readonly bool _is3D;

        /// <summary>
        /// Zeroes Z while keeping X and Y, which puts a vector in the horizontal plane for 2D-mode
        /// results.
        /// </summary>
        private static Vector3D Flatten(Vector3D p)
        {
            return new Vector3D(p.X, p.Y, 0);
        }
    }
}
