/*
 * Represents one recorded point on a measurement line: the line name, a sequence id, an IMU
 * timestamp in milliseconds, a raw odometer count, an optional inclination, a type and a point
 * label. The public constructors all chain through the validating one, so every point built with
 * them has a non-empty name and a label with at least one non-whitespace character; the
 * parameterless constructor skips these checks. Inclination starts as NaN whenever it is not
 * passed in.
 */
using System;

namespace Brimeto.Rw.Core.IMU.Models.Measurements
{
    public sealed class MeasurementPoint : IEquatable<MeasurementPoint>
    {
        [Obsolete("CTOR for deserialization only")]
        public MeasurementPoint()
        {
            Inclination = double.NaN;
        }

        public MeasurementPoint(string measurementName, MeasurementPointType type, string pointNo)
        {
            // Both checks throw ArgumentException, even for null input. A label of "  " is
            // rejected because it trims to empty.
            if (string.IsNullOrEmpty(measurementName))
                throw new ArgumentException("empty measurement name");
            if (string.IsNullOrEmpty(pointNo) || pointNo.Trim() == string.Empty)
                throw new ArgumentException("empty point number");
            MeasurementName = measurementName;
            Type = type;
            PointNo = pointNo;
            Inclination = double.NaN;
        }

        /// <summary>
        /// Sets the numeric fields only after the chained constructor has validated the name and
        /// label.
        /// </summary>
        public MeasurementPoint(string measurementName, int id, int timestampMs, int odometerRaw, MeasurementPointType type, string pointNo)
            : this(measurementName, type, pointNo)
        {
            Id = id;
            TimestampMs = timestampMs;
            OdometerRaw = odometerRaw;
        }

        public MeasurementPoint(string measurementName, int id, int timestampMs, int odometerRaw, MeasurementPointType type, string pointNo, double inclination) : this(measurementName, id, timestampMs, odometerRaw, type, pointNo)
        {
            Inclination = inclination;
        }

        public string MeasurementName { get; set; }

        public int Id { get; set; }

        public int TimestampMs { get; set; }

        public int OdometerRaw { get; set; }

        public double Inclination { get; set; }

        public MeasurementPointType Type { get; set; }

        public string PointNo { get; set; }

        public bool Equals(MeasurementPoint other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Inclination is left out of both equality and the hash, so two points that differ
            // only in inclination compare equal.
            return string.Equals(MeasurementName, other.MeasurementName) && Id == other.Id && TimestampMs == other.TimestampMs && OdometerRaw == other.OdometerRaw && Type == other.Type && string.Equals(PointNo, other.PointNo);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MeasurementPoint);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (MeasurementName != null ? MeasurementName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Id;
                hashCode = (hashCode * 397) ^ TimestampMs;
                hashCode = (hashCode * 397) ^ OdometerRaw;
                // The type enters the hash through its byte cast.
                hashCode = (hashCode * 397) ^ (byte)Type;
                hashCode = (hashCode * 397) ^ (PointNo != null ? PointNo.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return ($"/{MeasurementName}/x.{Id} {Type} '{PointNo}'");
        }
    }
}
