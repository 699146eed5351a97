/*
 * Turns a series of trolley prism readings into track-center infos. A B-spline is fitted through
 * the readings that lie at least MinDistance apart. Readings kept as spline points are evaluated
 * at their knot, and the others are projected onto the spline. At each reading, a frame is built
 * from the spline tangent and the cant. An optional narrow-curve correction, taken from the
 * spline's lateral deviation half a bearing spacing ahead, is added to the measured gauge. The
 * prism point is then shifted by its relative position and by half the gauge to reach the track
 * center. GetAllTrackInfos collects the lazy sequence into one array entry per reading.
 */
namespace Brimeto.Rw.Core.Track.Prism
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Factory;
    using Interpolation.Parametric;
    using Brimeto.Rw.Core.Projections;
    using TrackInfo;
    using VectorMath;
    using VectorMath.Geometry;

    public class PrismReduction
    {
        public enum GaugeCorrectionMode
        {
            None = 0,
            GedoCe1 = 1,
            GedoCe2 = 2,
            TrackBar = 3,
            // The scanning trolley's correction through its bearings (three points on the rail).
            CorrectVia3PointsCorrectionLine = GedoCe2,
        }

        /// <summary>
        /// A computed correction smaller in magnitude than this is not taken up, and the previous
        /// correction stays in effect.
        /// </summary>
        public const double IgnoreNarrowCurveGaugeCorrectionWhenBelow = 0.0001;

        /// <summary>
        /// Minimum spacing between readings used as spline points.
        /// </summary>
        public const double MinDistance = 1;
        private readonly double _referenceGauge;
        private readonly double _cantBase;
        private readonly List<TrackDataPoint> _originalPrismData;

        /// <summary>
        /// Throws for null data, for fewer than two readings, and for an undefined or zero-length
        /// prism position. The list is held by reference, so GetAllTrackInfos sizes its array from
        /// the list's count at the time it is called.
        /// </summary>
        public PrismReduction(List<TrackDataPoint> prismData, bool prismAttachedToFixedSide,
            Vector2D relativePrismPosition, bool fixedSideLeft, double refGauge, double cantBase,
            GaugeCorrectionMode narrowCurveCorrection)
        {

            if (prismData == null)
            {
                throw new ArgumentNullException();
            }
            if (prismData.Count < 2)
            {
                throw new ArgumentException("Not enough data, at least 2 points are required");
            }
            if (relativePrismPosition.IsUndefined || relativePrismPosition.SquaredLength() <= 0d)
            {
                throw new ArgumentException("Invalid relative prism position " + relativePrismPosition);
            }

            PrismAttachedToFixedSide = prismAttachedToFixedSide;
            FixedSideLeft = fixedSideLeft;
            RelativePrismPosition = relativePrismPosition;
            _referenceGauge = refGauge;
            _cantBase = cantBase;
            NarrowCurveCorrection = narrowCurveCorrection;
            _originalPrismData = prismData;
        }

        public bool PrismAttachedToFixedSide { get; }
        public bool FixedSideLeft { get; }
        public Vector2D RelativePrismPosition { get; }
        public GaugeCorrectionMode NarrowCurveCorrection { get; }

        /// <summary>
        /// Readings kept by the distance filter are flagged through the callback. The loop relies
        /// on the k-th flagged reading matching the k-th spline knot, which splineIndex walks in
        /// order.
        /// </summary>
        public IEnumerable<ILocalTrackInfo> EnumerateAllTrackInfos()
        {
            var n = _originalPrismData.Count;
            var storedIndices = new bool[n];

            var splinePoints = _originalPrismData.FilterMinDistance(s => s.GetPoint(), MinDistance, i => storedIndices[i] = true)
                .Select(s => s.GetPoint());

            var prismSpline = new BSpline(splinePoints);
            var projector = BSplineProjection.CreateProjection(prismSpline, true);

            var splineIndex = 0;

            var outerBallBearingDistance = GetOuterBallBearingDistance(NarrowCurveCorrection);
            var innerBallBearingDistance = GetInnerBallBearingDistance(NarrowCurveCorrection);
            // Carried across iterations: a reading where no new correction is accepted reuses the
            // last accepted value, and the value starts at 0.
            var gaugeCorrection = 0d;
            // Starts as Right, and TryComputeGaugeCorrection updates it through ref so that the
            // next reading starts from the last detected curve direction.
            var curveDirection = Side.Right;

            for (var i = 0; i < n; i++)
            {
                var data = _originalPrismData[i];
                var frontPoint = data.GetPoint();
                // The inclination is negated when the fixed side is right, so the cant given to
                // the frame is always seen from the left side.
                var cant = FixedSideLeft ? data.Inclination : -data.Inclination;
                Point3D point;
                Vector3D tangent;
                double parametricSplineLocation;

                if (storedIndices[i])
                {
                    parametricSplineLocation = prismSpline.KnotValueForIndex(splineIndex++);
                    point = prismSpline.EvaluateAtParametric(parametricSplineLocation, out tangent);
                }
                else
                {
                    var projection = projector.Project(frontPoint);
                    point = projection.PointOnSpline;
                    tangent = projection.Tangent;
                    parametricSplineLocation = projection.ParametricSplineLocation;
                }

                var coordinateSystem = new CoordinateSystem3D(tangent, cant);

                double val;
                // No correction is attempted for the last reading or when the mode is None.
                if (NarrowCurveCorrection != GaugeCorrectionMode.None && i < n - 1 &&
                    TryComputeGaugeCorrection(prismSpline, parametricSplineLocation, point, coordinateSystem,
                        FixedSideLeft, outerBallBearingDistance, innerBallBearingDistance, ref curveDirection,
                        out val))
               {
                    gaugeCorrection = val;
                }
                var gauge = data.Gauge + gaugeCorrection;


                // Example: fixed side left, prism on the fixed side, X = 0.1, gauge 1.435 and
                // correction 0 give −0.1 + 0.7175 = 0.6175 along Axis1. The correction is taken
                // out again here, so the center moves by half the correction.
                var latOffset = FixedSideLeft == PrismAttachedToFixedSide
                    ? -RelativePrismPosition.X - gaugeCorrection + gauge / 2
                    : RelativePrismPosition.X + gaugeCorrection - gauge / 2;
                var heightOffset = -RelativePrismPosition.Y;
                var trackCenter = frontPoint + latOffset * coordinateSystem.Axis1 + heightOffset * coordinateSystem.Axis3;
                // The local station is left as NaN, the cant is the inclination, and the cant
                // offset is 0.
                var li = new LocalTrackInfoCenter(parametricSplineLocation, double.NaN,
                    trackCenter,
                    (+tangent), cant, gauge, 0, data.HeightReferenceRail, data.PositionReferenceRail, _referenceGauge, _cantBase);
                yield return li;
            }
        }

        /// <summary>
        /// Throws ConstraintException if the enumeration yields fewer infos than there are
        /// readings.
        /// </summary>
        public ILocalTrackInfo[] GetAllTrackInfos()
        {
            // we need to know how many particles we must expect
            var count = _originalPrismData.Count;
            var index = 0;
            // and we need fast access to those particles
            var trackInfos = new ILocalTrackInfo[count];
            foreach (var location in EnumerateAllTrackInfos())
            {
                trackInfos[index++] = location;
            }
            if (index != count)
            {
                throw new System.Data.ConstraintException("failed to enumerate all original prism points");
            }
            return trackInfos;
        }

        #region Gauge corrections

        private const double Ce2OuterBallBearingDistance = 0.84;
        private const double Ce2InnerBallBearingDistance = 0.76;
        private const double Ce1OuterBallBearingDistance = 0.43;
        private const double Ce1InnerBallBearingDistance = 0.37;
        private const double TrackBarFixedSideLength = 0.295;

        private static double GetOuterBallBearingDistance(GaugeCorrectionMode mode)
        {
            switch (mode)
            {
                // With mode None both distances are 0, and corrections are never attempted in that
                // mode.
                case GaugeCorrectionMode.None:
                    return 0d;
                case GaugeCorrectionMode.GedoCe1:
                    return Ce1OuterBallBearingDistance;
                case GaugeCorrectionMode.GedoCe2:
                    return Ce2OuterBallBearingDistance;
                case GaugeCorrectionMode.TrackBar:
                    return TrackBarFixedSideLength;
                default:
                    throw new NotSupportedException();
            }
        }

        private static double GetInnerBallBearingDistance(GaugeCorrectionMode mode)
        {
            switch (mode)
            {
                case GaugeCorrectionMode.None:
                    return 0d;
                case GaugeCorrectionMode.GedoCe1:
                    return Ce1InnerBallBearingDistance;
                case GaugeCorrectionMode.GedoCe2:
                    return Ce2InnerBallBearingDistance;
                case GaugeCorrectionMode.TrackBar:
                    // With an inner distance of 0, a left-curve check evaluates the spline at t
                    // itself, so the correction is 0 and is not accepted.
                    return 0d;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A plane through the spline point with Axis1 as its normal measures how far the spline
        /// point half a bearing spacing ahead lies sideways; that distance is the correction.
        /// Parameters are converted from metres assuming the spline parameter runs over 0 to 1 in
        /// proportion to arc length. Example: a 42 m spline with outer distance 0.84 gives an
        /// offset of 0.01, so t = 0.5 is checked at 0.51. If the sign shows the other curve
        /// direction, the check is repeated with that direction's bearing distance, clamped to 1,
        /// and the direction is stored. Throws when the spline is shorter than the outer distance.
        /// </summary>
        private static bool TryComputeGaugeCorrection(BSpline spline, double t, Point3D splinePoint,
            CoordinateSystem3D system, bool fixedSideLeft, double outerBallBearingDistance, double innerBallBearingDistance, ref Side prevCurveDirection, out double gaugeCorrection)
        {
            // assumption: arc length is close to the number of meters
            var splineLength = spline.Length();

            if (splineLength < outerBallBearingDistance)
            {
                throw new System.Data.ConstraintException("prism spline is shorter than trolley");
            }
            var tangentPlane = new Plane3D(splinePoint, system.Axis1);

            var halfBearingOffset = GetParametricHalfBearingOffset(splineLength, prevCurveDirection,
                outerBallBearingDistance, innerBallBearingDistance);

            // Past the spline end, no correction is computed and false is returned.
            var ext = t + halfBearingOffset;
            if (ext > 1)
            {
                gaugeCorrection = double.NaN;
                return false;
            }

            var front = spline.EvaluateAtParametric(ext);
            gaugeCorrection = GetGaugeCorrectionValue(fixedSideLeft, tangentPlane, front);
            var curveDirection = gaugeCorrection >= 0
                ? Side.Right
                : Side.Left;
            if (curveDirection != prevCurveDirection)
            {
                prevCurveDirection = curveDirection;
                halfBearingOffset = GetParametricHalfBearingOffset(splineLength, curveDirection, outerBallBearingDistance, innerBallBearingDistance);
                ext = Math.Min(t + halfBearingOffset, 1);
                front = spline.EvaluateAtParametric(ext);
                gaugeCorrection = GetGaugeCorrectionValue(fixedSideLeft, tangentPlane, front);
            }
            return curveDirection == Side.Right
                ? Math.Abs(gaugeCorrection) >= IgnoreNarrowCurveGaugeCorrectionWhenBelow
                : Math.Abs(gaugeCorrection) >= IgnoreNarrowCurveGaugeCorrectionWhenBelow;
        }

        /// <summary>
        /// Turns half a bearing distance in metres into a parametric offset: the outer distance is
        /// used for right curves and the inner distance for left curves.
        /// </summary>
        private static double GetParametricHalfBearingOffset(double splineLength, Side curveDirection,
            double outerBallBearingDistance,
            double innerBallBearingDistance)
        {
            return curveDirection == Side.Right
                ? .5 * outerBallBearingDistance / splineLength
                : .5 * innerBallBearingDistance / splineLength;
        }

        /// <summary>
        /// The sign is flipped when the fixed side is right, so a non-negative value is read as a
        /// right curve in both setups.
        /// </summary>
        private static double GetGaugeCorrectionValue(bool fixedSideLeft, Plane3D tangentPlane, Point3D front)
        {
            return fixedSideLeft
                ? tangentPlane.SignedDistance(front)
                : -tangentPlane.SignedDistance(front);
        }

        #endregion
    }
}
