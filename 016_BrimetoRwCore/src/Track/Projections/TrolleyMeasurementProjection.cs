/*
 * Compares one station of a measured track with the design track. The constructor pairs the
 * reference info with a copy of the measured info that carries the reference's internal and global
 * stations, and it fixes two frames from the measured directions: one canted and one horizontal.
 * The delta methods take the same point from both infos and express the difference in one of these
 * frames, while the gauge and cant deltas compare plain values. ChangeHeightAndPositionReference
 * replaces both infos with copies that use other reference rails, and
 * ResetHeightAndPositionReference restores them. The design properties read the B-spline track's
 * interval metadata at the station.
 */
namespace Brimeto.Rw.Core.Track.Projections
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Interpolation.Parametric;
    using Metadata;
    using Metadata.IntervalData;
    using VectorMath;
    using TrackInfo;
    using Geometry;

    public sealed class TrolleyMeasurementProjection
    {
        #region Members

        /// <summary>
        /// The originals are kept so that every reference override is built from unaltered infos
        /// and never stacks on an earlier override.
        /// </summary>
        private readonly ITrackInfo _originalReferenceTrackInfo;
        private readonly ITrackInfo _originalMeasuredTrackInfo;
        private readonly CoordinateSystem3D _systemMeasuredCanted;
        private readonly CoordinateSystem3D _systemHorizontal;
        private readonly BSplineTrack _track;

        #endregion Members

        #region Constructor

        internal TrolleyMeasurementProjection(ITrackInfo referenceTrackInfo, ILocalTrackInfo measuredTrackInfo,
            bool ascendingStationDirection, BSplineTrack track)
        {
            if (referenceTrackInfo == null || measuredTrackInfo == null || track == null)
            {
                throw new ArgumentNullException();
            }

            _originalReferenceTrackInfo = referenceTrackInfo;
            // Wrapping gives the measured info the reference's internal and global stations, so
            // both infos report the same stations.
            _originalMeasuredTrackInfo = new TrackInfoBase(referenceTrackInfo.InternalStation, referenceTrackInfo.GlobalStation, measuredTrackInfo);

            ReferenceTrackInfo = _originalReferenceTrackInfo;
            MeasuredTrackInfo = _originalMeasuredTrackInfo;

            AscendingStationDirection = ascendingStationDirection;
            // Axes are given as right, forward and up from the measured info, so Axis1 is lateral,
            // Axis2 longitudinal and Axis3 height, all tilted with the measured cant.
            _systemMeasuredCanted = new CoordinateSystem3D(measuredTrackInfo.DirectionRight,
                measuredTrackInfo.DirectionForward, measuredTrackInfo.DirectionUpwards);
            // The second argument is the cant, so this frame follows the forward direction but
            // stays level; it is used when a delta should not follow the cant.
            _systemHorizontal = new CoordinateSystem3D(measuredTrackInfo.DirectionForward, 0);

            _track = track;
        }

        #endregion Constructor

        #region Methods to change points of references.

        public void ResetHeightAndPositionReference()
        {
            ReferenceTrackInfo = _originalReferenceTrackInfo;
            MeasuredTrackInfo = _originalMeasuredTrackInfo;
        }

        /// <summary>
        /// If both resulting sides equal the originals, the originals are restored; otherwise both
        /// infos are rebuilt from the originals, so repeated calls never compound. Example: the
        /// original height rail is Left and the position rail is Left, and the call is (Right,
        /// None); the position rail stays Left, the height rail becomes Right, and both infos are
        /// rebuilt.
        /// </summary>
        public void ChangeHeightAndPositionReference(Side heightReferenceSide, Side positionReferenceSide)
        {
            var currentHeightRef = _originalReferenceTrackInfo.HeightReferenceRail;
            var currentPositionRef = _originalReferenceTrackInfo.PositionReferenceRail;

            if (heightReferenceSide == Side.None)
            {
                // user didn't specify => assume unchanged
                heightReferenceSide = currentHeightRef;
            }

            if (positionReferenceSide == Side.None)
            {
                // user didn't specify => assume unchanged
                positionReferenceSide = currentPositionRef;
            }

            if (heightReferenceSide == currentHeightRef && positionReferenceSide == currentPositionRef)
            {
                // restore to original
                ResetHeightAndPositionReference();
                return;
            }

            ReferenceTrackInfo = OverrideRefs(_originalReferenceTrackInfo, heightReferenceSide,
                positionReferenceSide);
            MeasuredTrackInfo = OverrideRefs(_originalMeasuredTrackInfo, heightReferenceSide, positionReferenceSide);
        }

        /// <summary>
        /// Copies the geometry of ti into a new center-based info with a gauge extension and
        /// changes only the height and position reference rails; the stations are carried over
        /// through TrackInfoBase.
        /// </summary>
        private static ITrackInfo OverrideRefs(ITrackInfo ti, Side hRef, Side pRef)
        {
            var ext = ti.GaugeExtension;
            var li = new LocalTrackInfoCenterWithGaugeExtension(ti.ParametricSplineLocation,
                ti.LocalStation, ti.TrackCenter, ti.DirectionForward, ti.Inclination,
                ext.GaugeWithoutExtension, ti.GetCantOffset(),
                ext.Left, ext.Right,
                hRef, pRef, ti.ReferenceGauge, ti.CantBase);
            return new TrackInfoBase(ti.InternalStation, ti.GlobalStation, li);
        }

        #endregion Methods to change points of references.

        #region Public Properties

        public bool AscendingStationDirection { get; }

        public ITrackInfo ReferenceTrackInfo { get; private set; }

        public ITrackInfo MeasuredTrackInfo { get; private set; }

        /// <summary>
        /// When stations descend, left and right as seen in chainage direction are swapped, so the
        /// opposite side of the reference rail is returned.
        /// </summary>
        public Side HeightReferenceInChainageDirection
        {
            get
            {
                return AscendingStationDirection
                    ? ReferenceTrackInfo.HeightReferenceRail
                    : ReferenceTrackInfo.HeightReferenceRail.Opposite();
            }
        }

        public Side PositionReferenceInChainageDirection
        {
            get
            {
                return AscendingStationDirection
                    ? ReferenceTrackInfo.PositionReferenceRail
                    : ReferenceTrackInfo.PositionReferenceRail.Opposite();
            }
        }

        #endregion Public Properties

        #region Deltas

        public CoordinateOffset DeltaLeftRailMidOfRailHead(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.LeftRailAtMidOfRailHead, perpendicularToCant);
        }

        public CoordinateOffset DeltaLeftRailInnerEdge(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.LeftRailAtInnerEdge, perpendicularToCant);
        }

        public CoordinateOffset DeltaTrackCenter(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.TrackCenter, perpendicularToCant);
        }

        public CoordinateOffset DeltaTrackAxisDbStd(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.GetTrackAxisDbStd(), perpendicularToCant);
        }

        public CoordinateOffset DeltaTrackAxis3D(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.GetTrackAxis3D(), perpendicularToCant);
        }

        public CoordinateOffset DeltaRightRailInnerEdge(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.RightRailAtInnerEdge, perpendicularToCant);
        }

        public CoordinateOffset DeltaRightRailMidOfRailHead(bool perpendicularToCant)
        {
            return CalculateDelta((ti) => ti.RightRailAtMidOfRailHead, perpendicularToCant);
        }

        /// <summary>
        /// The vector from the reference point to the measured point is projected onto the frame's
        /// axes, and only the lateral and height parts are returned. Example: a difference vector
        /// of 3 mm along Axis1 and 2 mm against Axis3 gives Lateral +0.003 and Height −0.002.
        /// </summary>
        private CoordinateOffset CalculateDelta(Func<ILocalTrackInfo, Point3D> selector, bool perpendicularToCant)
        {
            var coordinateSystem = perpendicularToCant ? _systemMeasuredCanted : _systemHorizontal;
            var coord1 = coordinateSystem.Axis1;
            var coord2 = coordinateSystem.Axis2;
            var coord3 = coordinateSystem.Axis3;

            //measured - expected or mapped - reference
            var measuredPoint = selector(MeasuredTrackInfo);
            var expectedPoint = selector(ReferenceTrackInfo);
            var deltaPoint = new Vector3D(expectedPoint, measuredPoint);

            var latOffset = coord1.DotProduct(deltaPoint);
            var longOffset = coord2.DotProduct(deltaPoint);
            var heightOffset = coord3.DotProduct(deltaPoint);

            return new CoordinateOffset(latOffset, heightOffset);
        }

        /// <summary>
        /// The height delta is taken at the head of the measured info's height reference rail; for
        /// any other side, GetElevationPoint supplies a point between the rails.
        /// </summary>
        public double DeltaElevation(bool perpendicularToCant)
        {
            switch (MeasuredTrackInfo.HeightReferenceRail)
            {
                case Side.Left:
                    return CalculateDelta((ti) => ti.LeftRailAtMidOfRailHead, perpendicularToCant).Height;
                case Side.Right:
                    return CalculateDelta((ti) => ti.RightRailAtMidOfRailHead, perpendicularToCant).Height;
                default:
                    return CalculateDelta(GetElevationPoint, perpendicularToCant).Height;
            }
        }

        /// <summary>
        /// The sign is reference minus measured: a reference gauge of 1.435 and a measured gauge of
        /// 1.438 give −0.003.
        /// </summary>
        public double DeltaGauge()
        {
            // side doesn't really matter here, this is taking the full gauge into account.
            return ReferenceTrackInfo.Gauge - MeasuredTrackInfo.Gauge;
        }

        /// <summary>
        /// Both infos are read as local infos, and the result is the reference cant minus the
        /// measured cant.
        /// </summary>
        public double DeltaCant()
        {
            var localStaRef = ((ILocalTrackInfo)ReferenceTrackInfo);
            var localStaMeas = ((ILocalTrackInfo)MeasuredTrackInfo);
            return localStaRef.GetCant() - localStaMeas.GetCant();
        }

        #endregion Deltas

        /// <summary> Get the center between two rails bases when height not reference to a rail.</summary>
        /// <remarks>
        /// GEDO defaults to ReferenceGauge, however this is prone to bugs for certain scenarios, example:
	    /// TI (Brimeto Inertial) data is always perpendicular to Cant and TTI [LINX 4] only applies X as correction in it's own coordinate system, 
        /// thus having a measurement with ReferenceGauge !=CantGauge height reference is fine on left or right, but not on center. So we force the gauge
	    /// at which 2 rails meet (the CantGauge) to interpolate to.
        /// </remarks>
        private static Point3D GetElevationPoint(ILocalTrackInfo ti)
        {
            // This equals half the CantBase, the middle of the rail head: 1.435 and 1.500 give 0.75.
            // Left and right references step that distance sideways from the 3D track axis.
            var dist = ti.ReferenceGauge / 2d + (ti.CantBase - ti.ReferenceGauge) / 2d;
            switch (ti.HeightReferenceRail)
            {
                case Side.Left:
                    return ti.GetTrackAxis3D() - dist * ti.DirectionRight;
                case Side.Right:
                    return ti.GetTrackAxis3D() + dist * ti.DirectionRight;
                default:
                    var leftPoint = ti.TrackCenter - dist * ti.DirectionRight;
                    var rightPoint = ti.TrackCenter + dist * ti.DirectionRight;
                    // For a center reference, the lower of the two points at distance dist either
                    // side of the track center is used.
                    return leftPoint.Z < rightPoint.Z ? leftPoint : rightPoint;
            }
        }

        #region Design measurements

        /// <summary>
        /// Yields 0 when no precamber element with positive length covers the reference station.
        /// </summary>
        public double DesignPrecamberOffset
        {
            get
            {
                var li = _originalReferenceTrackInfo.LocalStation;
                var pc = GetMetaElement<PrecamberElement>(_track, li, required: false);
                return pc?.GetSpanAt(li) ?? 0;
            }
        }

        /// <summary>
        /// Line, arc and spiral elements supply their own radius, and a radius of 0 is reported as
        /// positive infinity. Other element types estimate the curvature from the spline with a
        /// step of 0.1 and invert it. Zero curvature then also yields infinity through
        /// floating-point division.
        /// </summary>
        public double DesignHorizontalRadius
        {
            get
            {
                var ls = _originalReferenceTrackInfo.LocalStation;
                var meta = GetMetaElement<HorizontalTrackElement>(_track, ls, required: true);
                switch (meta.Type)
                {
                    case HorizontalTrackElementType.Line:
                    case HorizontalTrackElementType.CircularArc:
                    case HorizontalTrackElementType.Parabola_CubicSpiral:
                        var interpolateHorizontalRadius = meta.InterpolateHorizontalRadius(ls);
                        return interpolateHorizontalRadius.Equals(0) ? double.PositiveInfinity : interpolateHorizontalRadius;
                    default:
                        var apx = _track.LocalTrack.EstimateCurvatureAtLocalChainage(ls, 0.1);
                        return 1d / apx;
                }
            }
        }

        /// <summary>
        /// Uses the station of the reference info and throws InvalidDataException when no vertical
        /// element covers it.
        /// </summary>
        public double DesignVerticalRadius
        {
            get
            {
                var ls = _originalReferenceTrackInfo.LocalStation;
                var meta = GetMetaElement<VerticalTrackElement>(_track, ls, required: true);
                return meta.VerticalRadiusAt(ls);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the track has no metadata, even if required is
        /// false. Otherwise the first item of type T with positive length that contains the station
        /// is taken, so zero-length items are skipped and, where items overlap, the earlier one in
        /// the list wins. A missing required item throws with the station given to the millimetre.
        /// </summary>
        private static T GetMetaElement<T>(BSplineTrack track, double localStation, bool required)
            where T : class, ITrackIntervalMetadataItem
        {
            var meta = track.Metadata;
            if (!meta.HasMetadata)
            {
                throw new InvalidOperationException("track has no metadata");
            }

            var item = meta.IntervalItems
                .OfType<T>()
                .FirstOrDefault(f => f.Contains(localStation) && f.Length > 0);
            if (required && item == null)
            {
                throw new InvalidDataException(
                    string.Format(NumberFormatInfo.InvariantInfo, "track has no {0} at ls={1:F3}m",
                        typeof(T).Name,
                        localStation));
            }

            return item;
        }

        #endregion Design measurements

        #region Debug view

        /// <summary>
        /// Deltas are measured minus reference, shown in millimetres. The format prints a sign and
        /// one decimal and prints ~0 for zero, so a lateral offset of 0.0012 reads dq+1.2. A "!"
        /// marks a reference rail that differs from the original.
        /// </summary>
        public override string ToString()
        {
            var ls = _originalReferenceTrackInfo.LocalStation;
            var dc = MeasuredTrackInfo.GetSignedCant() - ReferenceTrackInfo.GetSignedCant();
            var dg = MeasuredTrackInfo.Gauge - ReferenceTrackInfo.Gauge;
            var dq = DeltaTrackCenter(perpendicularToCant: true);

            var sh = _originalReferenceTrackInfo.HeightReferenceRail;
            var sp = _originalReferenceTrackInfo.PositionReferenceRail;
            var rh = ReferenceTrackInfo.HeightReferenceRail;
            var rp = ReferenceTrackInfo.PositionReferenceRail;
            return string.Format(
                NumberFormatInfo.InvariantInfo,
                "ls={0:F3}m dq{1:+0.0;-0.0;~0} dh{2:+0.0;-0.0;~0} dc{3:+0.0;-0.0;~0} dg{4:+0.0;-0.0;~0} href={5}{6} pref={7}{8}",
                ls,
                dq.Lateral * 1_000, // m to mm
                dq.Height * 1_000, // m to mm
                dc * 1_000, // m to mm
                dg * 1_000, // m to mm
                rh, rh == sh ? string.Empty : "!",
                rp, rp == sp ? string.Empty : "!");
        }

        #endregion Debug view
    }
}
