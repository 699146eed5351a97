/*
 * Finds the local station where a measuring plane, fixed relative to the inner edge of the left or
 * right rail, passes through a given point, and the station where a fixed absolute plane crosses
 * the track centre. Both searches start from a coarse projection onto the track. They then step
 * the station along the track, rebuilding the track frame at each new station, until the signed
 * plane distance falls below ProjectionPrecision or MaxIterations is exceeded.
 * ComputeAbsolutePlane turns the relative plane into an absolute one from the track's right,
 * forward and up directions at the current station. Results wrap the converged track information
 * with the query point, the plane and the iteration count, and can express the point as offsets
 * from a rail.
 */
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using System;

namespace Brimeto.Rw.Core.Track.Projections
{
    /// <summary>
    /// All fields are readonly and set in the constructor, including the absolute planes at both
    /// track ends, so both search methods can be called repeatedly on one instance.
    /// </summary>
    public class LocalTrackPlaneProjection
    {
        /// <summary>
        /// Convergence threshold on the signed plane distance, in the track's length unit. A search
        /// stops once the plane lies closer than this to the point or to the track centre.
        /// </summary>
        public const double ProjectionPrecision = 0.0001;
        /// <summary>
        /// Upper bound on correction steps per search; exceeding it makes the Try methods return
        /// false with a null result.
        /// </summary>
        public const int MaxIterations = 100;

        private readonly LocalBSplineTrack _localTrack;
        /// <summary>
        /// Absolute planes at the first and last local station. TryValidateBounds uses them to
        /// decide whether a point lies outside the track's range before a station is clamped to an
        /// end.
        /// </summary>
        private readonly Plane3D _trackStartPlane;
        private readonly Plane3D _trackEndPlane;
        /// <summary>
        /// Supplies only the starting station for the iterative searches.
        /// </summary>
        private readonly LocalTrackProjection _localProjector;

        /// <summary>
        /// A null scanner geometry yields a null plane, which the chained constructor rejects with
        /// ArgumentException. That constructor runs first, so its checks and end-plane computations
        /// happen before the left-side check below.
        /// </summary>
        public LocalTrackPlaneProjection(LocalBSplineTrack localTrack, ScanGeometry scannerGeometry, Side fixedSide, int scannerDeviceId)
            : this(localTrack, scannerGeometry?.ComputeRelativeScannerPlane(scannerDeviceId), fixedSide)
        {
            // Only Left is accepted for scanner-derived planes, although the plane-based
            // constructor also accepts Right.
            if (fixedSide != Side.Left)
                throw new ArgumentException($"Scanning backwards (odometer runs negative) is not allowed.");
        }

