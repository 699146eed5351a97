/*
 * Trolley geometry is built from rigid transforms. Callers set raw readings (cant base,
 * inclination, gauge, reference gauge) and three sides: fixed, height reference and position
 * reference. These sides are stored relative to the direction of movement and translated to the
 * chainage frame through Chainage. CreateTransformationMatrixFromOrigin turns the readings into a
 * transform from the track-top point of the fixed inner rail to a requested rail or axis point, in
 * trolley, movement or chainage axes, optionally tilted by the inclination. The
 * CalculateTotalPosition overloads derive a world pose from surveyed points, which then feeds
 * world-frame requests, North/East/Elevation and the gradient, while FindPupByDevice walks
 * attached devices back to one of the three connectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.Trolleys
{
    public class GEDOCE20 : ITrolley
    {
        /// <summary>
        /// Tells the CalculateTotalPosition overloads how the order of surveyed points relates to
        /// the trolley. The two Against values reverse the fitted direction. The Chainage pair
        /// consults FixedSideChainage and the Movement pair FixedSideMovement to decide a further
        /// reversal.
        /// </summary>
        public enum PointDirection
        {
            Unknown = 0,
            InMovementDirection = 1,
            InChainageDirection = 3,
            AgainstMovementDirection = 5,
            AgainstChainageDirection = 7,
        }

        /// <summary>
        /// Pickup point whose offset along the first axis is Dq plus Adapter. Adapter is the owning
        /// trolley's GaugeAdapter, and Dq is itself corrected by the trolley's gauge difference, so
        /// both gauge settings move this connector.
        /// </summary>
        internal class AdapterPickUpPoint : PickUpPoint.CommonPickUpPoint
        {
            internal AdapterPickUpPoint(IPickUper pickUper) : base(pickUper)
            {
            }

            /// <summary>
            /// When both gauges are set, the stored value is shifted by TrolleyGauge minus
            /// ReferenceGauge: stored 0.2, TrolleyGauge 1.435 and ReferenceGauge 1.0 give 0.635. If
            /// the owner is not this trolley type or either gauge is NaN, the stored value comes
            /// back unchanged. The setter stores the raw value, so reading back can differ from
            /// what was written.
            /// </summary>
            public override double Dq
            {
                get
                {
                    var trolley = PickUper as GEDOCE20;
                    if (trolley == null || double.IsNaN(trolley.TrolleyGauge) || double.IsNaN(trolley.ReferenceGauge))
                        return base.Dq;
                    return base.Dq + (trolley.TrolleyGauge - trolley.ReferenceGauge);
                }
                set => base.Dq = value;
            }

            public double Adapter { get; set; }

            /// <summary>
            /// Rotation Rz(Sv) applied after Ry(Shz), translation (Dq + Adapter, Ds, Dh). Dq is
            /// read on every call, so a gauge change shows up in the next transform with nothing
            /// cached.
            /// </summary>
            public override AffineTransform3D CreateTransformationMatrixToPickUpPoint()
            {
                var m = Matrix3D.Rotate(Vector3D.ZAxis, Sv) * Matrix3D.Rotate(Vector3D.YAxis, Shz);
                var v = new Vector3D(Dq + Adapter, Ds, Dh);
                return new AffineTransform3D(m, v);
            }

            /// <summary>
            /// Exact inverse of the To transform: the rotation factors are reversed and taken about
            /// negated axes, and the negated offset is rotated by that inverse, so composing both
            /// for the same values gives identity.
            /// </summary>
            public override AffineTransform3D CreateTransformationMatrixFromPickUpPoint()
            {
                var m = Matrix3D.Rotate(-Vector3D.YAxis, Shz) * Matrix3D.Rotate(-Vector3D.ZAxis, Sv);
                var v = m * new Vector3D(-(Dq + Adapter), -Ds, -Dh);
                return new AffineTransform3D(m, v);
            }
        }

        /// <summary>
        /// Kept as the concrete adapter type so GaugeAdapter can read and write its Adapter;
        /// exposed as PickUpPointCenter and listed last in Connectors.
        /// </summary>
        private readonly AdapterPickUpPoint _centerSidePup;

        /// <summary>
        /// Readings start NaN, Undefined or Unknown, so rail transforms and Superelevation throw
        /// until the caller has supplied the values and sides they need.
        /// </summary>
        public GEDOCE20()
        {
            _centerSidePup = new AdapterPickUpPoint(this);
            PickUpPointFixed = new PickUpPoint.CommonPickUpPoint(this);

            PickUpPointDeltaRight = new PickUpPoint.CommonPickUpPoint(this)
            {
                Dq = 0.08,   // behind the first pup
                Dh = 0.1137, // below the first pup
                Ds = -0.092, // to the left of the first pup
            };

            //default values
            Chainage = Direction.Unknown;
            FixedSideMovement = Side.Unknown;
            HeightReferenceMovement = Side.Unknown;
            PositionReferenceMovement = Side.Unknown;
            CantBase = Double.NaN;
            OdometerValue = Double.NaN;
            GaugeValue = Double.NaN;
            InclinationValue = Angle.Undefined;
            GradientValue = Angle.Undefined;
        }

        public string Name => "GedoCE_2.0";
        public Version Version => new Version(2, 0);

        public PickUpPoint.CommonPickUpPoint PickUpPointCenter => _centerSidePup;
        public PickUpPoint.CommonPickUpPoint PickUpPointFixed { get; }
        public PickUpPoint.CommonPickUpPoint PickUpPointDeltaRight { get; }

        /// <summary>
        /// A new list is built on every access, so FindPupByDevice always tests against the current
        /// three pickup points.
        /// </summary>
        public ICollection<PickUpPoint> Connectors => new List<PickUpPoint> // order represents X,Y,Z anchors
        {
            PickUpPointFixed,
            PickUpPointDeltaRight,
            _centerSidePup
        };

        #region Raw measurements
        public Direction Chainage { get; set; }

        [Obsolete("use OdometerSensor instead")]
        private double _chainageValue = Double.NaN;
        [Obsolete("use OdometerSensor instead")]
        private double _chainageOdometerValue = Double.NaN;

        [Obsolete("use OdometerSensor instead")]
        public double ChainageValue => _chainageValue;

        /// <summary>
        /// Sets the chainage but keeps the odometer reading it is tracked against, so later
        /// odometer updates continue from the previous reading.
        /// </summary>
        [Obsolete("use OdometerSensor instead")]
        public void SetChainageValue(double chainage)
        {
            SetChainageValue(chainage, _chainageOdometerValue);
        }

        [Obsolete("use OdometerSensor instead")]
        public void SetChainageValue(double chainage, double odometerValue)
        {
            _chainageValue = chainage;
            _chainageOdometerValue = odometerValue;
        }

        /// <summary>
        /// Turns an absolute odometer reading into a delta from the last stored one; before any
        /// SetChainageValue both stored values are NaN and the result stays NaN.
        /// </summary>
        [Obsolete("use OdometerSensor instead")]
        public double UpdateChainageValueByValue(double newChainageValue)
        {
            var delta = newChainageValue - _chainageOdometerValue;
            return UpdateChainageValueByDelta(delta);
        }

        [Obsolete("use OdometerSensor instead")]
        public double UpdateChainageValueByDelta(double delta)
        {
            _chainageOdometerValue += delta;
            // Chainage counts down when the fixed side in the chainage frame is Left, and up
            // otherwise, Unknown included. Example: chainage 100, odometer 5, new reading 7 gives
            // delta 2, so chainage 98 with the fixed side Left and 102 otherwise.
            _chainageValue = FixedSideChainage == Side.Left ? ChainageValue - delta : ChainageValue + delta;
            return ChainageValue;
        }

        public Side FixedSideMovement { get; set; }

        /// <summary>
        /// Movement-frame side seen in the chainage frame: the same side when chainage is
        /// Ascending, the opposite side when Descending, Unknown otherwise. The setter converts
        /// back the same way and throws while Chainage is neither, so Chainage must be set first.
        /// </summary>
        public Side FixedSideChainage
        {
            get
            {
                switch (Chainage)
                {
                    case Direction.Ascending:
                        return FixedSideMovement;
                    case Direction.Descending:
                        return FixedSideMovement.Opposite();
                    default:
                        return Side.Unknown;
                }
            }

            set
            {
                switch (Chainage)
                {
                    case Direction.Ascending:
                        FixedSideMovement = value;
                        break;
                    case Direction.Descending:
                        FixedSideMovement = value.Opposite();
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        public Side HeightReferenceMovement { get; set; }

        /// <summary>
        /// Same Ascending/Descending mapping as FixedSideChainage, applied to the height reference
        /// side.
        /// </summary>
        public Side HeightReferenceChainage
        {
            get
            {
                switch (Chainage)
                {
                    case Direction.Ascending:
                        return HeightReferenceMovement;
                    case Direction.Descending:
                        return HeightReferenceMovement.Opposite();
                    default:
                        return Side.Unknown;
                }
            }

            set
            {
                switch (Chainage)
                {
                    case Direction.Ascending:
                        HeightReferenceMovement = value;
                        break;
                    case Direction.Descending:
                        HeightReferenceMovement = value.Opposite();
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        public Side PositionReferenceMovement { get; set; }

        /// <summary>
        /// Same Ascending/Descending mapping as FixedSideChainage, applied to the position
        /// reference side.
        /// </summary>
        public Side PositionReferenceChainage
        {
            get
            {
                switch (Chainage)
                {
                    case Direction.Ascending:
                        return PositionReferenceMovement;
                    case Direction.Descending:
                        return PositionReferenceMovement.Opposite();
                    default:
                        return Side.Unknown;
                }
            }

            set
            {
                switch (Chainage)
                {
                    case Direction.Ascending:
                        PositionReferenceMovement = value;
                        break;
                    case Direction.Descending:
                        PositionReferenceMovement = value.Opposite();
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Positive Superelevation gives the height reference side and negative gives the opposite
        /// side. An exact zero gives Unknown, and the getter throws whenever Superelevation's
        /// inputs are undefined.
        /// </summary>
        public Side LowerRailMovement
        {
            get
            {
                if (Superelevation.Equals(0))
                    return Side.Unknown;
                if (Superelevation > 0)
                    return HeightReferenceMovement;
                return HeightReferenceMovement.Opposite();
            }
        }

        /// <summary>
        /// Same rule as LowerRailMovement, but starting from the chainage-frame height reference
        /// side.
        /// </summary>
        public Side LowerRailChainage
        {
            get
            {
                if (Superelevation.Equals(0))
                    return Side.Unknown;
                if (Superelevation > 0)
                    return HeightReferenceChainage;
                return HeightReferenceChainage.Opposite();
            }
        }

        /// <summary>
        /// Mirror of LowerRailMovement: the height reference side is returned only for negative
        /// Superelevation.
        /// </summary>
        public Side UpperRailMovement
        {
            get
            {
                if (Superelevation.Equals(0))
                    return Side.Unknown;
                if (Superelevation < 0)
                    return HeightReferenceMovement;
                return HeightReferenceMovement.Opposite();
            }
        }

        public Side UpperRailChainage
        {
            get
            {
                if (Superelevation.Equals(0))
                    return Side.Unknown;
                if (Superelevation < 0)
                    return HeightReferenceChainage;
                return HeightReferenceChainage.Opposite();
            }
        }

        public Point3D TotalPosition => (Point3D)_totalPosition.Translation;
        /// <summary>
        /// World pose set by CalculateTotalPosition. TotalPosition, North (Y), East (X) and
        /// Elevation (Z) all read its translation, and world-coordinate transform requests return
        /// it as is.
        /// </summary>
        private AffineTransform3D _totalPosition = AffineTransform3D.Undefined;

        public Vector3D DirectionVector => _totalPosition.Transformation.Column(2);

        public double North => _totalPosition.Translation.Y;

        public double East => _totalPosition.Translation.X;

        public double Elevation => _totalPosition.Translation.Z;

        public double CantBase { get; set; }

        /// <summary>
        /// Stored on the center pickup point, not here, so changing it moves that connector's
        /// offset directly.
        /// </summary>
        public double GaugeAdapter
        {
            get { return _centerSidePup.Adapter; }
            set { _centerSidePup.Adapter = value; }
        }

        /// <summary>
        /// gauge intended for trolley usage
        /// </summary>
        public double TrolleyGauge { get; set; }

        /// <summary>
        /// valid german norm track gauge
        /// </summary>
        [Obsolete("Use ReferenceGauge and TrolleyGauge instead.")]
        public double NormGauge { get; set; }

        /// <summary>
        /// valid track gauge, which is used to calibrate and to calculate the rails.
        /// </summary>
        public double ReferenceGauge
        {
            // ReferenceGauge and GaugeAdapter are one value measured from a base of 1. Setting
            // ReferenceGauge to 1.435 stores an adapter of 0.435, and reading returns 1.435 again.
            get { return 1 + GaugeAdapter; }
            set { GaugeAdapter = value - 1; }
        }

        public double OdometerValue { get; set; }

        public double GaugeValue { get; set; }

        public Angle InclinationValue { get; set; }

        private Angle _gradientValue = Angle.Undefined;

        public Angle GradientValue
        {
            get
            {
                // Once a pose has been set, the gradient is the vertical angle of DirectionVector;
                // otherwise it is the stored value. An undefined result is reported as zero, so
                // callers never get Undefined here.
                var gradient = _useDirectionVectorForGradient
                    ? (DirectionVector.IsUndefined ? Angle.Undefined : Angle.FromRad(DirectionVector.VerticalAngle()))
                    : _gradientValue;
                return gradient.IsUndefined ? Angle.Zero : gradient;
            }
            set
            {
                // Any write switches back to the stored gradient. The explicit value then
                // overrides the pose-derived gradient until the next CalculateTotalPosition.
                if (_useDirectionVectorForGradient || _gradientValue != value)
                {
                    _useDirectionVectorForGradient = false;
                    _gradientValue = value;
                }
            }
        }

        public double Superelevation => CalculateSuperelevation(CantBase, InclinationValue, HeightReferenceMovement, FixedSideMovement);

        /// <summary>
        /// Height difference from tilt: sin(inclination) times the cant base, negated when the
        /// height reference side differs from the fixed side. Example: cant base 1.5 and
        /// inclination 0.05 rad give about 0.0750, or -0.0750 with differing sides. Any NaN,
        /// undefined or Unknown input throws ArgumentException.
        /// </summary>
        public static double CalculateSuperelevation(double cantBase, Angle inclinationValue, Side heightReferenceMovement, Side fixedSideMovement)
        {
            if (Double.IsNaN(cantBase) || inclinationValue.IsUndefined || heightReferenceMovement == Side.Unknown || fixedSideMovement == Side.Unknown)
                throw new ArgumentException();

            var superelevation = Math.Sin(inclinationValue.Rad) * cantBase;
            if (heightReferenceMovement != fixedSideMovement)
                superelevation *= -1;

            return superelevation;
        }

        /// <summary>
        /// Set by CalculateTotalPosition when the new pose is defined and cleared by writing
        /// GradientValue; decides which source GradientValue reads.
        /// </summary>
        private bool _useDirectionVectorForGradient;
        #endregion

        /// <summary>
        /// Builds the transform for a point relative to the track-top point of the fixed inner
        /// rail. Left and right requests are resolved to fixed or movable and re-entered
        /// recursively. Every other case only sets an offset along the first axis, then falls
        /// through to RailfixedInner, which adds the orientation and rotates the offset. World
        /// coordinates skip all of this.
        /// </summary>
        public AffineTransform3D CreateTransformationMatrixFromOrigin(Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem)
        {
            if (coordinateSystem == CoordinateSystem.Worldcoordinates)
                return _totalPosition;

            var frontToBack = false;
            var v = new Vector3D(0, 0, 0);
            var m = Matrix3D.Identity;

            // Trolley axes have no left or right, so side-named rails are rejected there; the
            // fixed and movable names still work.
            if (coordinateSystem.IsTrolley())
            {
                switch (abscissa)
                {
                    case Abscissa.RailleftOuter:
                    case Abscissa.RailleftCenter:
                    case Abscissa.RailleftInner:
                    case Abscissa.RailrightInner:
                    case Abscissa.RailrightCenter:
                    case Abscissa.RailrightOuter:
                        throw new ArgumentOutOfRangeException(nameof(abscissa));
                }
            }
            else if (coordinateSystem.IsMovement())
            {
                if (FixedSideMovement == Side.Unknown)
                    throw new ArgumentOutOfRangeException(nameof(FixedSideMovement));
                // With the fixed rail on the left, left maps to fixed and right to movable; with
                // it on the right the mapping swaps.
                frontToBack = FixedSideMovement == Side.Left;
            }
            else if (coordinateSystem.IsChainage())
            {
                if (FixedSideChainage == Side.Unknown)
                    throw new ArgumentOutOfRangeException(nameof(FixedSideChainage));
                frontToBack = FixedSideChainage == Side.Left;
            }

            // The fixed inner rail sits at 0 and the movable rail on the negative side. With
            // CantBase 1.5, ReferenceGauge 1.435 and GaugeValue 1.437: fixed outer 0.065, fixed
            // center 0.0325, movable inner -1.437, movable center -1.4695, movable outer -1.502,
            // track center -0.7185.
            switch (abscissa)
            {
                case Abscissa.RailleftOuter:
                    // The recursive call repeats the side check for the same frame and then lands
                    // in one of the fixed or movable cases below.
                    return CreateTransformationMatrixFromOrigin(frontToBack ? Abscissa.RailfixedOuter : Abscissa.RailmovableOuter, ordinate, coordinateSystem);
                case Abscissa.RailleftCenter:
                    return CreateTransformationMatrixFromOrigin(frontToBack ? Abscissa.RailfixedCenter : Abscissa.RailmovableCenter, ordinate, coordinateSystem);
                case Abscissa.RailleftInner:
                    return CreateTransformationMatrixFromOrigin(frontToBack ? Abscissa.RailfixedInner : Abscissa.RailmovableInner, ordinate, coordinateSystem);
                case Abscissa.RailrightInner:
                    return CreateTransformationMatrixFromOrigin(frontToBack ? Abscissa.RailmovableInner : Abscissa.RailfixedInner, ordinate, coordinateSystem);
                case Abscissa.RailrightCenter:
                    return CreateTransformationMatrixFromOrigin(frontToBack ? Abscissa.RailmovableCenter : Abscissa.RailfixedCenter, ordinate, coordinateSystem);
                case Abscissa.RailrightOuter:
                    return CreateTransformationMatrixFromOrigin(frontToBack ? Abscissa.RailmovableOuter : Abscissa.RailfixedOuter, ordinate, coordinateSystem);
                // Each case checks only the readings its offset uses, so RailmovableInner, for
                // example, needs nothing but GaugeValue.
                case Abscissa.RailfixedOuter:
                    if (Double.IsNaN(CantBase))
                        throw new ArgumentOutOfRangeException(nameof(CantBase));
                    if (Double.IsNaN(ReferenceGauge))
                        throw new ArgumentOutOfRangeException(nameof(NormGauge));
                    v = new Vector3D(CantBase - ReferenceGauge, v.Y, v.Z);
                    goto case Abscissa.RailfixedInner;
                case Abscissa.RailfixedCenter:
                    if (Double.IsNaN(CantBase))
                        throw new ArgumentOutOfRangeException(nameof(CantBase));
                    if (Double.IsNaN(ReferenceGauge))
                        throw new ArgumentOutOfRangeException(nameof(NormGauge));
                    v = new Vector3D((CantBase - ReferenceGauge) / 2, v.Y, v.Z);
                    goto case Abscissa.RailfixedInner;
                case Abscissa.RailmovableInner:
                    if (Double.IsNaN(GaugeValue))
                        throw new ArgumentOutOfRangeException(nameof(GaugeValue));
                    v = new Vector3D(-GaugeValue, v.Y, v.Z);
                    goto case Abscissa.RailfixedInner;
                case Abscissa.RailmovableCenter:
                    if (Double.IsNaN(CantBase))
                        throw new ArgumentOutOfRangeException(nameof(CantBase));
                    if (Double.IsNaN(ReferenceGauge))
                        throw new ArgumentOutOfRangeException(nameof(NormGauge));
                    if (Double.IsNaN(GaugeValue))
                        throw new ArgumentOutOfRangeException(nameof(GaugeValue));
                    v = new Vector3D(-(GaugeValue + (CantBase - ReferenceGauge) / 2), v.Y, v.Z);
                    goto case Abscissa.RailfixedInner;
                case Abscissa.RailmovableOuter:
                    if (Double.IsNaN(CantBase))
                        throw new ArgumentOutOfRangeException(nameof(CantBase));
                    if (Double.IsNaN(ReferenceGauge))
                        throw new ArgumentOutOfRangeException(nameof(NormGauge));
                    if (Double.IsNaN(GaugeValue))
                        throw new ArgumentOutOfRangeException(nameof(GaugeValue));
                    v = new Vector3D(-(GaugeValue + (CantBase - ReferenceGauge)), v.Y, v.Z);
                    goto case Abscissa.RailfixedInner;
                case Abscissa.Trackcenter:
                    if (Double.IsNaN(GaugeValue))
                        throw new ArgumentOutOfRangeException(nameof(GaugeValue));
                    v = new Vector3D(-GaugeValue / 2, v.Y, v.Z);
                    goto case Abscissa.RailfixedInner;
                // The axis lies half the reference gauge from whichever rail is the position
                // reference. With the figures above that is -0.7175 from the fixed rail, or
                // -(1.437 - 0.7175) = -0.7195 when measured from the movable rail.
                case Abscissa.Trackaxis:
                    if (FixedSideMovement == Side.Unknown)
                        throw new ArgumentOutOfRangeException(nameof(FixedSideMovement));
                    if (PositionReferenceMovement == Side.Unknown)
                        throw new ArgumentOutOfRangeException(nameof(PositionReferenceMovement));
                    if (PositionReferenceMovement == FixedSideMovement)
                    {
                        if (Double.IsNaN(ReferenceGauge))
                            throw new ArgumentOutOfRangeException(nameof(NormGauge));
                        v = new Vector3D(-ReferenceGauge / 2, v.Y, v.Z);
                    }
                    else
                    {
                        if (Double.IsNaN(ReferenceGauge))
                            throw new ArgumentOutOfRangeException(nameof(NormGauge));
                        if (Double.IsNaN(GaugeValue))
                            throw new ArgumentOutOfRangeException(nameof(GaugeValue));
                        v = new Vector3D(-(GaugeValue - ReferenceGauge / 2), v.Y, v.Z);
                    }
                    goto case Abscissa.RailfixedInner;
                case Abscissa.RailfixedInner:
                    // Only the track-top ordinate is modelled, and every case ends here, so any
                    // other ordinate throws for every abscissa.
                    if (ordinate != Ordinate.TrackTop)
                        throw new ArgumentException();
                    if (coordinateSystem.IsPerpendicular())
                    {
                        if (InclinationValue.IsUndefined)
                            throw new ArgumentOutOfRangeException("SensorInclination");
                        // Perpendicular frames tilt about Y by minus the inclination, so only they
                        // require a defined InclinationValue.
                        m = Matrix3D.Rotate(Vector3D.YAxis, -InclinationValue.Rad) * m;
                    }
                    if (coordinateSystem.IsMovement() && FixedSideMovement == Side.Right)
                    {
                        if (FixedSideMovement == Side.Unknown)
                            throw new ArgumentOutOfRangeException(nameof(FixedSideMovement));
                        // A half turn about Z negates the first and second axes, so with the fixed
                        // rail on the right the negative offsets above end up on the positive
                        // side.
                        m = Matrix3D.Rotate(Vector3D.ZAxis, Math.PI) * m;
                    }
                    else if (coordinateSystem.IsChainage() && FixedSideChainage == Side.Right)
                    {
                        if (FixedSideChainage == Side.Unknown)
                            throw new ArgumentOutOfRangeException(nameof(FixedSideChainage));
                        m = Matrix3D.Rotate(Vector3D.ZAxis, Math.PI) * m;
                    }
                    // The offset was set in trolley axes and is now rotated into the requested
                    // frame; RailfixedInner itself takes this path with a zero offset.
                    v = m * v;
                    return new AffineTransform3D(m, v);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Inverts by undoing the translation and then applying the transposed rotation, x maps to
        /// R transposed times (x − t), which is exact for the pure rotations built by
        /// CreateTransformationMatrixFromOrigin. Example: a pure shift of -0.7185 along the first
        /// axis becomes +0.7185.
        /// </summary>
        public AffineTransform3D CreateTransformationMatrixToOrigin(Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem)
        {
            var transformation = CreateTransformationMatrixFromOrigin(abscissa, ordinate, coordinateSystem);
            return new AffineTransform3D(transformation.Transformation.Transpose()) * new AffineTransform3D(-transformation.Translation);
        }

        public Point3D ConvertFromOrigin(Point3D point, Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem)
        {
            return CreateTransformationMatrixFromOrigin(abscissa, ordinate, coordinateSystem) * point;
        }

        public Point3D ConvertToOrigin(Point3D point, Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem)
        {
            return CreateTransformationMatrixToOrigin(abscissa, ordinate, coordinateSystem) * point;
        }

        #region Total measurements of the total station
        /// <summary>
        /// Stores a pose computed elsewhere; an undefined pose makes GradientValue fall back to the
        /// stored gradient.
        /// </summary>
        public void CalculateTotalPosition(AffineTransform3D transformation)
        {
            _totalPosition = transformation;
            _useDirectionVectorForGradient = !_totalPosition.IsUndefined;
        }

        public void CalculateTotalPosition(Prism prism, Point3D totalPosition, Vector3D directionVector)
        {
            // Builds axes from the travel direction. v is horizontal and perpendicular to it, and
            // w is perpendicular to both, with a positive Z component for any non-vertical
            // direction. The columns are v, the direction, then w.
            var v = directionVector.CrossProduct(Vector3D.ZAxis).Normalize();
            var w = v.CrossProduct(directionVector).Normalize();
            var m = new Matrix3D(v.X, directionVector.X, w.X, v.Y, directionVector.Y, w.Y, v.Z, directionVector.Z, w.Z);

            // The world pose is this frame placed at the surveyed point, composed with the
            // trolley's perpendicular fixed-inner transform and, when given, the prism's own
            // transform. It therefore throws if InclinationValue is undefined.
            var trolley = CreateTransformationMatrixFromOrigin(Abscissa.RailfixedInner, Ordinate.TrackTop,
                CoordinateSystem.PerpendicularTrolley);

            if (prism != null)
                trolley *= prism.CreateTransformationMatrixFromOrigin();

            _totalPosition = new AffineTransform3D(m, (Vector3D)totalPosition) * trolley;
            _useDirectionVectorForGradient = !_totalPosition.IsUndefined;
        }

        /// <summary>
        /// Estimates the travel direction at one of three surveyed points and places the trolley
        /// there through the point-and-direction overload; currentPositionIndex (0, 1 or 2) picks
        /// which point is the position.
        /// </summary>
        public void CalculateTotalPosition(Prism prism, Point3D point1, Point3D point2, Point3D point3, int currentPositionIndex, PointDirection pointDirection)
        {
            if (currentPositionIndex < 0 || currentPositionIndex > 2)
                throw new ArgumentOutOfRangeException(nameof(currentPositionIndex));

            var a = new Vector3D(point1, point2);
            var b = new Vector3D(point2, point3);
            var c = a.CrossProduct(b);
            Vector3D direction;
            // Points that are collinear to within a squared cross product of 1E-15 use the first
            // chord as the direction.
            if (c.SquaredLength() <= 1E-15)
            {
                direction = a.Normalize();
            }
            else
            {
                // Otherwise the direction is the tangent of the circle through all three points.
                // With u the unit vector from the center to the chosen point, (u × chord) × u is
                // the chord minus its component along u. Example: (0,0,0), (1,1,0), (2,0,0) have
                // center (1,0,0); at index 1, u = (0,1,0) and the chord (1,1,0) give (1,0,0); at
                // index 0, u = (-1,0,0) gives (0,1,0).
                var circle = new Circle3D(point1, point2, point3);
                Vector3D u, radius, scratch, centerVectorHead;
                switch (currentPositionIndex)
                {
                    case 0:
                        centerVectorHead = new Vector3D(circle.Center, point1);
                        u = centerVectorHead.Normalize();
                        radius = u.CrossProduct(a);
                        scratch = radius.CrossProduct(u);
                        direction = scratch.Normalize();
                        break;
                    case 1:
                        centerVectorHead = new Vector3D(circle.Center, point2);
                        u = centerVectorHead.Normalize();
                        radius = u.CrossProduct(a);
                        scratch = radius.CrossProduct(u);
                        direction = scratch.Normalize();
                        break;
                    case 2:
                        centerVectorHead = new Vector3D(circle.Center, point3);
                        u = centerVectorHead.Normalize();
                        // The last point uses the second chord, so the tangent follows the final
                        // segment's orientation.
                        radius = u.CrossProduct(b);
                        scratch = radius.CrossProduct(u);
                        direction = scratch.Normalize();
                        break;
                    default:
                        throw new Exception();
                }
            }
            // Against directions reverse the fitted tangent before the fixed-side check below, so
            // the two reversals can cancel.
            if (pointDirection == PointDirection.AgainstMovementDirection || pointDirection == PointDirection.AgainstChainageDirection)
                direction = -direction;

            // total station direction: (counter)chainage direction has higher priority
            switch (pointDirection)
            {
                case PointDirection.InChainageDirection:
                case PointDirection.AgainstChainageDirection:
                    {
                        // A fixed rail on the right reverses the direction again, and an unknown
                        // fixed side throws. An Unknown pointDirection matches no case in this
                        // switch and keeps the direction as fitted.
                        switch (FixedSideChainage)
                        {
                            case Side.Left:
                                break;
                            case Side.Right:
                                direction = -direction;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(FixedSideChainage));
                        }
                        break;
                    }
                case PointDirection.InMovementDirection:
                case PointDirection.AgainstMovementDirection:
                    {
                        switch (FixedSideMovement)
                        {
                            case Side.Left:
                                break;
                            case Side.Right:
                                direction = -direction;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(FixedSideMovement));
                        }
                        break;
                    }
            }

            // The point matching currentPositionIndex becomes the position; the index was
            // range-checked on entry.
            switch (currentPositionIndex)
            {
                case 0:
                    CalculateTotalPosition(prism, point1, direction);
                    break;
                case 1:
                    CalculateTotalPosition(prism, point2, direction);
                    break;
                case 2:
                    CalculateTotalPosition(prism, point3, direction);
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Flattens all three points to the current point's height, so the fitted direction is
        /// horizontal while the position keeps that point's real height. The index is checked here
        /// only when flattening.
        /// </summary>
        public void CalculateTotalPosition(Prism prism, Point3D point1, Point3D point2, Point3D point3, int currentPositionIndex, PointDirection pointDirection, bool ignoreHeight)
        {
            if (ignoreHeight)
            {
                var z = 0.0;
                switch (currentPositionIndex)
                {
                    case 0:
                        z = point1.Z;
                        break;
                    case 1:
                        z = point2.Z;
                        break;
                    case 2:
                        z = point3.Z;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(currentPositionIndex));
                }
                CalculateTotalPosition(prism, new Point3D(point1.X, point1.Y, z), new Point3D(point2.X, point2.Y, z), new Point3D(point3.X, point3.Y, z), currentPositionIndex, pointDirection);
            }
            else
            {
                CalculateTotalPosition(prism, point1, point2, point3, currentPositionIndex, pointDirection);
            }
        }

        /// <summary>
        /// Takes three consecutive points. The first point uses 0..2 at index 0, the last uses its
        /// two predecessors at index 2, and any other uses its neighbours at index 1. Lists shorter
        /// than three throw for an end point, and Unknown pointDirection throws before anything
        /// else.
        /// </summary>
        public void CalculateTotalPosition(Prism prism, List<Point3D> points, int currentPointIndex, PointDirection pointDirection)
        {
            if (pointDirection == PointDirection.Unknown)
                throw new ArgumentOutOfRangeException(nameof(pointDirection));
            if (currentPointIndex == 0)
            {
                if (currentPointIndex < 0 || currentPointIndex + 2 >= points.Count)
                    throw new ArgumentOutOfRangeException(nameof(points));
                CalculateTotalPosition(prism, points[0], points[1], points[2], 0, pointDirection);
            }
            else if (currentPointIndex == points.Count - 1)
            {
                if (currentPointIndex - 2 < 0 || currentPointIndex >= points.Count)
                    throw new ArgumentOutOfRangeException(nameof(points));
                CalculateTotalPosition(prism, points[currentPointIndex - 2], points[currentPointIndex - 1], points[currentPointIndex], 2, pointDirection);
            }
            else
            {
                if (currentPointIndex - 1 < 0 || currentPointIndex + 1 >= points.Count)
                    throw new ArgumentOutOfRangeException(nameof(points));
                CalculateTotalPosition(prism, points[currentPointIndex - 1], points[currentPointIndex], points[currentPointIndex + 1], 1, pointDirection);
            }
        }

        /// <summary>
        /// Like the plain list overload, but companions are the nearest points farther than
        /// filterDistance rather than direct neighbours, so closely spaced points do not shorten
        /// the chords. When no point qualifies, non-strict mode falls back to direct neighbours and
        /// strict mode reuses an index already chosen.
        /// </summary>
        public void CalculateTotalPosition(Prism prism, List<Point3D> points, int currentPointIndex, PointDirection pointDirection, double filterDistance, bool filterIsStrict)
        {
            if (currentPointIndex == 0)
            {
                if (currentPointIndex < 0 || currentPointIndex + 2 >= points.Count)
                    throw new ArgumentOutOfRangeException(nameof(points));

                // Second point: the nearest later point farther than filterDistance from point 0.
                // OrderBy is stable, so ties go to the lower index. Example: points at 0, 0.3,
                // 0.6, 1.2 and 2.0 along a line with filter 0.5 give index 2 here, then index 3
                // below, since 1.2 lies 0.6 from 0.6.
                var pts1 = from pt in points.Select((pt, idx) => new { idx, pt, dist = pt.Distance(points[0]) })
                           where pt.idx > 0 && pt.dist > filterDistance
                           orderby pt.dist
                           select pt;

                var pt2Idx = 0;
                if (pts1.Any())
                    pt2Idx = pts1.First().idx;
                else if (filterIsStrict)
                    pt2Idx = currentPointIndex;
                else
                    pt2Idx = 1;

                // Third point: the nearest point after the second, measured from the second and
                // beyond filterDistance.
                var pts2 = from pt in points.Select((pt, idx) => new { idx, pt, dist = pt.Distance(points[pt2Idx]) })
                           where pt.idx > pt2Idx && pt.dist > filterDistance
                           orderby pt.dist
                           select pt;

                var pt3Idx = 0;
                if (pts2.Any())
                    pt3Idx = pts2.First().idx;
                else if (filterIsStrict)
                    pt3Idx = pt2Idx;
                else
                    pt3Idx = 2;

                CalculateTotalPosition(prism, points[0], points[pt2Idx], points[pt3Idx], 0, pointDirection);
            }
            else if (currentPointIndex == points.Count - 1)
            {
                if (currentPointIndex - 2 < 0 || currentPointIndex >= points.Count)
                    throw new ArgumentOutOfRangeException(nameof(points));

                // Mirror of the first-point case, working backwards. The second point is the
                // nearest earlier point beyond the filter from the last one, and the first is the
                // nearest point before that, measured from the second.
                var pt3Idx = currentPointIndex;
                var pts1 = from pt in points.Select((pt, idx) => new { idx, pt, dist = pt.Distance(points[pt3Idx]) })
                           where pt.idx < pt3Idx && pt.dist > filterDistance
                           orderby pt.dist
                           select pt;

                var pt2Idx = 0;
                if (pts1.Any())
                    pt2Idx = pts1.First().idx;
                else if (filterIsStrict)
                    pt2Idx = currentPointIndex;
                else
                    pt2Idx = currentPointIndex - 1;

                var pts2 = from pt in points.Select((pt, idx) => new { idx, pt, dist = pt.Distance(points[pt2Idx]) })
                           where pt.idx < pt2Idx && pt.dist > filterDistance
                           orderby pt.dist
                           select pt;

                var pt1Idx = 0;
                if (pts2.Any())
                    pt1Idx = pts2.First().idx;
                else if (filterIsStrict)
                    pt1Idx = pt2Idx;
                else
                    pt1Idx = currentPointIndex - 2;

                CalculateTotalPosition(prism, points[pt1Idx], points[pt2Idx], points[pt3Idx], 2, pointDirection);
            }
            else
            {
                if (currentPointIndex - 1 < 0 || currentPointIndex + 1 >= points.Count)
                    throw new ArgumentOutOfRangeException(nameof(points));

                var pt2Idx = currentPointIndex;

                // For an interior point both companions are measured from the current point: the
                // nearest earlier and the nearest later point beyond filterDistance.
                var pts1 = from pt in points.Select((pt, idx) => new { idx, pt, dist = pt.Distance(points[pt2Idx]) })
                           where pt.idx < pt2Idx && pt.dist > filterDistance
                           orderby pt.dist
                           select pt;

                var pt1Idx = 0;
                if (pts1.Any())
                    pt1Idx = pts1.First().idx;
                else if (filterIsStrict)
                    pt1Idx = currentPointIndex;
                else
                    pt1Idx = currentPointIndex - 1;

                var pts2 = from pt in points.Select((pt, idx) => new { idx, pt, dist = pt.Distance(points[pt2Idx]) })
                           where pt.idx > pt2Idx && pt.dist > filterDistance
                           orderby pt.dist
                           select pt;

                var pt3Idx = 0;
                if (pts2.Any())
                    pt3Idx = pts2.First().idx;
                else if (filterIsStrict)
                    pt3Idx = currentPointIndex;
                else
                    pt3Idx = currentPointIndex + 1;

                CalculateTotalPosition(prism, points[pt1Idx], points[pt2Idx], points[pt3Idx], 1, pointDirection);
            }
        }
        #endregion

        /// <summary>
        /// Algebraically equal to oldOffset minus the mean of the two measurements. Example:
        /// oldOffset 0 with measurements 0.02 and -0.01 gives 0.015 - 0.02 = -0.005.
        /// </summary>
        public static Angle CalculateInclinationCorrectionFactor(Angle oldOffset, Angle measurement1, Angle measurement2)
        {
            return (measurement1 - measurement2) / 2 - (measurement1 - oldOffset);
        }

        /// <summary>
        /// Walks up the chain of attachments. If the device's own pickup point is one of this
        /// trolley's connectors, that point is returned; otherwise the device it hangs from is
        /// tried next. Returns null once the chain reaches something that is not an IPickUpee or
        /// has a null pickup point.
        /// </summary>
        public PickUpPoint FindPupByDevice(IDevice device)
        {
            var pup = device as IPickUpee;
            while (pup != null)
            {
                if (Connectors.Contains(pup.PickUpPoint))
                    return pup.PickUpPoint;
                pup = pup.PickUpPoint?.PickUper as IPickUpee;
            }
            return null;
        }
    }
}
