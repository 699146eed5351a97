/*
 * Holds the geometry of one point on a track: a reference point, its parametric location and
 * station, the inclination, the gauge, and which rails serve as height and position reference.
 * From these it builds an orthonormal right/forward/up frame. The constructor computes that frame
 * once, from the tangent and the inclination, with both gradient and cant applied. TransformPoint
 * reuses the frame and only rebuilds one through ComputeCoordinateSystem when a caller asks to
 * ignore gradient or cant. Subclasses decide where the rails and the track center sit relative to
 * the reference point. The base class derives cant, the reference-rail axis and the gradient
 * elevation from CantBase, ReferenceGauge and the frame, and nothing changes after construction.
 */
namespace Brimeto.Rw.Core.Track.TrackInfo
{
    using System;
    using System.Globalization;
    using Factory;
    using VectorMath;

    /// <summary> Local track info base class. </summary>
    internal abstract class LocalTrackInfoBase : ILocalTrackInfo
    {
        private const double GaugeTolerance = 0.15;

        private readonly double _gauge;
        private readonly double _cantOffset;
        /// <summary>
        /// These three fields hold the frame fixed in the constructor, with gradient and cant both
        /// applied. The Direction properties return them unchanged, so every rail position built
        /// from DirectionRight already carries the cant tilt.
        /// </summary>
        private readonly Vector3D _directionRightNormalized;
        private readonly Vector3D _directionForwardNormalized;
        private readonly Vector3D _directionUpwardsNormalized;

        /// <summary> Initializes a new instance of the <see cref="LocalTrackInfoBase" /> class. </summary>
        /// <param name="t"> The t. </param>
        /// <param name="localStation"> The chainage. </param>
        /// <param name="referencePoint"> The center. </param>
        /// <param name="tangent"> The tangent. </param>
        /// <param name="inclination"> The inclination. </param>
        /// <param name="gauge"> The gauge. </param>
        /// <param name="cantOffset"> Pad establishment offset. </param>
        /// <param name="heightReferenceRail"> The reference rail for cant and elevation computation. </param>
        /// <param name="positionReferenceRail"> The reference rail for computation of center position. </param>
        /// <param name="referenceGauge"> The reference gauge. </param>
        /// <param name="cantBase"> Nominal axis distance for cant offset computation. </param>
        protected LocalTrackInfoBase(double t, double localStation, Point3D referencePoint, Vector3D tangent, double inclination, double gauge, double cantOffset, Side heightReferenceRail, Side positionReferenceRail, double referenceGauge, double cantBase)
        {
            this.ParametricSplineLocation = t;
            this.LocalStation = localStation;

            this.Inclination = inclination;
            _gauge = gauge;
            _cantOffset = cantOffset;
            this.HeightReferenceRail = heightReferenceRail;
            this.PositionReferenceRail = positionReferenceRail;
            this.ReferenceGauge = referenceGauge;
            this.CantBase = cantBase;

            this.ReferencePoint = referencePoint;

            // Out arguments may target readonly fields only inside a constructor, so the frame is
            // computed here exactly once. Passing true for both flags gives the fully tilted frame
            // that TransformPoint reuses when a caller asks for the same pair of flags.
            ComputeCoordinateSystem(tangent, perpendicularToGradient: true, perpendicularToCant: true, inclinationCw: inclination, rightNorm: out _directionRightNormalized, forwardNorm: out _directionForwardNormalized, upNorm: out _directionUpwardsNormalized);
        }

        /// <summary> Gets the left rail at inner edge. </summary>
        public abstract Point3D LeftRailAtInnerEdge { get; }

        /// <summary> Gets the left rail at mid of rail head. </summary>
        public abstract Point3D LeftRailAtMidOfRailHead { get; }

        /// <summary> Gets the center of the track. </summary>
        public abstract Point3D TrackCenter { get; }

        /// <summary> Gets the right rail at inner edge. </summary>
        public abstract Point3D RightRailAtInnerEdge { get; }

        /// <summary> Gets the right rail at mid of rail head. </summary>
        public abstract Point3D RightRailAtMidOfRailHead { get; }

        /// <summary> Gets the center. </summary>
        protected internal Point3D ReferencePoint { get; }