        public LocalTrackPlaneProjection(LocalBSplineTrack localTrack, Plane3D planeRelativeToFixedSide, Side fixedSide)
        {
            // Any other Side value is rejected, since ComputeAbsolutePlane and
            // ComputeDeltaLocalChainage handle only these two.
            if (fixedSide != Side.Left && fixedSide != Side.Right)
                throw new ArgumentException($"fixed side is {fixedSide}");

            if (planeRelativeToFixedSide == null || planeRelativeToFixedSide.IsUndefined)
                throw new ArgumentException($"plane is {planeRelativeToFixedSide}");

            // Y is the normal's component along the local forward axis, which ComputeAbsolutePlane
            // maps onto the track's forward direction, or backward for the right side.
            double normalYComponent = planeRelativeToFixedSide.NormalVector.Y;
            // Negating the normal keeps the same set of points but makes Y non-negative. This
            // fixes the sign of SignedDistance relative to the forward axis for every later step.
            if (normalYComponent < 0.0)
            {
                planeRelativeToFixedSide = new Plane3D(planeRelativeToFixedSide.Point, -planeRelativeToFixedSide.NormalVector);
                normalYComponent = planeRelativeToFixedSide.NormalVector.Y;
            }

            const double almostZeroY = 0.5; // if y-component is smaller than this, we are close to perpendicular to track direction
            // A normal whose forward component is at most 0.5 lets the plane distance change too
            // slowly with station for the stepping. For a unit normal, the accepted planes are
            // tilted less than 60 degrees from the track's cross-section.
            if (Math.Abs(normalYComponent) <= almostZeroY)
                throw new NotSupportedException("plane is almost aligned with track direction");

            // compute angle-velocity correction
            PlaneAngleVelocityCorrectionFactor = 1.0 / normalYComponent;

            // The null check comes before the end-plane evaluation below, which dereferences
            // localTrack.
            _localTrack = localTrack ?? throw new ArgumentNullException();
            PlaneRelativeToFixedSide = planeRelativeToFixedSide;
            FixedSide = fixedSide;
            // The end planes are computed once here for the bounds checks, not on every
            // projection.
            _trackStartPlane = ComputeAbsolutePlane(localTrack.EvaluateAtLocalStation(localTrack.LocalBeginStation), planeRelativeToFixedSide, fixedSide);
            _trackEndPlane = ComputeAbsolutePlane(localTrack.EvaluateAtLocalStation(localTrack.LocalEndStation), planeRelativeToFixedSide, fixedSide);
            // A coarse precision of 0.1 suffices because the result only seeds the iteration.
            _localProjector = new LocalTrackProjection(localTrack, 0.1);
        }

        /// <summary>
        /// The plane after the possible normal flip, so its normal Y is always above 0.5. It is
        /// expressed in the fixed rail's local frame.
        /// </summary>
        public Plane3D PlaneRelativeToFixedSide { get; }

        public Side FixedSide { get; }

        /// <summary>
        /// Equals 1 / normal Y, which lies in [1, 2) for a unit normal. Moving the station by s
        /// shifts the plane along its normal by about s times Y, so a signed distance d is closed
        /// by a step of d times this factor: Y = 0.8 gives 1.25, and d = 0.04 then gives a step of
        /// 0.05.
        /// </summary>
        public double PlaneAngleVelocityCorrectionFactor { get; }

        /// <summary>
        /// Each step evaluates the track frame, places the relative plane at the fixed rail, and
        /// shifts the station by the signed distance times the correction factor. It returns false
        /// with a null result after MaxIterations steps, or when the station leaves the track and
        /// the point lies beyond that end's plane. Zero iterations means the coarse starting
        /// station already met the precision.
        /// </summary>
        public bool TryProject(Point3D point, out ILocalTrackPlaneProjectionResult result)
        {
            if (point.IsUndefined)
                throw new ArgumentException("point is undefined");

            // initial projection, search is run only once while properly identifying
            // the (bspline) station closest to the query point
            var approxProjection = _localProjector.Project(point, perpendicularToGradient: true);

            int iterations = 0;

            // get initial estimate of the local chainage, before we start iterating to find the correct one
            double localStation = approxProjection.LocalStation;
            var currentTrackInfo = _localTrack.EvaluateAtLocalStation(localStation);

            // A local copy of the relative plane; it is re-placed at each new station but never
            // changed itself.
            Plane3D absolutePlaneRelativeToFixedSide = PlaneRelativeToFixedSide;
            var currentPlane = ComputeAbsolutePlane(currentTrackInfo, absolutePlaneRelativeToFixedSide, FixedSide);

            // signed distance from plane to point
            var distance = currentPlane.SignedDistance(point);

            // The loop exits as soon as the distance drops below ProjectionPrecision, so the
            // returned track info is the one whose plane passed this test.
            while (Math.Abs(distance) >= ProjectionPrecision)
            {
                // check number of iterations
                ++iterations;
                if (iterations > MaxIterations)
                {
                    result = null;
                    return false;
                }

                // extrapolate by the correction factor (/pitch angle correction) when the point is behind/in-front of the plane
                double deltaLocalChainage = ComputeDeltaLocalChainage(distance);
                // Example with Left and factor 1.25: a distance of 0.04 moves the station 0.05
                // forward. With Right the sign reverses because the frame's forward axis is
                // mirrored.
                localStation += deltaLocalChainage;

                // check if new chainage is within boundaries
                if (!TryValidateBounds(ref localStation, point))
                {
                    result = null;
                    return false;
                }

                // adjust to next level (and succeed)
                currentTrackInfo = _localTrack.EvaluateAtLocalStation(localStation);
                // Plane and distance are recomputed together, so the loop condition always refers
                // to the current station.
                currentPlane = ComputeAbsolutePlane(currentTrackInfo, absolutePlaneRelativeToFixedSide, FixedSide);
                distance = currentPlane.SignedDistance(point);
            }

            // OriginalPoint is the query point itself, not its position on the track; the track
            // info belongs to the last evaluated station.
            result = new LocalTrackPlaneProjectionResult(point, currentTrackInfo, currentPlane, iterations);
            return true;
        }

