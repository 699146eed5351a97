/*
 * Models the high-precision two-sided calibration, where each side runs a leveling on a
 * MotionDetector and the resulting LevelingData is judged. CalibrationDataOneSideHp subscribes to
 * the detector's events, tracks the remaining time and becomes Done when a leveling arrives.
 * CalibrationDataHp derives its status from both sides on every read and can convert itself into a
 * CalibrationData. CalibrationDataOneSide is the plain per-side record of roll, pitch and yaw in
 * radians normalized to -π..π, with tolerance-based equality.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.IMU.MotionDetection;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    public sealed class CalibrationDataHp : IEquatable<CalibrationDataHp>
    {
        /// <summary>For verification 1.0, is is 2°, next version verification, it is 3.8°</summary>
        public const double AngleToleranceRad = Math.PI / 90; //The sum of the measured Roll angles in the two setups of measurements should be 2° (1.0 verification) or 3.8 (next release)

        /// <summary>
        /// Upper bound for each side's DeltaYaw, DeltaPitch and DeltaRoll; it is about 0.02
        /// degrees.
        /// </summary>
        public const double DeltaToleranceRad = 0.00034906585039886593;

        /// <summary>
        /// Limit on the gap between the two sides' LastTimestampMs values; 36,000,000 ms is 10
        /// hours.
        /// </summary>
        public const int MaxDeltaTime = 36000000;

        public CalibrationDataHp(CalibrationDataOneSideHp side1, CalibrationDataOneSideHp side2, DateTime timeOfCreation)
        {
            Side1 = side1;
            Side2 = side2;
            TimeOfCreation = timeOfCreation;
        }

        /// <summary>
        /// Both sides start as NotStarted with no leveling, so Status reports Incomplete until both
        /// have finished.
        /// </summary>
        public CalibrationDataHp()
        {
            Side1 = new CalibrationDataOneSideHp(null, CalibrationHpOneSideStatus.NotStarted);
            Side2 = new CalibrationDataOneSideHp(null, CalibrationHpOneSideStatus.NotStarted);
            TimeOfCreation = DateTime.Now;
        }

        public CalibrationDataOneSideHp Side1 { get; set; }

        public CalibrationDataOneSideHp Side2 { get; set; }

        /// <summary>
        /// Recomputed on every read rather than stored. Reading it requires Side1 and Side2 to be
        /// non-null, because GetStatus reads their Status directly.
        /// </summary>
        public CalibrationStatus Status => GetStatus(Side1, Side2);

        public DateTime TimeOfCreation { get; set; }

        public bool Equals(CalibrationDataHp other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Status is derived from the sides, so both sides must be non-null here too.
            return Status == other.Status && Equals(Side1, other.Side1) && Equals(Side2, other.Side2);
        }

        public CalibrationData GetCalibrationData()
        {
            // Both converted sides get the same time, TimeOfCreation, implicitly converted to
            // DateTimeOffset. A side that is not Done yields null.
            var side1 = Side1?.GetCalibrationDataOneSide(TimeOfCreation);
            var side2 = Side2?.GetCalibrationDataOneSide(TimeOfCreation);
            // The initializer runs after the CalibrationData constructor and replaces the status
            // computed there from the converted sides, so the high-precision checks decide
            // validity.
            return new CalibrationData(side1, side2)
            {
                Status = Status
            };
        }

        private static CalibrationStatus GetStatus(CalibrationDataOneSideHp side1, CalibrationDataOneSideHp side2)
        {
            var result = CalibrationStatus.Valid;
            // If either side is unfinished or has no leveling, Incomplete is returned with no
            // other flags.
            if (side1.Status != CalibrationHpOneSideStatus.Done ||
                side2.Status != CalibrationHpOneSideStatus.Done ||
                side1.Leveling == null ||
                side2.Leveling == null)
                return CalibrationStatus.Incomplete;

            // Unlike CalibrationData, a timestamp mismatch does not stop evaluation: it is added
            // as a flag and the motion and angle checks still run.
            var deltaTimeImuMs = Math.Abs(side1.Leveling.LastTimestampMs - side2.Leveling.LastTimestampMs);
            if (deltaTimeImuMs > MaxDeltaTime)
                result |= CalibrationStatus.Timestamps12DoNotMatch;

            // The three motion checks share one flag. Any delta on either side above the tolerance
            // sets it, e.g. a DeltaYaw of 0.0005 rad.
            if (side1.Leveling.DeltaYaw > DeltaToleranceRad || side2.Leveling.DeltaYaw > DeltaToleranceRad)
                result |= CalibrationStatus.MovementDuringLeveling;

            if (side1.Leveling.DeltaPitch > DeltaToleranceRad || side2.Leveling.DeltaPitch > DeltaToleranceRad)
                result |= CalibrationStatus.MovementDuringLeveling;

            if (side1.Leveling.DeltaRoll > DeltaToleranceRad || side2.Leveling.DeltaRoll > DeltaToleranceRad)
                result |= CalibrationStatus.MovementDuringLeveling;

            // Same opposite-yaw test as in CalibrationData: the wrapped difference must be within
            // about 0.0349 rad of π.
            var yaw1Normalized = NormalizeAngleRad(side1.Leveling.Yaw);
            var yaw2Normalized = NormalizeAngleRad(side2.Leveling.Yaw);
            if (Math.Abs(NormalizeAngleRad(yaw1Normalized - yaw2Normalized) - Math.PI) > AngleToleranceRad)
                result |= CalibrationStatus.DeltaYawNot180;

            // Only magnitudes are compared: pitch and roll may change sign between the sides, but
            // their absolute values must agree within the tolerance.
            var pitch1Normalized = NormalizeAngleRad(Math.Abs(side1.Leveling.Pitch));
            var pitch2Normalized = NormalizeAngleRad(Math.Abs(side2.Leveling.Pitch));
            if (Math.Abs(pitch1Normalized - pitch2Normalized) > AngleToleranceRad)
                result |= CalibrationStatus.PitchNotInversed;

            var roll1Normalized = NormalizeAngleRad(Math.Abs(side1.Leveling.Roll));
            var roll2Normalized = NormalizeAngleRad(Math.Abs(side2.Leveling.Roll));
            if (Math.Abs(roll1Normalized - roll2Normalized) > AngleToleranceRad)
                result |= CalibrationStatus.RollNotInversed;

            return result;
        }

        /// <summary>
        /// Maps into 0..2π inclusive, as in CalibrationData.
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

    public sealed class CalibrationDataOneSide : IEquatable<CalibrationDataOneSide>
    {
        [Obsolete("CTOR for JSON deserialization only")]
        public CalibrationDataOneSide()
        {
        }

        public CalibrationDataOneSide(int timeStampMs, DateTimeOffset dateTime, double roll, double pitch, double yaw)
        {
            TimetampMs = timeStampMs;
            DateTime = dateTime;
            // Angles are wrapped into -π..π, so a roll of 4.0 rad becomes 4.0 - 2π = -2.2832. The
            // parameterless constructor does no wrapping.
            Roll = NormalizeAngle(roll);
            Pitch = NormalizeAngle(pitch);
            Yaw = NormalizeAngle(yaw);
        }

        public int TimetampMs { get; set; }

        public DateTimeOffset DateTime { get; set; }

        public double Roll { get; set; }

        public double Pitch { get; set; }

        public double Yaw { get; set; }

        public bool Equals(CalibrationDataOneSide other)
        {
            // Uses a default tolerance of 1e-8 rad.
            return Equals(other, 0.00000001);
        }

        public bool Equals(CalibrationDataOneSide other, double tolerance)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Only the three angles take part; both timestamps are ignored.
            return Math.Abs(Roll - other.Roll) < tolerance && Math.Abs(Pitch - other.Pitch) < tolerance && Math.Abs(Yaw - other.Yaw) < tolerance;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalibrationDataOneSide);
        }

        public override int GetHashCode()
        {
            // Equality is tolerance-based, so angles cannot be hashed consistently with it.
            return 0;
        }

        public override string ToString()
        {
            // Radians are shown as degrees with an explicit sign and three decimals, e.g. a roll
            // of π/2 prints R+90.000°.
            return string.Format(NumberFormatInfo.InvariantInfo, "R{0:+0.000;-0.000}° P{1:+0.000;-0.000}° Y{2:+0.000;-0.000}°", Roll * 180 / Math.PI, Pitch * 180 / Math.PI, Yaw * 180 / Math.PI);
        }

        private static double NormalizeAngle(double rad)
        {
            while (rad < -Math.PI)
                rad += 2 * Math.PI;
            while (rad > Math.PI)
                rad -= 2 * Math.PI;
            return rad;
        }
    }

    public class CalibrationDataOneSideHp : IEquatable<CalibrationDataOneSideHp>
    {
        public CalibrationDataOneSideHp()
        {
        }

        public CalibrationDataOneSideHp(LevelingData leveling, CalibrationHpOneSideStatus status)
        {
            Leveling = leveling;
            TimeRemaning = 0;
            Status = status;
        }

        /// <summary>
        /// Uses a leveling duration of 10.
        /// </summary>
        public CalibrationDataOneSideHp(MotionDetector detector) : this(detector, 10)
        {
        }

        /// <summary>
        /// Starts a leveling on the detector: it resets the detector, sets a SpecialLevelingRequest
        /// with levelingDuration, and attaches three handlers that update this object as the
        /// detector runs. The object stays InPogress until OnLevelingAvailable fires. The same
        /// detector must later be passed to AbortLeveling, because only that instance holds the
        /// subscriptions.
        /// </summary>
        public CalibrationDataOneSideHp(MotionDetector detector, int levelingDuration)
        {
            if (detector == null)
                throw new ArgumentNullException(nameof(detector));
            Status = CalibrationHpOneSideStatus.InPogress;

            detector.ResetDetector("Starting calibration for accelerometer");
            detector.SpecialRequest = new SpecialLevelingRequest(levelingDuration, true);
            detector.LevelingAvailable += OnLevelingAvailable;
            detector.SecondElapsed += OnIntervalElapsed;

            double estimatedSecond = levelingDuration;
            // Until the detector reports, the remaining time equals the requested duration.
            TimeRemaning = estimatedSecond;

            detector.Reset += OnDetectorReset;
        }

        public LevelingData Leveling { get; set; }

        public double TimeRemaning { get; set; }
        public CalibrationHpOneSideStatus Status { get; set; }

        /// <summary>
        /// Removes the three handlers the constructor attached. If a different detector is passed,
        /// the removals do nothing but the status still becomes Aborted; a null detector returns
        /// without changing anything.
        /// </summary>
        public void AbortLeveling(MotionDetector detector)
        {
            if (detector == null)
                return;
            detector.LevelingAvailable -= OnLevelingAvailable;
            detector.SecondElapsed -= OnIntervalElapsed;
            detector.Reset -= OnDetectorReset;
            TimeRemaning = 0;
            Status = CalibrationHpOneSideStatus.Aborted;
        }

        /// <summary>
        /// Returns null unless the leveling finished. Roll and pitch come from the leveling's raw
        /// acceleration values and yaw from its Yaw, and the CalibrationDataOneSide constructor
        /// then wraps all three into -π..π.
        /// </summary>
        public CalibrationDataOneSide GetCalibrationDataOneSide(DateTime calibrationTime)
        {
            if (Status != CalibrationHpOneSideStatus.Done || Leveling == null)
                return null;

            var accelerationRollRaw = Leveling.GetAccelerationRollRaw();
            var accelerationPitchRaw = Leveling.GetAccelerationPitchRaw();
            var yaw = Leveling.Yaw;

            return new CalibrationDataOneSide(Leveling.LastTimestampMs, calibrationTime, accelerationRollRaw,
                accelerationPitchRaw, yaw);
        }

        private void OnDetectorReset(object sender, MotionDetectorResetEventArgs e)
        {
            var detector = sender as MotionDetector;
            // Events raised by anything other than a MotionDetector are ignored.
            if (detector == null)
                return;
            // Multiplying by 1.0 forces floating-point division: MaxDataCount 250 at IMUFreqency
            // 100 gives 2.5 rather than 2.
            double estimatedSecond = 1.0 * detector.MaxDataCount / detector.IMUFreqency;
            TimeRemaning = estimatedSecond;
        }

        private void OnIntervalElapsed(object sender, TimeElapsedEventArgs args)
        {
            // Stores the event's SecondsElapsed value directly as TimeRemaning.
            TimeRemaning = args.SecondsElapsed;
        }

        private void OnLevelingAvailable(object sender, LevelingAvailableEventArgs args)
        {
            var detector = sender as MotionDetector;
            if (detector == null)
                return;
            // All three handlers are detached first, so a later leveling from the same detector
            // cannot overwrite this side. The result is then recorded and the side marked Done.
            detector.LevelingAvailable -= OnLevelingAvailable;
            detector.Reset -= OnDetectorReset;
            detector.SecondElapsed -= OnIntervalElapsed;
            Leveling = args.Leveling;
            Status = CalibrationHpOneSideStatus.Done;
            TimeRemaning = 0;
        }

        public bool Equals(CalibrationDataOneSideHp other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // TimeRemaning is compared exactly, so two otherwise equal sides are unequal while one
            // is still counting down.
            return Equals(Leveling, other.Leveling) && TimeRemaning.Equals(other.TimeRemaning) && Status == other.Status;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalibrationDataOneSideHp);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Leveling != null ? Leveling.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ TimeRemaning.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Status;
                return hashCode;
            }
        }
    }
}
