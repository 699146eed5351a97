/*
 * Combines the orientation measured on two sides of a calibration (roll, pitch and yaw, plus IMU
 * and wall-clock timestamps) and derives a CalibrationStatus flag set from them. The status is
 * computed in the constructor against the current UTC time and then stored. It is recomputed only
 * by UpdateStatus, so replacing Side1 or Side2 leaves a stale Status until that call. GetStatus
 * first requires both sides and matching timestamps, then adds one flag for each geometric check
 * that fails.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    public sealed class CalibrationData : IEquatable<CalibrationData>
    {
        /// <summary> No more than minute earlier or later on IMU time </summary>
        public const double MaximumTimeDifferenceSeconds = 60;

        /// <summary> For verification 1.0, is is 2°, next version verification, it is 3.8°</summary>
        public const double AngleToleranceRad = Math.PI / 90; //The sum of the measured Roll angles in the two setups of measurements should be 2° (1.0 verification) or 3.8 (next release)

        [Obsolete("CTOR for json deserialization only")]
        public CalibrationData()
        {
        }

        public CalibrationData(CalibrationDataOneSide side1, CalibrationDataOneSide side2)
        {
            Side1 = side1;
            Side2 = side2;
            Status = GetStatus(side1, side2, DateTimeOffset.UtcNow);
        }

        public CalibrationDataOneSide Side1 { get; set; }

        public CalibrationDataOneSide Side2 { get; set; }

        public CalibrationStatus Status { get; set; }

        /// <summary>
        /// Re-evaluates against a caller-supplied reference time, which is what the
        /// OutdatedServerSide check compares each side's date with.
        /// </summary>
        public void UpdateStatus(DateTimeOffset serverTime)
        {
            Status = GetStatus(Side1, Side2, serverTime);
        }

        public bool Equals(CalibrationData other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Status == other.Status && Equals(Side1, other.Side1) && Equals(Side2, other.Side2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalibrationData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Side1 != null ? Side1.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Side2 != null ? Side2.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)Status;
                return hashCode;
            }
        }

        public override string ToString()
        {
            // A valid calibration prints only Side1's time in sortable form; any other status
            // prints the status with both sides' angles.
            return Status != CalibrationStatus.Valid ? string.Format(NumberFormatInfo.InvariantInfo, "{0} Side1({1}) Side2({2})", Status, Side1, Side2) : string.Format(NumberFormatInfo.InvariantInfo, "valid calib from {0:s}", Side1.DateTime);
        }

        /// <summary>
        /// Calibration validation algorithm.
        /// </summary>
        /// <returns>0: valid; other values: invalid</returns>
        private static CalibrationStatus GetStatus(CalibrationDataOneSide side1, CalibrationDataOneSide side2, DateTimeOffset now)
        {
            if (side1 == null || side2 == null)
                return CalibrationStatus.Incomplete;
            // IMU timestamps are in milliseconds; dividing by 1000 gives seconds for comparison
            // with the 60 s limit, so sides 45,000 ms apart give 45 and pass.
            var deltaTimeImuMs = Math.Abs(side1.TimetampMs - side2.TimetampMs) / 1000.0;
            var deltaTimePcS = Math.Abs((side1.DateTime - side2.DateTime).TotalSeconds);
            // Both the IMU gap and the wall-clock gap must be within the limit. If either is
            // exceeded, only Timestamps12DoNotMatch is returned and no angle checks run.
            if (deltaTimeImuMs <= MaximumTimeDifferenceSeconds && deltaTimePcS <= MaximumTimeDifferenceSeconds)
            {
                var result = CalibrationStatus.Valid;
                var hoursElapsedSide1 = (now - side1.DateTime).TotalHours;
                var hoursElapsedSide2 = (now - side2.DateTime).TotalHours;
                // A negative elapsed time means a side is dated after the reference time, which is
                // flagged; a calibration of any age in the past raises no flag.
                if (hoursElapsedSide1 < 0 || hoursElapsedSide2 < 0)
                    result |= CalibrationStatus.OutdatedServerSide;

                var yaw1Normalized = NormalizeAngleRad(side1.Yaw);
                var yaw2Normalized = NormalizeAngleRad(side2.Yaw);
                // The yaw difference, wrapped into 0..2π, must lie within the tolerance of π. Yaws
                // of 0.1 and 3.2 differ by -3.1, which wraps to 3.1832; that is 0.0416 from π,
                // above the tolerance of about 0.0349, so the flag is set.
                if (Math.Abs(NormalizeAngleRad(yaw1Normalized - yaw2Normalized) - Math.PI) > AngleToleranceRad)
                    result |= CalibrationStatus.DeltaYawNot180;

                // Absolute values are compared, so pitches of +0.2 and -0.2 rad match; the flag is
                // raised only when the magnitudes differ by more than the tolerance.
                var pitch1Normalized = NormalizeAngleRad(Math.Abs(side1.Pitch));
                var pitch2Normalized = NormalizeAngleRad(Math.Abs(side2.Pitch));
                if (Math.Abs(pitch1Normalized - pitch2Normalized) > AngleToleranceRad)
                    result |= CalibrationStatus.PitchNotInversed;

                // Roll uses the same magnitude comparison as pitch.
                var roll1Normalized = NormalizeAngleRad(Math.Abs(side1.Roll));
                var roll2Normalized = NormalizeAngleRad(Math.Abs(side2.Roll));
                if (Math.Abs(roll1Normalized - roll2Normalized) > AngleToleranceRad)
                    result |= CalibrationStatus.RollNotInversed;
                return result;
            }
            return CalibrationStatus.Timestamps12DoNotMatch;
        }

        /// <summary>
        /// Wraps into 0..2π inclusive, so an input of exactly 2π stays 2π. For the absolute values
        /// passed above, only the second loop can run.
        /// </summary>
        private static double NormalizeAngleRad(double a)
        {
            while (a < 0)
                a += 2 * Math.PI;
            while (a > 2 * Math.PI)
                a -= 2 * Math.PI;
            return a;
        }
    }
}
