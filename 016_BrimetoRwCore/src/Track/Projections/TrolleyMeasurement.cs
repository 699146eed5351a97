/*
 * Holds one measuring-trolley reading and turns it into track geometry at the matching design
 * location. The constructor validates the reading and reduces the fixed side and pushing direction
 * to one flag: the fixed side in chainage direction. TryProjectAndExtrapolate first checks the
 * gauge against the track and projects the measured coordinate, twice when the device sits off to
 * the side. It then rebuilds a measured track centre from the gauge, inclination and device
 * offset. When the trolley was pushed against chainage, it reverses both the design and the
 * measured geometry before packing them into a TrolleyMeasurementProjection.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Devices;
using Brimeto.Rw.Core.Devices.GNSS;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Projections
{
    public sealed class TrolleyMeasurement
    {
        /// <summary>
        /// Device offset in the trolley's own frame. X and Z are removed through the measured
        /// coordinate system, and Y shifts the point before the second projection.
        /// </summary>
        private readonly Vector3D _relativeDevicePosition;
        /// <summary>
        /// Radians, limited to plus or minus 0.5 by the constructor.
        /// </summary>
        private readonly double _measuredInclinationCw;
        /// <summary>
        /// True when the fixed side is on the left looking in chainage direction; every later sign
        /// choice follows from it.
        /// </summary>
        private readonly bool _fixedSideLeftInChainageDirection;

        public static Vector3D GetRelativeDevicePosition(Devices.Prisms.Prism prism)
        {
            if (prism == null)
            {
                throw new ArgumentNullException(nameof(prism));
            }

            // Only prisms linked to at least one trolley device are accepted.
            if (!prism.FindDevicesByType<ITrolley>().Any())
            {
                throw new ArgumentException("not connected to a trolley");
            }

            return (Vector3D)prism.CalculateToOrigin(default(Point3D));
        }

        public static Vector3D GetRelativeDevicePosition(GNSSAntenna gnss)
        {
            if (gnss == null)
            {
                throw new ArgumentNullException(nameof(gnss));
            }

            if (!gnss.FindDevicesByType<ITrolley>().Any())
            {
                throw new ArgumentException("not connected to a trolley");
            }
            
            // The antenna's origin-to-phase-centre offset is returned as the relative device
            // position.
            return (Vector3D)gnss.CalculateOffsetFromOriginToPhaseCenter();
        }

        public TrolleyMeasurement(Point3D measuredWorldCoordinate, Vector3D relativeDevicePosition,
            double measuredGauge, double measuredInclinationCw,
            Side fixedSideInPushingDirection, bool pushingDirectionEqualsChainageDirection)
        {
            if (measuredWorldCoordinate.IsUndefined)
            {
                throw new ArgumentException(measuredWorldCoordinate.ToString(), nameof(measuredWorldCoordinate));
            }

            if (relativeDevicePosition.IsUndefined)
            {
                throw new ArgumentException(relativeDevicePosition.ToString(), nameof(relativeDevicePosition));
            }

            // A left fixed side pushed along chainage, or a right one pushed against it, gives
            // true. The other two combinations give false, and any other side value throws.
            switch (fixedSideInPushingDirection)
            {
                case Side.Left:
                    _fixedSideLeftInChainageDirection = pushingDirectionEqualsChainageDirection;
                    break;
                case Side.Right:
                    _fixedSideLeftInChainageDirection = !pushingDirectionEqualsChainageDirection;
                    break;
                default:
                    throw new ArgumentException(fixedSideInPushingDirection.ToString(), nameof(fixedSideInPushingDirection));
            }

            if (double.IsNaN(measuredGauge) || double.IsInfinity(measuredGauge))
            {
                throw new ArgumentOutOfRangeException(nameof(measuredGauge));
            }

            // The bound is in radians, matching the conversion in MeasuredInclinationCw.
            if (double.IsNaN(measuredInclinationCw) || double.IsInfinity(measuredInclinationCw) ||
                Math.Abs(measuredInclinationCw) > 0.5 /*~30°*/)
            {
                throw new ArgumentOutOfRangeException(nameof(measuredInclinationCw));
            }

            MeasuredWorldCoordinate = measuredWorldCoordinate;
            _relativeDevicePosition = relativeDevicePosition;
            MeasuredGauge = measuredGauge;
            _measuredInclinationCw = measuredInclinationCw;
            PushingDirectionEqualsChainageDirection = pushingDirectionEqualsChainageDirection;
        }

        public Point3D MeasuredWorldCoordinate { get; }
        public double MeasuredGauge { get; }
        public Angle MeasuredInclinationCw => Angle.FromRad(_measuredInclinationCw);
        public bool PushingDirectionEqualsChainageDirection { get; }

        public Side FixedSideInChainageDirection => _fixedSideLeftInChainageDirection ? Side.Left : Side.Right;

        public bool TryProjectAndExtrapolate(BSplineTrack track, out TrolleyMeasurementProjection result)
        {
            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }

            var gauge = MeasuredGauge;
            // A gauge more than 0.15 away from the reference gauge throws instead of returning
            // false. For example, 1.600 against 1.435 differs by 0.165 and is rejected.
            if (Math.Abs(gauge - track.ReferenceGauge) > 0.15 /*~6"*/)
            {
                throw new ArgumentOutOfRangeException(nameof(track),
                    string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                        "measured gauge {0:F3}m does not match track's reference gauge {1:F3}m",
                        gauge, track.ReferenceGauge));
            }

            if (!TryProjectAndExtrapolate(track, out ITrackProjectionResult trackProjection))
            {
                result = null;
                return false;
            }

            // Takes its direction and gauge extension from the design projection but is centred on
            // the measured position.
            var localTrackInfo = CalculateTrackInfo(trackProjection);

            if (PushingDirectionEqualsChainageDirection)
            {
                result = new TrolleyMeasurementProjection(trackProjection, localTrackInfo,
                    PushingDirectionEqualsChainageDirection, track);
            }
            else
            {
                // Against chainage, the design geometry is reversed and rewrapped with the
                // original internal and global stations. The measured geometry is reversed too, so
                // both describe the track with forward along the pushing direction.
                result = new TrolleyMeasurementProjection(
                    new TrackInfoBase(trackProjection.InternalStation, trackProjection.GlobalStation, InvertDirection(trackProjection)),
                    InvertDirection(localTrackInfo),
                    PushingDirectionEqualsChainageDirection, track);
            }
            
            return true;
        }

        private bool TryProjectAndExtrapolate(BSplineTrack track, out ITrackProjectionResult trackProjection)
        {
            var referencePoint = MeasuredWorldCoordinate;
            // A failed first projection returns false at once.
            if (!track.TryProjectAndExtrapolate(true, referencePoint, true, 1, out trackProjection))
            {
                return false;
            }

            // super elevation refers to the NON CANTED track, so we must project again...
            var heightReferenceRail = trackProjection.HeightReferenceRail;
            var positionReferenceRail = trackProjection.PositionReferenceRail;
            // Each reference rail must be exactly left or right. Anything else throws, naming both
            // rails and the local station.
            if (heightReferenceRail != Side.Left && heightReferenceRail != Side.Right ||
                positionReferenceRail != Side.Left && positionReferenceRail != Side.Right)
            {
                throw new ArgumentException(
                    string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                        "height/position reference rails = {0}/{1} at ls={2:F3}", heightReferenceRail,
                        positionReferenceRail,
                        trackProjection.LocalStation), nameof(track));
            }

            // Y is taken as the lateral device offset, with its sign flipped when the fixed side
            // is right in chainage direction.
            var relativeLateralDevicePosition = _fixedSideLeftInChainageDirection ? _relativeDevicePosition.Y : -_relativeDevicePosition.Y;

            // An exact zero keeps the first projection and skips the second.
            if ((relativeLateralDevicePosition).Equals(0))
            {
                return true;
            }

            var nonCantedReferencePoint = referencePoint - (relativeLateralDevicePosition) * trackProjection.DirectionForward;
            // The second projection replaces the first. If it fails, the method returns false even
            // though the first succeeded.
            return track.TryProjectAndExtrapolate(true, nonCantedReferencePoint, true, 1, out trackProjection);
        }

        private ILocalTrackInfo CalculateTrackInfo(ITrackProjectionResult trackProjection)
        {
            // The frame's forward axis follows chainage when the fixed side is left and is
            // reversed otherwise, and it is built with the measured inclination.
            var cs = _fixedSideLeftInChainageDirection
                ? new CoordinateSystem3D(+trackProjection.DirectionForward, _measuredInclinationCw)
                : new CoordinateSystem3D(-trackProjection.DirectionForward, _measuredInclinationCw);

            var relativeDevicePosition = _relativeDevicePosition;

            // Subtracts the device offset's X and Z components, along the frame's first and third
            // axes, from the projection's original point.
            var nonCantedReferencePoint = trackProjection.OriginalPoint -
                                          relativeDevicePosition.X * cs.Axis1 -
                                          relativeDevicePosition.Z * cs.Axis3;

            var ge = trackProjection.GaugeExtension;
            // Example: a measured 1.455 with a left extension of 0.020 and a right extension of 0
            // gives 1.435. The offset is then 0.7175 + 0.020 = 0.7375 with the fixed side left, or
            // 0.7175 with it right.
            var nonExtendedGauge = MeasuredGauge - ge.Left - ge.Right;
            var lateralOffset = _fixedSideLeftInChainageDirection ? nonExtendedGauge / 2 + ge.Left : nonExtendedGauge / 2 + ge.Right;

            // The centre lies half the non-extended gauge plus the fixed side's extension along
            // Axis1 from that point.
            var trackCenter = nonCantedReferencePoint + lateralOffset * cs.Axis1;

            // Inclination is negated when the fixed side is right, matching the reversed frame.
            // Cant offset, reference rails and gauges come from the design projection.
            var localTrackInfo = new LocalTrackInfoCenterWithGaugeExtension(
                trackProjection.ParametricSplineLocation,
                trackProjection.LocalStation,
                trackCenter,
                trackProjection.DirectionForward,
                _fixedSideLeftInChainageDirection ? _measuredInclinationCw : -_measuredInclinationCw,
                nonExtendedGauge,
                trackProjection.GetCantOffset(),
                ge.Left,
                ge.Right,
                trackProjection.HeightReferenceRail,
                trackProjection.PositionReferenceRail,
                trackProjection.ReferenceGauge,
                trackProjection.CantBase);
            return localTrackInfo;
        }

        private static ILocalTrackInfo InvertDirection(ILocalTrackInfo ti)
        {
            // Keeps station, centre and gauge; negates direction and inclination; and swaps the
            // gauge extensions and the reference rails.
            return new LocalTrackInfoCenterWithGaugeExtension(
                ti.ParametricSplineLocation,
                ti.LocalStation,
                ti.TrackCenter,
                -ti.DirectionForward,
                -ti.Inclination,
                ti.Gauge,
                ti.GetCantOffset(),
                ti.GaugeExtension.Right,
                ti.GaugeExtension.Left,
                ti.HeightReferenceRail.Opposite(),
                ti.PositionReferenceRail.Opposite(),
                ti.ReferenceGauge,
                ti.CantBase);
        }

        public override string ToString()
        {
            // Invariant formatting, with inclination shown in degrees.
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                "prism{0}, g={1:F3}m, i={2:F3}°, fixed side {3} in chainage direction",
                _relativeDevicePosition, MeasuredGauge, MeasuredInclinationCw.Deg, FixedSideInChainageDirection);
        }
    }
}