        /// <summary>
        /// Runs a Newton iteration on the station so that the track centre lies on absolutePlane,
        /// taking the distance's derivative per unit station as the dot product of forward
        /// direction and plane normal. It fails at the iteration limit, when that dot product is
        /// below 0.5 in magnitude, or once the station has been clamped to a track end twice in
        /// total.
        /// </summary>
        public bool TryIntersectAbsolutePlane(Plane3D absolutePlane, out ILocalTrackPlaneProjectionResult result)
        {
            if (absolutePlane.IsUndefined)
                throw new ArgumentException("plane is undefined");

            var localBegin = _localTrack.LocalBeginStation;
            var localEnd = _localTrack.LocalEndStation;

            // The plane's own point seeds the coarse projection and becomes OriginalPoint of the
            // result.
            var point = absolutePlane.Point;
            ILocalTrackInfo projection = _localProjector.Project(point, perpendicularToGradient: true);

            int iterations = 0;

            // count the iterations that were clamped to the track ends
            int endIterations = 0;

            // Distance is measured from the track centre, since the search is for the centre's
            // crossing.
            var distance = absolutePlane.SignedDistance(projection.TrackCenter);

            while (Math.Abs(distance) >= ProjectionPrecision)
            {
                // check number of iterations
                bool reachedMaxIters = ++iterations > MaxIterations;
                if (reachedMaxIters)
                {
                    result = null;
                    return false;
                }

                // derivative (direction forward has normalized inner product)
                double derivative = Vector3D.DotProduct(projection.DirectionForward, absolutePlane.NormalVector);
                // The 0.5 threshold also keeps each step at most twice the current distance. The
                // check is skipped when the starting station already meets the precision.
                if (Math.Abs(derivative) < 0.5)
                {
                    // degenerate case
                    result = null;
                    return false;
                }

                // Example: distance 0.3 and derivative 0.6 give delta -0.5, moving the station
                // half a unit backwards.
                double delta = -distance / derivative;
                double newLocal = projection.LocalStation + delta;

                // bound new chainage
                if (newLocal < localBegin)
                {
                    newLocal = localBegin;
                    ++endIterations;
                }
                else if (newLocal > localEnd)
                {
                    newLocal = localEnd;
                    ++endIterations;
                }

                // bail-out
                if (endIterations >= 2)
                {
                    // Clamps are counted over the whole search, whichever end is hit. After a
                    // single clamp the search continues from that end station.
                    result = null;
                    return false;
                }

                // next level (and succeed)
                projection = _localTrack.EvaluateAtLocalStation(newLocal);
                distance = absolutePlane.SignedDistance(projection.TrackCenter);
            }

            // The result carries the absolute plane unchanged, with iterations counting the Newton
            // steps taken.
            result = new LocalTrackPlaneProjectionResult(point, projection, absolutePlane, iterations);
            return true;
        }

