/*
 * Wraps a local track point description and adds two station values: an internal station and a
 * global chainage that may be null. Every geometric member forwards unchanged to the wrapped
 * ILocalTrackInfo, so rails, frame, cant, axis and transformations come entirely from it. The
 * class implements ILocalTrackInfo as well as ITrackInfo, so it can stand wherever local info is
 * expected. The wrapped object is fixed at construction and the class keeps no other state of its
 * own.
 */
namespace Brimeto.Rw.Core.Track.TrackInfo
{
    using System;
    using System.Globalization;
    using Factory;
    using VectorMath;

    /// <summary> A track information base class. </summary>
    internal class TrackInfoBase : ITrackInfo, ILocalTrackInfo
    {
        /// <summary> Local track information. </summary>
        private readonly ILocalTrackInfo _localTrackInfo;

        /// <summary> Constructor for class TrackInfoBase. </summary>
        /// <param name="internalStation"> The internal station. </param>
        /// <param name="globalChainage"> The global chainage. </param>
        /// <param name="localTrackInfo"> Information describing the local track. </param>
        public TrackInfoBase(double internalStation, Station globalChainage, ILocalTrackInfo localTrackInfo)
        {
            // No argument is checked. A null localTrackInfo is stored as it is and only fails when
            // a forwarded member is first used.
            this.InternalStation = internalStation;
            this.GlobalStation = globalChainage;
            _localTrackInfo = localTrackInfo;
        }

        /// <summary> Returns a <see cref="System.String" /> that represents this instance. </summary>
        /// <returns> A <see cref="System.String" /> that represents this instance. </returns>
        public override string ToString()
        {
            // The wrapped info's own text gets the internal station as a prefix, with three
            // decimals. With a LocalTrackInfoBase behind it this reads, for instance, '12.500: '
            // followed by the rail glyphs, gauge, inclination and cant.
            return string.Format(CultureInfo.InvariantCulture, "{0:F3}: {1}", this.InternalStation, _localTrackInfo);
        }

        /// <summary> Gets the station at track info. </summary>
        /// <value> The internal station. </value>
        public double InternalStation { get; }

        /// <summary>
        /// Gets the chainage at track info, or <c>null</c> if local track info data comes from a
        /// flat skeleton file.
        /// </summary>
        /// <value> The chainage. </value>
        public Station GlobalStation { get; }

        /// <summary> Gets the t. </summary>
        /// <value> The t. </value>
        public double ParametricSplineLocation => _localTrackInfo.ParametricSplineLocation;

        /// <summary> Gets the local station. </summary>
        /// <value> The local station. </value>
        public double LocalStation => _localTrackInfo.LocalStation;

        /// <summary> Gets the left rail at inner edge. </summary>
        /// <value> The left rail at inner edge. </value>
        public Point3D LeftRailAtInnerEdge => _localTrackInfo.LeftRailAtInnerEdge;

        /// <summary> Gets the left rail at the middle of the rail head. </summary>
        /// <value> The left rail at mid of rail head. </value>
        public Point3D LeftRailAtMidOfRailHead => _localTrackInfo.LeftRailAtMidOfRailHead;

        /// <summary> Gets the track center. </summary>
        /// <value> The track center. </value>
        public Point3D TrackCenter => _localTrackInfo.TrackCenter;

        /// <summary> Gets the right rail at inner edge. </summary>
        /// <value> The right rail at inner edge. </value>
        public Point3D RightRailAtInnerEdge => _localTrackInfo.RightRailAtInnerEdge;

        /// <summary> Gets the right rail at the middle of the rail head. </summary>
        /// <value> The right rail at mid of rail head. </value>
        public Point3D RightRailAtMidOfRailHead => _localTrackInfo.RightRailAtMidOfRailHead;

        /// <summary> Gets the inclination. </summary>
        /// <value> The inclination. </value>
        public double Inclination => _localTrackInfo.Inclination;

        /// <summary> Gets the gauge. </summary>
        /// <value> The gauge. </value>
        public double Gauge => _localTrackInfo.Gauge;

        /// <summary> Details about the gauge extension. </summary>
        /// <value> The gauge extension. </value>
        public GaugeExtensionDetails GaugeExtension => _localTrackInfo.GaugeExtension;

        /// <summary> Gets the reference gauge. </summary>
        /// <value> The reference gauge. </value>
        public double ReferenceGauge => _localTrackInfo.ReferenceGauge;

        /// <summary> Gets the cant base. </summary>
        /// <value> The cant base. </value>
        public double CantBase => _localTrackInfo.CantBase;

