/*
 * Holds one survey run: its name and number, a start time, the alignment, calibration and leveling
 * state used for it, and the ordered array of its points. The main constructor stores the
 * timestamp in the local offset, and the older constructor forwards to it with no high-precision
 * calibration. Equality and hashing combine the same members field by field, so a line used as a
 * dictionary key must not have those members changed while it is stored.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.IMU.Models.Config;

namespace Brimeto.Rw.Core.IMU.Models.Measurements
{
    public sealed class MeasurementLine : IEquatable<MeasurementLine>
    {
        [Obsolete("CTOR for deserialization only")]
        public MeasurementLine()
        {
        }

        /// <summary>
        /// Passes null for CalibrationDataHp, so lines built this way carry no high-precision
        /// calibration.
        /// </summary>
        [Obsolete]
        public MeasurementLine(string measurementName, int id, DateTimeOffset dateTime, ImuAlignmentData alignmentData,
            CalibrationData calibrationData, LevelingData levelingData, MeasurementPoint[] points)
            : this(measurementName, id, dateTime, alignmentData, calibrationData, null, levelingData, points)
        {
        }

        public MeasurementLine(string measurementName, int id, DateTimeOffset dateTime, ImuAlignmentData alignmentData, CalibrationData calibrationData, CalibrationDataHp calibrationDataHp, LevelingData levelingData, MeasurementPoint[] points)
        {
            MeasurementName = measurementName;
            Id = id;
            // ToLocalTime keeps the same instant but rewrites the offset to the machine's zone, so
            // 12:00+00:00 on a +02:00 machine is stored as 14:00+02:00; DateTimeOffset equality
            // compares instants, so Equals is unaffected.
            DateTime = dateTime.ToLocalTime();
            AlignmentData = alignmentData;
            CalibrationData = calibrationData;
            CalibrationDataHp = calibrationDataHp;
            LevelingData = levelingData;
            Points = points;
        }

        public string MeasurementName { get; set; }

        public int Id { get; set; }

        public DateTimeOffset DateTime { get; set; }

        public ImuAlignmentData AlignmentData { get; set; }

        public CalibrationData CalibrationData { get; set; }

        public CalibrationDataHp CalibrationDataHp { get; set; }

        public LevelingData LevelingData { get; set; }

        public MeasurementPoint[] Points { get; set; }

        public bool Equals(MeasurementLine other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // CalibrationDataHp takes no part in equality. Points goes through object.Equals,
            // which for arrays means reference identity, so two lines holding separate arrays of
            // equal points are unequal.
            return string.Equals(MeasurementName, other.MeasurementName) && Id == other.Id && DateTime.Equals(other.DateTime) && Equals(AlignmentData, other.AlignmentData) && Equals(CalibrationData, other.CalibrationData) && Equals(LevelingData, other.LevelingData) && Equals(Points, other.Points);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MeasurementLine);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397-and-XOR chain wrap on overflow instead of
            // throwing in a checked build; null members add 0, matching the null handling in
            // Equals.
            unchecked
            {
                var hashCode = (MeasurementName != null ? MeasurementName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Id;
                hashCode = (hashCode * 397) ^ DateTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (AlignmentData != null ? AlignmentData.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CalibrationData != null ? CalibrationData.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LevelingData != null ? LevelingData.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Points != null ? Points.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // A null Points array is reported as 0 points, e.g. "/Run/3/ with 0 points"; the
            // invariant format keeps the output independent of the current culture.
            return string.Format(NumberFormatInfo.InvariantInfo, "/{0}/{1}/ with {2} points", MeasurementName, Id, Points?.Length ?? 0);
        }
    }
}
