/*
 * Represents the track at one position as a centre point, gauge, cant base and a local frame of
 * right, forward and up axes, from which rail positions, inclination and cant are derived.
 * Instances are immutable: each Shift, Gauge and Inclination step returns a new instance with one
 * quantity moved by a fixed delta and everything else copied. Inclination is always recomputed in
 * the constructor from the frame, so rotating the frame is the only way to change it.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection
{
    public class LocalTrackData
    {
        /// <summary>
        /// These are the step sizes for the adjustment methods: 0.001 for gauge and centre
        /// position, and 0.000666666 rad for inclination.
        /// </summary>
        private const double GaugeDelta = 0.001;

        private const double LocationDelta = 0.001;

        private const double InclinationDelta = 0.000666666;

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LocalTrackData));

        public LocalTrackData(
            double localChainageEstimate,
            CoordinateSystem3D coordinateSystem,
            Point3D trackCenter,
            double gauge,
            double cantBase)
        {
            LocalChainageEstimate = localChainageEstimate;
            CoordinateSystem = coordinateSystem;
            TrackCenter = trackCenter;
            Gauge = gauge;
            CantBase = cantBase;
            // Derived from the right and forward axes, so passing in a rotated frame yields the
            // new inclination without storing it separately.
            InclinationCcw = CoordinateSystem3D.GetInclination(CoordinateSystemRight, CoordinateSystemForward);
        }

        public double LocalChainageEstimate { get; }

        public CoordinateSystem3D CoordinateSystem { get; }

        public Vector3D CoordinateSystemRight => CoordinateSystem.Axis1;

        public Vector3D CoordinateSystemForward => CoordinateSystem.Axis2;

        public Vector3D CoordinateSystemUp => CoordinateSystem.Axis3;

        public Point3D TrackCenter { get; }

        /// <summary>
        /// The rails lie half a gauge either side of the centre along the right axis. With centre
        /// (0, 0, 0), right axis (1, 0, 0) and gauge 1.435, LeftRail is (-0.7175, 0, 0) and
        /// RightRail is (0.7175, 0, 0).
        /// </summary>
        public Point3D LeftRail => TrackCenter - Gauge / 2 * CoordinateSystemRight;

        public Point3D RightRail => TrackCenter + Gauge / 2 * CoordinateSystemRight;

        public double Gauge { get; }

        public double CantBase { get; }

        public double InclinationCcw { get; }

        /// <summary>
        /// Clockwise inclination is the negated counter-clockwise value. SignedCant scales its sine
        /// by CantBase, so CantBase 1.5 and InclinationCw 0.01 rad give about 0.015.
        /// </summary>
        public double InclinationCw => -InclinationCcw;

        /// <summary>
        /// Cant of the right rail compared to the left one.
        /// </summary>
        public double SignedCant => CantBase * Math.Sin(InclinationCw);

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} <--{1:F3}--> {2:F}°",
                TrackCenter,
                Gauge,
                InclinationCw * 180 / Math.PI);
        }

        /// <summary>
        /// Moves the centre by 0.001 along the right axis of the current frame, so the step follows
        /// the inclined frame rather than a global axis; gauge, frame and cant base are unchanged.
        /// </summary>
        public LocalTrackData ShiftRight()
        {
            Logger.Debug("Shift Right");
            var newTrackCenter = TrackCenter + LocationDelta * CoordinateSystemRight;
            return new LocalTrackData(LocalChainageEstimate, CoordinateSystem, newTrackCenter, Gauge, CantBase);
        }

        public LocalTrackData ShiftLeft()
        {
            Logger.Debug("Shift Left");

            var newTrackCenter = TrackCenter - LocationDelta * CoordinateSystemRight;
            return new LocalTrackData(LocalChainageEstimate, CoordinateSystem, newTrackCenter, Gauge, CantBase);
        }

        /// <summary>
        /// Vertical shifts move the centre along the frame's up axis, not along a global vertical.
        /// </summary>
        public LocalTrackData ShiftUp()
        {
            Logger.Debug("Shift Up");
            var newTrackCenter = TrackCenter + LocationDelta * CoordinateSystemUp;
            return new LocalTrackData(LocalChainageEstimate, CoordinateSystem, newTrackCenter, Gauge, CantBase);
        }

        public LocalTrackData ShiftDown()
        {
            Logger.Debug("Shift Down");
            var newTrackCenter = TrackCenter - LocationDelta * CoordinateSystemUp;
            return new LocalTrackData(LocalChainageEstimate, CoordinateSystem, newTrackCenter, Gauge, CantBase);
        }

        /// <summary>
        /// Only the gauge changes and the centre stays put, so each rail moves outward by half a
        /// step.
        /// </summary>
        public LocalTrackData IncrementGauge()
        {
            var newGauge = Gauge + GaugeDelta;
            Logger.Debug("Gauge++");
            return new LocalTrackData(LocalChainageEstimate, CoordinateSystem, TrackCenter, newGauge, CantBase);
        }

        public LocalTrackData DecrementGauge()
        {
            var newGauge = Gauge - GaugeDelta;
            Logger.Debug("Gauge--");
            return new LocalTrackData(LocalChainageEstimate, CoordinateSystem, TrackCenter, newGauge, CantBase);
        }

        /// <summary>
        /// Rotates the frame by +InclinationDelta and lets the constructor derive the new
        /// inclination; centre, gauge and cant base are kept.
        /// </summary>
        public LocalTrackData IncrementInclination()
        {
            var rotatedCoordinateSystem = RotateCoordinateSystem(InclinationDelta);
            var inclined = new LocalTrackData(LocalChainageEstimate, rotatedCoordinateSystem, TrackCenter, Gauge, CantBase);
            Logger.Debug("Inclination++");
            return inclined;
        }

        public LocalTrackData DecrementInclination()
        {
            var rotatedCoordinateSystem = RotateCoordinateSystem(-InclinationDelta);
            var inclined = new LocalTrackData(LocalChainageEstimate, rotatedCoordinateSystem, TrackCenter, Gauge, CantBase);
            Logger.Debug("Inclination--");
            return inclined;
        }

        /// <summary>
        /// Turns the right axis about the negated forward axis by deltaAngle and keeps forward
        /// unchanged. Up is then rebuilt from the rotated right axis, so the three axes stay
        /// mutually perpendicular.
        /// </summary>
        private CoordinateSystem3D RotateCoordinateSystem(double deltaAngle)
        {
            var right = CoordinateSystemRight;
            var forward = CoordinateSystemForward;

            // The y axis of the coordinate system remains constant
            var rotatedRight = right.RotateAbout(-forward, deltaAngle);

            // The z axis of the coordinate system is the result of the cross product
            var rotatedUp = Vector3D.CrossProduct(rotatedRight, forward);

            return new CoordinateSystem3D(rotatedRight, forward, rotatedUp);
        }
    }
}