        /// <summary> Gets the bearing angle. </summary>
        /// <value> The bearing angle. </value>
        public double BearingAngle => _localTrackInfo.BearingAngle;

        /// <summary> Gets the gradient angle. </summary>
        /// <value> The gradient angle. </value>
        public double GradientAngle => _localTrackInfo.GradientAngle;

        /// <summary> Gets the height reference rail. </summary>
        /// <value> The height reference rail. </value>
        public Side HeightReferenceRail => _localTrackInfo.HeightReferenceRail;

        /// <summary> Gets the position reference rail. </summary>
        /// <value> The position reference rail. </value>
        public Side PositionReferenceRail => _localTrackInfo.PositionReferenceRail;

        /// <summary> Gets the direction of the right axis as a normalized vector. </summary>
        /// <returns> A vector3D that contains the right direction and is normalized. </returns>
        public Vector3D DirectionRight => _localTrackInfo.DirectionRight;

        /// <summary> Gets the direction of the tangent to the track axis as a normalized vector. </summary>
        /// <returns> A vector3D that contains the forward direction and is normalized. </returns>
        public Vector3D DirectionForward => _localTrackInfo.DirectionForward;

        /// <summary> Gets the direction of the up axis as a normalized vector. </summary>
        /// <returns> A vector3D that contains the up direction and is normalized. </returns>
        public Vector3D DirectionUpwards => _localTrackInfo.DirectionUpwards;