        /// <summary> Gets the half rail width. </summary>
        protected internal double HalfRailWidth => (this.CantBase - this.ReferenceGauge) / 2.0;

        /// <summary> Gets the parametric spline location. </summary>
        public double ParametricSplineLocation { get; }

        /// <summary> Gets the chainage in local track coordinates. </summary>
        public double LocalStation { get; }

        /// <summary> Gets the inclination. </summary>
        public double Inclination { get; }

        /// <summary> Gets the gauge. </summary>
        public virtual double Gauge => _gauge;
        /// <summary> Details about the gauge extension. </summary>
        public virtual GaugeExtensionDetails GaugeExtension => new GaugeExtensionDetails(0, _gauge, 0);

        /// <summary> Reference gauge that serves as a reference for computation of cant. </summary>
        public double ReferenceGauge { get; }

        /// <summary> Nominal axis distance for cant offset computation. </summary>
        public double CantBase { get; }

        /// <summary> Gets the bearing angle in radiants. </summary>
        public double BearingAngle => this.DirectionForward.HorizontalAngle();

        /// <summary> Gets the gradient angle in radiants. </summary>
        public double GradientAngle => this.DirectionForward.VerticalAngle();

        /// <summary> Reference rail for cant and elevation computation. </summary>
        public Side HeightReferenceRail { get; }

        /// <summary> Reference rail for computation of center position. </summary>
        public Side PositionReferenceRail { get; }

        /// <summary> Gets the direction of the right axis as a normalized vector. </summary>
        /// <returns> A vector3D that contains the right direction and is normalized. </returns>
        public Vector3D DirectionRight => _directionRightNormalized;

        /// <summary> Gets the direction of the tangent to the track axis as a normalized vector. </summary>
        /// <returns> A vector3D that contains the forward direction and is normalized. </returns>
        public Vector3D DirectionForward => _directionForwardNormalized;

        /// <summary> Gets the direction of the up axis as a normalized vector. </summary>
        /// <returns> A vector3D that contains the up direction and is normalized. </returns>
        public Vector3D DirectionUpwards => _directionUpwardsNormalized;

        /// <summary>
        /// Calculates the coordinate of a point with respect to the designated reference point,
        /// with direction control.
        /// Coordinates are computed along either the tangent or the gradient tangent.
        /// Coordinates are computed right-angled to either the horizontal X axis or the cant axis.
        /// </summary>
        /// <param name="reference">The reference point.</param>
        /// <param name="lateral">The lateral position in meters, positive right</param>
        /// <param name="height">The height position in meters, positive up</param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the gradient, <see langword="false" /> to
        /// compute the height right-angled to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height perpendicular to the track cant, <see langword="false" /> to
        /// compute the lateral right-angled to the horizontal X axis, and to compute the height right-angled to the lateral. The height
        /// still follows the gradient, if the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <returns> Returns the <see cref="Point3D" /> of the computed point. </returns>
        public Point3D TransformPoint(Point3D reference, double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            Vector3D dR, dU;

            // Both flags true is the constructor's own case, so the cached axes are reused. Any
            // other combination rebuilds a frame from the stored forward direction. Passing
            // DirectionForward instead of the original tangent is enough, because the right axis
            // depends only on its X and Y and is normalized anyway.
            if (perpendicularToGradient & perpendicularToCant)
            {
                dR = this.DirectionRight;
                dU = this.DirectionUpwards;
            }
            else
            {
                // The forward output is discarded because only the right and up axes position the
                // point.
                ComputeCoordinateSystem(this.DirectionForward, perpendicularToGradient, perpendicularToCant, this.Inclination, out dR, out _, out dU);
            }

            // Offsets run along the chosen track axes, not along world X, Y and Z. Example: with a
            // level, cant-free frame heading along +X, lateral 0.5 and height 0.2 give reference +
            // (0, -0.5, 0.2).
            return reference + (lateral * dR) + (height * dU);
        }