        /// <summary>
        /// Clamps nextLc through ref into [LocalBeginStation, LocalEndStation] and returns true. If
        /// the station went past an end and the point lies beyond that end's plane, it returns
        /// false and nextLc keeps the out-of-range value.
        /// </summary>
        private bool TryValidateBounds(ref double nextLc, Point3D point)
        {
            double trackLocalBegin = _localTrack.LocalBeginStation;
            double trackLocalEnd = _localTrack.LocalEndStation;

            if (nextLc < trackLocalBegin)
            {
                // check if the point is above plane at start of track, in this case we've got a match
                if (IsPointBeyondStartPlane(point))
                    return false;

                nextLc = trackLocalBegin;
                return true;
            }

            if (nextLc > trackLocalEnd)
            {
                // check if the point is below plane at the end of the track, in this case we've got a match
                if (IsPointBeyondEndPlane(point))
                    return false;

                nextLc = trackLocalEnd;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Beyond the start means the step computed from the start plane would move the station
        /// backwards, before the track's first station.
        /// </summary>
        private bool IsPointBeyondStartPlane(Point3D point)
        {
            var signedDistance = _trackStartPlane.SignedDistance(point);
            return ComputeDeltaLocalChainage(signedDistance) < 0.0;
        }

        /// <summary>
        /// Beyond the end means the step from the end plane would move the station forward, past
        /// the last station.
        /// </summary>
        private bool IsPointBeyondEndPlane(Point3D point)
        {
            var signedDistance = _trackEndPlane.SignedDistance(point);
            return ComputeDeltaLocalChainage(signedDistance) > 0.0;
        }

        /// <summary>
        /// Converts a signed plane distance into a station step. The sign flips for Right because
        /// the mirrored forward axis makes a positive distance mean the point lies behind the
        /// plane.
        /// </summary>
        private double ComputeDeltaLocalChainage(double planeDistance)
        {
            double pitchAngleCorrection = PlaneAngleVelocityCorrectionFactor;

            switch (FixedSide)
            {
                case Side.Left:
                    return planeDistance * pitchAngleCorrection;
                case Side.Right:
                    return -planeDistance * pitchAngleCorrection;
                default:
                    throw new ArgumentException($"fixedSide is {FixedSide}");
            }
        }

        /// <summary>
        /// Places a plane given in the fixed rail's local frame into absolute coordinates at one
        /// station. Local x, y and z run along the track's right, forward and up directions, with
        /// the origin at the fixed rail's inner edge.
        /// </summary>
        internal static Plane3D ComputeAbsolutePlane(ILocalTrackInfo trackInfo, Plane3D planeRelativeToFixedSide, Side fixedSide)
        {
            var dirRight = trackInfo.DirectionRight;
            var dirForward = trackInfo.DirectionForward;
            var dirUpwards = trackInfo.DirectionUpwards;

            Point3D pointOnPlane;
            Matrix3D absoluteToLocal;
            switch (fixedSide)
            {
                case Side.Left:
                    // The rows hold the X, Y and Z components of right, forward and up, so a local
                    // vector (x, y, z) becomes x*right + y*forward + z*up.
                    absoluteToLocal = new Matrix3D(dirRight.X, dirForward.X, dirUpwards.X,
                                                   dirRight.Y, dirForward.Y, dirUpwards.Y,
                                                   dirRight.Z, dirForward.Z, dirUpwards.Z);
                    pointOnPlane = trackInfo.LeftRailAtInnerEdge;
                    break;
                case Side.Right:
                    // Negating right and forward mirrors the frame about the up axis. Local x then
                    // points from either rail toward the track centre, and local y runs backwards
                    // on the right side.
                    absoluteToLocal = new Matrix3D(-dirRight.X, -dirForward.X, dirUpwards.X,
                                                   -dirRight.Y, -dirForward.Y, dirUpwards.Y,
                                                   -dirRight.Z, -dirForward.Z, dirUpwards.Z);
                    pointOnPlane = trackInfo.RightRailAtInnerEdge;
                    break;
                default:
                    throw new ArgumentException($"fixed side = {fixedSide}");
            }

            var localPlane = planeRelativeToFixedSide;
            var absoluteNormalVector = absoluteToLocal * localPlane.NormalVector;
            // The plane's point is rotated and then shifted by the rail point; the normal is a
            // direction and is only rotated.
            var absolutePointOnPlane = absoluteToLocal * localPlane.Point + pointOnPlane;
            return new Plane3D(absolutePointOnPlane, absoluteNormalVector);
        }
    }

    /// <summary>
    /// A read-only result that delegates every ILocalTrackInfo member to the track info of the
    /// converged station, adding the query point, the plane and the iteration count.
    /// </summary>
    internal class LocalTrackPlaneProjectionResult : ILocalTrackPlaneProjectionResult, ILocalTrackInfo
    {
        private readonly ILocalTrackInfo _trackInfo;

        internal LocalTrackPlaneProjectionResult(Point3D originalPoint, ILocalTrackInfo trackInfo, Plane3D plane, int iterationsUntilConverged)
        {
            OriginalPoint = originalPoint;
            _trackInfo = trackInfo;
            Plane = plane;
            IterationsUntilConverged = iterationsUntilConverged;
        }

        public Point3D OriginalPoint { get; }

        public Plane3D Plane { get; }

        public int IterationsUntilConverged { get; }

        /// <summary>
        /// The offset from the fixed rail with both perpendicular options set.
        /// </summary>
        public CoordinateOffset3D MeasureOffsetForImuDataProcessor(Side fixedSide)
        {
            return MeasureOffsetToFixedSide(fixedSide, perpendicularToGradient: true, perpendicularToCant: true);
        }

        public CoordinateOffset3D MeasureOffsetToFixedSide(Side fixedSide, bool perpendicularToGradient, bool perpendicularToCant)
        {
            switch (fixedSide)
            {
                case Side.Left:
                    return MeasureOffset(LeftRailAtInnerEdge, perpendicularToGradient, perpendicularToCant);
                case Side.Right:
                    return MeasureOffset(RightRailAtInnerEdge, perpendicularToGradient, perpendicularToCant);
                default:
                    throw new ArgumentException($"fixed side {fixedSide}");
            }
        }

        /// <summary>
        /// Expresses OriginalPoint minus referencePoint in the track frame chosen by the two flags,
        /// returning its components along right, forward and up as (u, v, w).
        /// </summary>
        public CoordinateOffset3D MeasureOffset(Point3D referencePoint, bool perpendicularToGradient, bool perpendicularToCant)
        {
            LocalTrackInfoBase.ComputeCoordinateSystem(DirectionForward, perpendicularToGradient, perpendicularToCant, Inclination,
                out Vector3D dirRight, out Vector3D dirForward, out Vector3D dirUpwards);

            // Solving with SVD finds u, v and w with u*right + v*forward + w*up equal to delta.
            // This holds even if the frame built from the flags is not orthogonal, where plain dot
            // products would not.
            var localToAbs = new SVD(new[] { new[] { dirRight.X, dirForward.X, dirUpwards.X },
                                                                        new[] { dirRight.Y, dirForward.Y, dirUpwards.Y },
                                                                        new[] { dirRight.Z, dirForward.Z, dirUpwards.Z } });
            
            // difference between the original point and the reference point
            var delta = new double[] { OriginalPoint.X - referencePoint.X,
                                                        OriginalPoint.Y - referencePoint.Y,
                                                        OriginalPoint.Z - referencePoint.Z};
            // Example with axes equal to the absolute X, Y and Z: a delta of (0.1, 0, 0.2) gives u
            // = 0.1, v = 0 and w = 0.2.
            var uvw = localToAbs.Solve(delta);
            double u = uvw[0];
            double v = uvw[1];
            double w = uvw[2];
            return new CoordinateOffset3D(u, v, w);
        }

        /// <summary>
        /// The remaining members pass straight through to the wrapped track info.
        /// </summary>
        public double ParametricSplineLocation => _trackInfo.ParametricSplineLocation;
        public double LocalStation => _trackInfo.LocalStation;
        public Point3D LeftRailAtInnerEdge => _trackInfo.LeftRailAtInnerEdge;
        public Point3D LeftRailAtMidOfRailHead => _trackInfo.LeftRailAtMidOfRailHead;
        public Point3D TrackCenter => _trackInfo.TrackCenter;
        public Point3D RightRailAtInnerEdge => _trackInfo.RightRailAtInnerEdge;
        public Point3D RightRailAtMidOfRailHead => _trackInfo.RightRailAtMidOfRailHead;
        public double Inclination => _trackInfo.Inclination;
        public double Gauge => _trackInfo.Gauge;
        public GaugeExtensionDetails GaugeExtension => _trackInfo.GaugeExtension;
        public double ReferenceGauge => _trackInfo.ReferenceGauge;
        public double CantBase => _trackInfo.CantBase;
        public double BearingAngle => _trackInfo.BearingAngle;
        public double GradientAngle => _trackInfo.GradientAngle;
        public Side HeightReferenceRail => _trackInfo.HeightReferenceRail;
        public Side PositionReferenceRail => _trackInfo.PositionReferenceRail;
        public Vector3D DirectionRight => _trackInfo.DirectionRight;
        public Vector3D DirectionForward => _trackInfo.DirectionForward;
        public Vector3D DirectionUpwards => _trackInfo.DirectionUpwards;

        public Point3D TransformPointFromAxis3D(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _trackInfo.TransformPointFromAxis3D(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public Point3D TransformPointFromCenter(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _trackInfo.TransformPointFromCenter(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public Point3D TransformPoint(Point3D reference, double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _trackInfo.TransformPoint(reference, lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public double GetCant(Factory.DesignTrackType trackType)
        {
            return _trackInfo.GetCant(trackType);
        }

        public double GetSignedCant()
        {
            return _trackInfo.GetSignedCant();
        }

        public double GetCant()
        {
            return _trackInfo.GetCant();
        }

        public double GetCantOffset()
        {
            return _trackInfo.GetCantOffset();
        }

        public double GetCantVirtual(Side virtualHeightReferenceRail)
        {
            return _trackInfo.GetCantVirtual(virtualHeightReferenceRail);
        }

        public Point3D GetTrackAxis(Factory.DesignTrackType trackType)
        {
            return _trackInfo.GetTrackAxis(trackType);
        }

        public Point3D GetTrackAxis3D()
        {
            return _trackInfo.GetTrackAxis3D();
        }

        public Point3D GetTrackAxisDbStd()
        {
            return _trackInfo.GetTrackAxisDbStd();
        }

        public Point3D GetTrackAxisVirtual(Side virtualPositionReferenceRail, Side virtualHeightReferenceRail, bool elevationFromGradient)
        {
            return _trackInfo.GetTrackAxisVirtual(virtualPositionReferenceRail, virtualHeightReferenceRail, elevationFromGradient);
        }

        public double GetElevationOnGradient()
        {
            return _trackInfo.GetElevationOnGradient();
        }

        public double GetElevationOnGradientVirtual(Side virtualHeightReferenceRail)
        {
            return _trackInfo.GetElevationOnGradientVirtual(virtualHeightReferenceRail);
        }

        /// <summary>
        /// Invariant formatting keeps the decimal point independent of the current culture; the
        /// station shows three decimals, so 12.3456 prints as lc=12.346m.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0} @ lc={1:F3}m {2}", OriginalPoint, LocalStation, Plane);
        }
    }
}