        /// <summary> Calculates the coordinate of a point with respect to the track axis 3D. </summary>
        /// <param name="lateral"> The lateral position in meters, positive right </param>
        /// <param name="height"> The height position in meters, positive up </param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the
        /// gradient, <see langword="false" /> to compute the height right-angled
        /// to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height
        /// perpendicular to the track cant, <see langword="false" /> to compute the
        /// lateral right-angled to the horizontal X axis, and to compute the height
        /// right-angled to the lateral. The height still follows the gradient, if
        /// the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <returns> Returns the <see cref="Point3D" /> of the computed point. </returns>
        public Point3D TransformPointFromAxis3D(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // Offsets start from the wrapped info's axis on its position reference rail. For a
            // LocalTrackInfoBase, passing true for both flags reuses its cached frame, and any
            // other combination rebuilds one.
            return _localTrackInfo.TransformPointFromAxis3D(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary> Calculates the coordinate of a point with respect to the track center. </summary>
        /// <param name="lateral"> The lateral position in meters, positive right </param>
        /// <param name="height"> The height position in meters, positive up </param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the
        /// gradient, <see langword="false" /> to compute the height right-angled
        /// to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height
        /// perpendicular to the track cant, <see langword="false" /> to compute the
        /// lateral right-angled to the horizontal X axis, and to compute the height
        /// right-angled to the lateral. The height still follows the gradient, if
        /// the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <returns> Returns the <see cref="Point3D" /> of the computed point. </returns>
        public Point3D TransformPointFromCenter(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // Offsets start from the wrapped info's TrackCenter. For a gauge-widened point that
            // center lies (right − left extension)/2 beside the reference point.
            return _localTrackInfo.TransformPointFromCenter(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary> Gets the signed cant with respect to the track design convention. </summary>
        /// <param name="trackType"></param>
        /// <returns></returns>
        public double GetCant(DesignTrackType trackType)
        {
            // The wrapped object applies the design convention. For LocalTrackInfoBase, DB types
            // give the cant on the height reference rail, Switzerland gives the negated signed
            // cant, and other types throw.
            return _localTrackInfo.GetCant(trackType);
        }

        /// <summary>
        /// Calculates the coordinate of a point with respect to the designated reference point,
        /// with direction control. Coordinates are computed along either the tangent or the gradient
        /// tangent. Coordinates are computed right-angled to either the horizontal X axis or the cant
        /// axis.
        /// </summary>
        /// <param name="reference"> The reference point. </param>
        /// <param name="lateral"> The lateral position in meters, positive right </param>
        /// <param name="height"> The height position in meters, positive up </param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the
        /// gradient, <see langword="false" /> to compute the height right-angled to
        /// the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height perpendicular
        /// to the track cant, <see langword="false" /> to compute the lateral
        /// right-angled to the horizontal X axis, and to compute the height
        /// right-angled to the lateral. The height still follows the gradient, if
        /// the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <returns> The transformed point. </returns>
        public Point3D TransformPoint(Point3D reference, double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // The reference point is used as given, so a caller may offset any point along this
            // point's frame, not only points on this track.
            return _localTrackInfo.TransformPoint(reference, lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary> Gets the signed cant. </summary>
        /// <returns> The signed cant. </returns>
        public double GetSignedCant()
        {
            // The signed cant ignores the reference rail. TrackInfoComparison subtracts or adds
            // this value depending on whether the two tracks run the same way.
            return _localTrackInfo.GetSignedCant();
        }

        /// <summary> Gets the cant. </summary>
        /// <returns> The cant. </returns>
        public double GetCant()
        {
            // This is the cant relative to the wrapped height reference rail. For
            // LocalTrackInfoBase an undetermined rail yields the magnitude.
            return _localTrackInfo.GetCant();
        }

        /// <summary>
        /// Returns the cantoffset which is used for the pad establishment to adjust the heights above formwork.
        /// This is a hardwired value from various RWC files.
        /// </summary>
        /// <returns></returns>
        public double GetCantOffset()
        {
            // The stored value passes through; none of the geometry in the wrapped
            // LocalTrackInfoBase uses it.
            return _localTrackInfo.GetCantOffset();
        }

        /// <summary> Gets the cant computed from the specified rail. </summary>
        /// <param name="virtualHeightReferenceRail"> </param>
        /// <returns> The cant. </returns>
        public double GetCantVirtual(Side virtualHeightReferenceRail)
        {
            // Callers can evaluate cant as if another rail were the height reference without
            // building a new info. In LocalTrackInfoBase, Left keeps the signed value and Right
            // negates it.
            return _localTrackInfo.GetCantVirtual(virtualHeightReferenceRail);
        }

        /// <summary> Gets the track axis. </summary>
        /// <param name="trackType"></param>
        /// <returns> The track axis. </returns>
        public Point3D GetTrackAxis(DesignTrackType trackType)
        {
            // Unknown design types throw from the wrapped object. Switzerland returns the track
            // center unchanged, and DB types return the axis with the gradient elevation.
            return _localTrackInfo.GetTrackAxis(trackType);
        }

        /// <summary> Gets the track axis 3D. </summary>
        /// <returns> The track axis 3D. </returns>
        public Point3D GetTrackAxis3D()
        {
            // This is the axis on the wrapped info's own reference rails. Its Z is the one left by
            // the lateral shift.
            return _localTrackInfo.GetTrackAxis3D();
        }

        /// <summary> Gets the track axis database standard. </summary>
        /// <returns> The track axis database standard. </returns>
        public Point3D GetTrackAxisDbStd()
        {
            // This is the axis on the wrapped info's own reference rails, with Z replaced by the
            // gradient elevation on the height reference rail. TrackInfoComparison projects this
            // point of the master first.
            return _localTrackInfo.GetTrackAxisDbStd();
        }

        /// <summary>
        /// Gets the track axis with respect to the position reference rail and height of the gradient
        /// on a specified height reference rail
        /// </summary>
        /// <param name="virtualPositionReferenceRail"> </param>
        /// <param name="virtualHeightReferenceRail"> </param>
        /// <param name="elevationFromGradient"> </param>
        /// <returns> The track axis virtual. </returns>
        public Point3D GetTrackAxisVirtual(Side virtualPositionReferenceRail, Side virtualHeightReferenceRail, bool elevationFromGradient)
        {
            // TrackInfoComparison calls this on the master with the comparison's rails. It also
            // calls it on the projected axis, with the rails flipped when the tracks run opposite
            // ways.
            return _localTrackInfo.GetTrackAxisVirtual(virtualPositionReferenceRail, virtualHeightReferenceRail, elevationFromGradient);
        }

        /// <summary> Gets the heigt of the gradient on the height reference rail. </summary>
        /// <returns> The elevation on gradient. </returns>
        public double GetElevationOnGradient()
        {
            // This is the gradient elevation on the wrapped info's own height reference rail.
            return _localTrackInfo.GetElevationOnGradient();
        }

        /// <summary>
        /// Gets the height of the gradient on a specified height reference rail, which is based on the
        /// standard height reference rail.
        /// </summary>
        /// <param name="virtualHeightReferenceRail"> </param>
        /// <returns> The elevation on gradient. </returns>
        public double GetElevationOnGradientVirtual(Side virtualHeightReferenceRail)
        {
            // For LocalTrackInfoBase each rail lies CantBase/2 along the tilted right axis, and an
            // undetermined side returns the lower rail's height.
            return _localTrackInfo.GetElevationOnGradientVirtual(virtualHeightReferenceRail);
        }
    }
}
