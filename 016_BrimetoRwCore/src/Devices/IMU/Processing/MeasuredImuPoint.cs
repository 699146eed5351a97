/*
 * Immutable record of one measured track point, pairing its identity (type, point number,
 * timestamp in milliseconds, raw odometer) with a trolley IMU data point. Position, direction
 * vectors, angles and adjusted odometer are not stored here; they are read through from that IMU
 * data point. Equality and hashing use only the four identity fields, so two points with different
 * IMU data are equal when those fields match. ToString shows both odometers and the time gap
 * between the IMU sample and the point's own timestamp.
 */
using System;

using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    /// <summary>
    /// Enumerates the results of a synchronisation between the navigating IMU module and GPS measurements
    /// </summary>
    public sealed class MeasuredImuPoint : IEquatable<MeasuredImuPoint>
    {
        /// <summary>
        /// Constructor for a general point
        /// </summary>
        /// <param name="type">Type of measured point</param>
        /// <param name="pointNo">Point no for marking the point</param>
        /// <param name="timestampMs">Timestamp of the measurement (in milliseconds)</param>
        /// <param name="odometerRaw">Odometer of the measurement (raw; in encoder ticks)</param>
        /// <param name="imuData">Position, velocity, acceleration and euler angles of the trolley</param>
        public MeasuredImuPoint(MeasurementPointType type,
            string pointNo,
            int timestampMs,
            int odometerRaw,
            TrolleyIMUDataPoint imuData)
        {
            // An empty or null point number is rejected here, which also keeps GetHashCode from
            // calling a method on a null PointNo.
            if (string.IsNullOrEmpty(pointNo))
            {
                throw new ArgumentException(@"Invalid PointNo");
            }
            Type = type;
            PointNo = pointNo;
            TimestampMs = timestampMs;
            OdometerRaw = odometerRaw;
            // A null check is needed here because Odometer, the position, the three directions and
            // the angles all read through IMUData and would fail later without it.
            IMUData = imuData ?? throw new ArgumentNullException(nameof(imuData));
            // A general point carries no code, and its HeightReference and PositionReference keep
            // the default value of Side.
            Code = null;
        }

        /// <summary>
        /// Constructor for a standard measured point
        /// </summary>
        /// <param name="type">Type of measured point</param>
        /// <param name="pointNo">Point no for marking the point</param>
        /// <param name="timestampMs">Timestamp of the measurement (in milliseconds)</param>
        /// <param name="odometerRaw">Odometer of the measurement (raw; in encoder ticks)</param>
        /// <param name="imuData">Position, velocity, acceleration and euler angles of the trolley</param>
        /// <param name="code">Code for the measured point</param>
        /// <param name="heightReference">Height reference in the rail cross section</param>
        /// <param name="positionReference">Position reference in the rail cross section</param>
        public MeasuredImuPoint(MeasurementPointType type,
            string pointNo,
            int timestampMs,
            int odometerRaw,
            TrolleyIMUDataPoint imuData,
            string code,
            Side heightReference,
            Side positionReference)
        {
            if (string.IsNullOrEmpty(pointNo))
            {
                throw new ArgumentException(@"Invalid PointNo");
            }
            Type = type;
            PointNo = pointNo;
            TimestampMs = timestampMs;
            OdometerRaw = odometerRaw;
            IMUData = imuData ?? throw new ArgumentNullException(nameof(imuData));
            // Unlike pointNo, code is not checked and may be null or empty.
            Code = code;
            HeightReference = heightReference;
            PositionReference = positionReference;
        }

        /// <summary>
        /// Code for identifying the code e.g. BackEdge.L (point on left rail inner, back edge per inertial space)
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Type of measured point e.g. Rail point, or a station
        /// </summary>
        public MeasurementPointType Type { get; }

        /// <summary>
        /// Export-PointNo of this point. Only points with identical point no are included in the export.
        /// </summary>
        public string PointNo { get; }

        /// <summary>
        /// Timestamp of measured point in m seconds
        /// </summary>
        public int TimestampMs { get; }

        /// <summary>
        /// Odometer (raw encoder count; to be converted by <see cref="TrackPositionCalculation"/>) of measured point in internal units.
        /// </summary>
        public int OdometerRaw { get; }

        /// <summary>
        /// interpolated, adjusted track odometer in m
        /// Is only quiet this accurate, if the shift and negative value of the right rail was predefined
        /// </summary>
        public double Odometer => IMUData.UnmodifiedOdometer;

        /// <summary>
        /// x/y/z in m Position of this point
        /// </summary>
        public Point3D LeftRailInnerEdge => IMUData.Position;

        /// <summary>
        /// x/y/z in m Directional vector of track *in Geodetic Frame* Vector
        /// </summary>
        public Vector3D DirectionForward => IMUData.Forward;

        /// <summary>
        /// x/y/z in m Directional vector of rail right hand direction *in Geodetic Frame* Vector
        /// </summary>
        public Vector3D DirectionRight => IMUData.Right;

        /// <summary>
        /// x/y/z in m Directional vector Up (orthogonal to both) *in Geodetic Frame* Vector
        /// </summary>
        public Vector3D DirectionUp => IMUData.Up;

        /// <summary>
        /// Odometer, LeftRailInnerEdge, the direction vectors and Roll, Pitch and Yaw all read from
        /// this object and hold no values of their own.
        /// </summary>
        public TrolleyIMUDataPoint IMUData { get; }

        /// <summary> deg </summary>
        public double Roll => IMUData.Roll;

        /// <summary> deg </summary>
        public double Pitch => IMUData.Pitch;

        /// <summary> deg </summary>
        public double Yaw => IMUData.Yaw;

        /// <summary>
        /// Only the standard-point constructor sets this and PositionReference; after the general
        /// constructor both keep the default Side.
        /// </summary>
        internal Side HeightReference { get; }

        internal Side PositionReference { get; }

        /// <inheritdoc />
        public bool Equals(MeasuredImuPoint other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // IMUData and Code are ignored, so points at different positions still compare equal
            // when type, point number, timestamp and raw odometer match. string.Equals compares
            // point numbers ordinally and case-sensitively.
            return Type == other.Type && string.Equals(PointNo, other.PointNo) &&
                TimestampMs == other.TimestampMs && OdometerRaw == other.OdometerRaw;
        }

        /// <summary>
        /// The as cast turns null and objects of any other type into null, so Equals returns false
        /// for them.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as MeasuredImuPoint);

        public override int GetHashCode()
        {
            // The hash combines the same four fields that Equals compares, so equal points always
            // hash alike. Each step multiplies by 397 and XORs in the next field, and unchecked
            // lets the multiplication wrap on overflow instead of throwing.
            var hashCode = (int)Type;
            unchecked
            {
                hashCode = (hashCode * 397) ^ PointNo.GetHashCode();
                hashCode = (hashCode * 397) ^ TimestampMs;
                hashCode = (hashCode * 397) ^ OdometerRaw;
            }
            return hashCode;
        }

        public override string ToString()
        {
            // TimestampMs is divided by 1000.0 so it can be compared with the IMU TimeStamp in
            // seconds. For example, an IMU time of 12.5 and TimestampMs 12000 give dt 0.5 s.
            var delta = IMUData.TimeStamp - TimestampMs / 1000.0;
            // The invariant culture keeps the decimal point the same on every machine. The quoted
            // point number is left-aligned in 6 characters and the type in 10, and both odometers
            // get three decimals in fields 8 wide.
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                "{0,-6} {1,-10} odo:{2,8:F3}m fixed-side:{3,8:F3}m dt:{4:F1}s", "'" + PointNo + "'", Type, this.Odometer,
                IMUData.ModifiedOdometer, delta);
        }
    }
}