        /// <summary> Calculates the coordinate of a point with respect to the track axis 3D. </summary>
        /// <param name="lateral">The lateral position in meters, positive right</param>
        /// <param name="height">The height position in meters, positive up</param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the gradient, <see langword="false" /> to
        /// compute the height right-angled to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height perpendicular to the track cant, <see langword="false" /> to
        /// compute the lateral right-angled to the horizontal X axis, and to compute the height right-angled to the lateral. The height
        /// still follows the gradient, if the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <returns> Returns the <see cref="Point3D" /> of the computed point. </returns>
        public Point3D TransformPointFromAxis3D(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // The base point is the axis on the position reference rail. Its Z comes from the
            // lateral shift along the tilted right axis and is not replaced by the gradient
            // elevation.
            return TransformPoint(this.GetTrackAxis3D(), lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary> Calculates the coordinate of a point with respect to the track center. </summary>
        /// <param name="lateral">The lateral position in meters, positive right</param>
        /// <param name="height">The height position in meters, positive up</param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the gradient, <see langword="false" /> to
        /// compute the height right-angled to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height perpendicular to the track cant, <see langword="false" /> to
        /// compute the lateral right-angled to the horizontal X axis, and to compute the height right-angled to the lateral. The height
        /// still follows the gradient, if the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <returns> Returns the <see cref="Point3D" /> of the computed point. </returns>
        public Point3D TransformPointFromCenter(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // TrackCenter comes from the subclass. With gauge widening it is offset from the
            // reference point, so results differ from TransformPointFromAxis3D even when both
            // rails are the reference.
            return TransformPoint(this.TrackCenter, lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary> Gets the signed cant with respect to the track design convention. </summary>
        /// <param name="trackType"></param>
        /// <returns></returns>
        public double GetCant(DesignTrackType trackType)
        {
            // The DB conventions take the cant relative to the height reference rail. The Swiss
            // convention takes the negated signed cant. Any other value throws
            // NotSupportedException.
            switch (trackType)
            {
                case DesignTrackType.DBNorm:
                case DesignTrackType.DB2020:
                    return this.GetCant();
                case DesignTrackType.Switzerland:
                    return -this.GetSignedCant();
            }

            throw new NotSupportedException(trackType.ToString());
        }

        /// <summary> Gets the signed cant. </summary>
        /// <returns> The signed cant. </returns>
        public double GetSignedCant()
        {
            // The sign follows the inclination alone, whatever the reference rail. Example:
            // CantBase 1.5 and inclination 0.1 rad give 1.5 × sin 0.1 ≈ 0.1498.
            return this.CantBase * Math.Sin(this.Inclination);
        }

        /// <summary> Gets the cant. </summary>
        /// <returns> The cant. </returns>
        public double GetCant()
        {
            // The sign of this cant depends on which rail is the height reference; GetCantVirtual
            // does the work.
            return this.GetCantVirtual(this.HeightReferenceRail);
        }

        /// <summary>
        /// Returns the cantoffset which is used for the pad establishment to adjust the heights above formwork.
        /// This is a hardwired value from various RWC files.
        /// </summary>
        /// <returns></returns>
        public double GetCantOffset()
        {
            // The value is returned exactly as the constructor received it, and nothing else in
            // this class reads it.
            return _cantOffset;
        }

        /// <summary> Gets the cant computed from the specified rail. </summary>
        /// <param name="virtualHeightReferenceRail"></param>
        /// <returns> The cant. </returns>
        public double GetCantVirtual(Side virtualHeightReferenceRail)
        {
            // Left keeps the sign of CantBase × sin(inclination) and Right negates it. Any other
            // side returns the magnitude, so an undetermined reference never gives a negative
            // cant. Example: inclination -0.1 rad and CantBase 1.5 give -0.1498 for Left, and
            // +0.1498 for both Right and the default.
            switch (virtualHeightReferenceRail)
            {
                case Side.Left:
                    return this.CantBase * Math.Sin(this.Inclination);
                case Side.Right:
                    return this.CantBase * Math.Sin(-this.Inclination);
                default:
                    return Math.Abs(this.CantBase * Math.Sin(this.Inclination));
            }
        }

        /// <summary> Gets the track axis. </summary>
        /// <param name="trackType"></param>
        /// <returns> The track axis. </returns>
        public Point3D GetTrackAxis(DesignTrackType trackType)
        {
            // DB types use the axis on the reference rails with its height taken from the
            // gradient. Switzerland returns the subclass's track center as it is. Unknown values
            // throw ArgumentOutOfRangeException.
            switch (trackType)
            {
                case DesignTrackType.DBNorm:
                case DesignTrackType.DB2020:
                    return this.GetTrackAxisDbStd();
                case DesignTrackType.Switzerland:
                    return this.TrackCenter;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trackType), trackType, null);
            }
        }

        /// <summary> Gets the track axis 3D. </summary>
        /// <returns> The track axis 3D. </returns>
        public Point3D GetTrackAxis3D()
        {
            // This is the same axis as GetTrackAxisDbStd, except that Z stays the value produced
            // by the lateral shift instead of the gradient elevation.
            return this.GetTrackAxisVirtual(this.PositionReferenceRail, this.HeightReferenceRail, false);
        }

        /// <summary> Gets the track axis database standard. </summary>
        /// <returns> The track axis database standard. </returns>
        public Point3D GetTrackAxisDbStd()
        {
            return this.GetTrackAxisVirtual(this.PositionReferenceRail, this.HeightReferenceRail, true);
        }

        /// <summary> Gets the track axis virtual. </summary>
        /// <param name="virtualPositionReferenceRail"></param>
        /// <param name="virtualHeightReferenceRail"></param>
        /// <param name="elevationFromGradient"></param>
        /// <returns> The track axis virtual. </returns>
        public Point3D GetTrackAxisVirtual(Side virtualPositionReferenceRail, Side virtualHeightReferenceRail, bool elevationFromGradient)
        {
            // The shift is half the difference between the unwidened gauge and the reference
            // gauge. GaugeExtension widening is left out here, so widening never moves this axis.
            double deltaGauge = 0.5 * (this.GaugeExtension.GaugeWithoutExtension - this.ReferenceGauge);

            Point3D trackAxis;
            // The axis moves from the reference point by deltaGauge toward the chosen rail, or
            // away from it when the gauge is below the reference gauge. For a centered reference
            // point this keeps the axis half a reference gauge from that rail's inner edge.
            // Example: gauge 1.445 and reference gauge 1.435 give deltaGauge 0.005, so with Left
            // the axis lies 5 mm left of the reference point. Any other side leaves the reference
            // point unchanged.
            switch (virtualPositionReferenceRail)
            {
                case Side.Left:
                    trackAxis = this.ReferencePoint - deltaGauge * this.DirectionRight;
                    break;
                case Side.Right:
                    trackAxis = this.ReferencePoint + deltaGauge * this.DirectionRight;
                    break;
                default:
                    trackAxis = this.ReferencePoint;
                    break;
            }

            // Only Z is replaced; X and Y stay those of the shifted axis. This lets the position
            // rail and the height rail be chosen independently.
            if (elevationFromGradient)
            {
                var elevation = this.GetElevationOnGradientVirtual(virtualHeightReferenceRail);
                return new Point3D(trackAxis.X, trackAxis.Y, elevation);
            }

            return trackAxis;
        }

        /// <summary> Gets the elevation on gradient. </summary>
        /// <returns> The elevation on gradient. </returns>
        public double GetElevationOnGradient()
        {
            return this.GetElevationOnGradientVirtual(this.HeightReferenceRail);
        }

        /// <summary> Gets the elevation on gradient. </summary>
        /// <param name="virtualHeightReferenceRail"></param>
        /// <returns> The elevation on gradient. </returns>
        public double GetElevationOnGradientVirtual(Side virtualHeightReferenceRail)
        {
            // Each rail is taken half the CantBase along the cant-tilted right axis. The two rail
            // points therefore differ in Z by CantBase × DirectionRight.Z, and for an untilted
            // frame both equal the reference point's Z.
            var deltaRail = 0.5 * this.CantBase;
            switch (virtualHeightReferenceRail)
            {
                case Side.Left:
                    return (this.ReferencePoint - deltaRail * this.DirectionRight).Z;
                case Side.Right:
                    return (this.ReferencePoint + deltaRail * this.DirectionRight).Z;
                // With no determined height rail, the lower of the two rail heights is used.
                default:
                    var left = this.ReferencePoint - deltaRail * this.DirectionRight;
                    var right = this.ReferencePoint + deltaRail * this.DirectionRight;
                    return Math.Min(left.Z, right.Z);
            }
        }

        /// <summary> Returns a <see cref="System.String" /> that represents this instance. </summary>
        /// <returns> A <see cref="System.String" /> that represents this instance. </returns>
        public override string ToString()
        {
            // The glyph pair marks the height reference rail: '_' first and '^' last for Left,
            // mirrored for Right, and '?' on both ends otherwise. Gauge and cant are printed in
            // millimetres and the inclination in degrees.
            switch (this.HeightReferenceRail)
            {
                case Side.Left:
                    return string.Format(CultureInfo.InvariantCulture, "_ g = {0:F1}mm, i = {1:+0.0;-0.0; 0.0}°, c = {2:F1}mm ^", this.Gauge * 1e3, this.Inclination * 180.0 / Math.PI, this.GetCant() * 1e3);
                case Side.Right:
                    return string.Format(CultureInfo.InvariantCulture, "^ g = {0:F1}mm, i = {1:+0.0;-0.0; 0.0}°, c = {2:F1}mm _", this.Gauge * 1e3, this.Inclination * 180.0 / Math.PI, this.GetCant() * 1e3);
                default:
                    return string.Format(CultureInfo.InvariantCulture, "? g = {0:F1}mm, i = {1:+0.0;-0.0; 0.0}°, c = {2:F1}mm ?", this.Gauge * 1e3, this.Inclination * 180.0 / Math.PI, this.GetCant() * 1e3);
            }
        }

        /// <summary> Computes the coordinate system. </summary>
        /// <param name="tangent"> The tangent. </param>
        /// <param name="perpendicularToGradient"></param>
        /// <param name="perpendicularToCant"></param>
        /// <param name="inclinationCw"></param>
        /// <param name="rightNorm"> The right norm. </param>
        /// <param name="forwardNorm"> The forward norm. </param>
        /// <param name="upNorm"> The up norm. </param>
        protected internal static void ComputeCoordinateSystem(Vector3D tangent, bool perpendicularToGradient, bool perpendicularToCant, double inclinationCw, out Vector3D rightNorm, out Vector3D forwardNorm, out Vector3D upNorm)
        {
            // The tangent needs a horizontal component. If X and Y are both zero, the
            // normalization below divides by zero and the axes become NaN.
            double dXp = tangent.X;
            double dYp = tangent.Y;

            // Without the gradient, forward is the tangent flattened onto the XY plane. Heights
            // then follow the world vertical as long as there is no cant.
            forwardNorm = perpendicularToGradient
                ? tangent.Normalize()
                : new Vector3D(dXp, dYp, 0).Normalize();

            // dRp1 und dUp1 berechnen (Gleisquerachse, Hochachse A00)
            double dRp1x = dYp;
            // (Y, -X) is the horizontal perpendicular to the right of the heading; a tangent along
            // +X gives (0, -1). It is horizontal and perpendicular to the tangent's XY part, so
            // its dot product with forwardNorm is zero in both branches above.
            double dRp1y = -dXp;
            double dNorm = Math.Sqrt((dRp1x * dRp1x) + (dRp1y * dRp1y));
            dRp1x /= dNorm;
            dRp1y /= dNorm;

            // With cant, the horizontal right axis is turned about the forward axis by the negated
            // inclination. This tilts both right and the up axis derived from it, and because the
            // rotation is about forward, right stays perpendicular to it.
            if (perpendicularToCant)
            {
                // Und anschließend die um die Gleisquerachse gedrehten Achsen dRp2, dVp2 und dHp2 berechnen
                rightNorm = new Vector3D(dRp1x, dRp1y, 0).RotateAbout(forwardNorm, -inclinationCw);
            }
            else
            {
                // Wenn die Überhöhung ignoriert werden soll, gibt es zwischen A00 und A01 keinen Unterschied
                rightNorm = new Vector3D(dRp1x, dRp1y, 0);
            }
            // Right crossed with forward gives up; right (0,-1,0) and forward (1,0,0) give
            // (0,0,1). Both inputs are perpendicular unit vectors, so the result is already unit
            // length up to rounding and the frame is orthonormal.
            upNorm = Vector3D.CrossProduct(rightNorm, forwardNorm).Normalize();
        }
    }
}
