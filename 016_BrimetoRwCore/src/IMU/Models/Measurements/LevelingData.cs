/*
 * Summarizes IMU samples taken at one odometer position for nine channels: three accelerations,
 * roll, pitch, yaw and three gyro rates. For each channel it keeps the mean, the max-minus-min
 * range and the sample standard deviation. Values come either from an OnlineStatistics accumulator
 * or from a flat 27-value array, which is the form Clone also uses. The mean acceleration gives a
 * gravity direction that is rotated into the world frame with the averaged yaw, pitch and roll,
 * and its lean from the Z axis is reported as a drift angle and a correction quaternion.
 * Accelerometer-based roll and pitch, less calibration offsets, are used to correct a forward
 * direction.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.IMU.Models.Measurements
{
    public sealed class LevelingData : IEquatable<LevelingData>
    {
        /// <summary>
        /// Leaves every value at zero for a deserializer to fill in through the public setters.
        /// </summary>
        [Obsolete("CTOR for deserialization only")]
        public LevelingData()
        {
        }

        public LevelingData(int odometerRaw, int firstTimestampMs, int lastTimestampMs, OnlineStatistics stats)
        {
            // The accumulator needs at least nine dimensions because indexes 0 to 8 are read; any
            // further dimensions are ignored. The index order is fixed: 0 to 2 are accelerations
            // X, Y, Z; 3 to 5 are roll, pitch, yaw; 6 to 8 are gyro X, Y, Z.
            if (stats == null || stats.Dim < 9)
            {
                throw new ArgumentException("stats", "stats");
            }

            OdometerRaw = odometerRaw;
            FirstTimestampMs = firstTimestampMs;
            LastTimestampMs = lastTimestampMs;
            // DataCount comes from the accumulator, and EstimateConfidenceInterval later uses it
            // as the sample size.
            DataCount = stats.Count;
            AccelX = stats.Mean[0];
            AccelY = stats.Mean[1];
            AccelZ = stats.Mean[2];
            Roll = stats.Mean[3];
            Pitch = stats.Mean[4];
            Yaw = stats.Mean[5];
            GyroX = stats.Mean[6];
            GyroY = stats.Mean[7];
            GyroZ = stats.Mean[8];
            // Deltas are spreads, max minus min. For example, roll samples between 0.010 and 0.013
            // give a DeltaRoll of 0.003.
            DeltaAccelX = stats.Max[0] - stats.Min[0];
            DeltaAccelY = stats.Max[1] - stats.Min[1];
            DeltaAccelZ = stats.Max[2] - stats.Min[2];
            DeltaRoll = stats.Max[3] - stats.Min[3];
            DeltaPitch = stats.Max[4] - stats.Min[4];
            DeltaYaw = stats.Max[5] - stats.Min[5];
            DeltaGyroX = stats.Max[6] - stats.Min[6];
            DeltaGyroY = stats.Max[7] - stats.Min[7];
            DeltaGyroZ = stats.Max[8] - stats.Min[8];
            StdAccelX = stats.SampleStandardDeviation[0];
            StdAccelY = stats.SampleStandardDeviation[1];
            StdAccelZ = stats.SampleStandardDeviation[2];
            StdRoll = stats.SampleStandardDeviation[3];
            StdPitch = stats.SampleStandardDeviation[4];
            StdYaw = stats.SampleStandardDeviation[5];
            StdGyroX = stats.SampleStandardDeviation[6];
            StdGyroY = stats.SampleStandardDeviation[7];
            StdGyroZ = stats.SampleStandardDeviation[8];
        }

        /// <summary>
        ///     Sanity check for systems other than .NET Framework (> 4.0) e.g. Mono.
        /// </summary>
        public LevelingData(int odometerRaw, int firstTimestampMs, int lastTimestampMs, int dataCount, double[] values)
        {
            // The array must hold exactly 27 values in three blocks of nine: means at 0 to 8,
            // ranges at 9 to 17 and standard deviations at 18 to 26. Each block follows the
            // channel order of the statistics constructor, and Clone builds the array in this
            // order.
            if (values == null || values.Length != 27)
            {
                throw new ArgumentException("values", "values");
            }

            OdometerRaw = odometerRaw;
            FirstTimestampMs = firstTimestampMs;
            LastTimestampMs = lastTimestampMs;
            DataCount = dataCount;
            AccelX = values[0];
            AccelY = values[1];
            AccelZ = values[2];
            Roll = values[3];
            Pitch = values[4];
            Yaw = values[5];
            GyroX = values[6];
            GyroY = values[7];
            GyroZ = values[8];
            DeltaAccelX = values[9];
            DeltaAccelY = values[10];
            DeltaAccelZ = values[11];
            DeltaRoll = values[12];
            DeltaPitch = values[13];
            DeltaYaw = values[14];
            DeltaGyroX = values[15];
            DeltaGyroY = values[16];
            DeltaGyroZ = values[17];
            StdAccelX = values[18];
            StdAccelY = values[19];
            StdAccelZ = values[20];
            StdRoll = values[21];
            StdPitch = values[22];
            StdYaw = values[23];
            StdGyroX = values[24];
            StdGyroY = values[25];
            StdGyroZ = values[26];
        }

        public int OdometerRaw { get; set; }
        public int FirstTimestampMs { get; set; }
        public int LastTimestampMs { get; set; }
        public int DataCount { get; set; }

        public double AccelX { get; set; }

        public double AccelY { get; set; }

        public double AccelZ { get; set; }

        public double Roll { get; set; }

        public double Pitch { get; set; }

        public double Yaw { get; set; }

        public double GyroX { get; set; }

        public double GyroY { get; set; }

        public double GyroZ { get; set; }

        public double DeltaAccelX { get; set; }

        public double DeltaAccelY { get; set; }

        public double DeltaAccelZ { get; set; }

        public double DeltaRoll { get; set; }

        public double DeltaPitch { get; set; }

        public double DeltaYaw { get; set; }

        public double DeltaGyroX { get; set; }

        public double DeltaGyroY { get; set; }

        public double DeltaGyroZ { get; set; }

        public double StdAccelX { get; set; }

        public double StdAccelY { get; set; }

        public double StdAccelZ { get; set; }

        public double StdRoll { get; set; }

        public double StdPitch { get; set; }

        public double StdYaw { get; set; }

        public double StdGyroX { get; set; }

        public double StdGyroY { get; set; }

        public double StdGyroZ { get; set; }

        /// <summary>
        /// A sensor whose world-frame normal lies along Z gives a drift angle of zero, and the
        /// angle grows as the rotated gravity direction tilts away from Z.
        /// </summary>
        public Angle EstimateDriftAngle()
        {
            var normal = GetDriftPlaneNormalWorldFrame();
            var angle = normal.Angle(Vector3D.ZAxis);
            return Angle.FromRad(angle);
        }

        public Quaternion GetDriftCorrectionWorldFrame()
        {
            // Uses the same world-frame normal as EstimateDriftAngle, paired with the Z axis, so
            // the quaternion and the drift angle come from the same tilt.
            var p1 = GetDriftPlaneNormalWorldFrame();
            return new Quaternion(p1, Vector3D.ZAxis);
        }

        /// <summary>
        /// Computes a rotation matrix which maps the components x,y,z
        /// of the plane normal to have x=y=0 and z=1.
        /// </summary>
        public Vector3D GetDriftPlaneNormalWorldFrame()
        {
            // compute a transformation matrix for the given vector
            var g = GetAccelerationRawTrolley().Normalize(); // already normalized
            // convert the direction in the trolley axes to the world representation
            var M =
                TrolleyIMUDataPoint.ComputeRotationMatrix(Yaw, Pitch,
                    Roll); // final solution is yaw- pitch- roll rotation
            // The mean acceleration is remapped from IMU to trolley axes before the yaw, pitch and
            // roll matrix rotates it into the world frame. Without the remap, the matrix would
            // rotate the wrong components.
            return M * g; // gravity unit vector, only component with x, y, z
        }

        /// <summary>
        /// Norm confidence 95%
        /// </summary>
        public Vector3D EstimateConfidenceInterval()
        {
            // n is the magnitude of the mean acceleration. Each axis interval is divided by it so
            // the bounds are relative to that magnitude and sit on the same scale as the normal
            // shown in ToString. If all three means are zero, n is zero and the division yields
            // infinity or NaN.
            var n = Math.Sqrt(AccelX * AccelX + AccelY * AccelY + AccelZ * AccelZ);
            var p1 = OnlineStatistics.ComputeConfidence95Interval(DataCount, StdAccelX);
            var p2 = OnlineStatistics.ComputeConfidence95Interval(DataCount, StdAccelY);
            var p3 = OnlineStatistics.ComputeConfidence95Interval(DataCount, StdAccelZ);
            return new Vector3D(p1 / n, p2 / n, p3 / n);
        }

        public double GetAccelerationRollRaw()
        {
            // Roll is taken from the gravity vector alone. With AccelY 0 and AccelZ −9.81,
            // Atan2(0, 9.81) gives 0; with AccelY 9.81 and AccelZ −9.81, it gives π/4.
            return Math.Atan2(AccelY, -AccelZ);
        }

        /// <summary>
        ///     from:
        ///     http://www.vectornav.com/support/library/magnetometer
        ///     Xsens trick:
        ///     (x,y,z)raw = (–y,–x,–z)trolley
        ///     roll =  ATAN2(y,–z)
        ///     pitch = ASIN(-x / SQRT(x*x+y*y+z*z))  or  ATAN((-x / SQRT(y*y+z*z))
        ///     (90 degree things have pitch = 0 degree -x / SQRT(y*y+z*z).)
        /// </summary>
        public double GetAccelerationPitchRaw()
        {
            // accY  =  (-a.X , +a.Y , +a.Z) 
            var vsa = GetAccelerationRawImu();
            // Pitch is the arcsine of minus X over the vector length. AccelX of 0 gives 0, and
            // AccelX equal to minus the length gives π/2. A zero vector makes the ratio NaN.
            return Math.Asin(-vsa.X / vsa.Length());
        }

        public void GetRollPitch(IMUCalibration calibration, out double roll, out double pitch)
        {
            if (calibration == null)
                throw new ArgumentNullException("calibration");

            // Calibration is checked first, then the mechanical offsets are subtracted from the
            // accelerometer-derived angles, so an offset equal to the raw angle yields zero.
            roll = GetAccelerationRollRaw() - calibration.MechanicalRollOffset;
            pitch = GetAccelerationPitchRaw() - calibration.MechanicalPitchOffset;
        }

        public Vector3D GetCorrectedForwardDirection(Vector3D oldDirectionForward, IMUCalibration calibration)
        {
            double pitch, roll;
            GetRollPitch(calibration, out roll, out pitch);
            // get horizontal angle from old direction using a RHS
            var hangle = oldDirectionForward.HorizontalAngle();

            // Rotates about Z by the negated horizontal angle of the old direction; the old
            // direction's vertical component does not enter the result.
            var M1 = Matrix3D.Rotate(Vector3D.ZAxis, -hangle);

            // rotate in pitch direction
            var M2 = Matrix3D.Rotate(Vector3D.XAxis, pitch);

            // In M1*M2 applied to the Y axis, the pitch rotation about X acts first and the
            // rotation about Z second. The result is therefore the Y axis tilted by the calibrated
            // pitch and then turned by the old direction's horizontal angle.
            return (M1*M2)* Vector3D.YAxis;
        }

        public LevelingData Clone()
        {
            // The array order must match the 27-value constructor exactly, or fields would be
            // swapped in the copy.
            var values = new[]
            {
                AccelX, AccelY, AccelZ,
                Roll, Pitch, Yaw,
                GyroX, GyroY, GyroZ,
                DeltaAccelX, DeltaAccelY, DeltaAccelZ,
                DeltaRoll, DeltaPitch, DeltaYaw,
                DeltaGyroX, DeltaGyroY, DeltaGyroZ,

                StdAccelX, StdAccelY, StdAccelZ,
                StdRoll, StdPitch, StdYaw,
                StdGyroX, StdGyroY, StdGyroZ
            };

            return new LevelingData(OdometerRaw, FirstTimestampMs, LastTimestampMs, DataCount, values);
        }

        public bool Equals(LevelingData other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Every stored value takes part. Doubles are compared with Equals, which treats two
            // NaN values as equal and uses no tolerance, so values differing only in the last
            // digit are unequal.
            return OdometerRaw == other.OdometerRaw
                   && FirstTimestampMs == other.FirstTimestampMs
                   && LastTimestampMs == other.LastTimestampMs
                   && DataCount == other.DataCount
                   && AccelX.Equals(other.AccelX)
                   && AccelY.Equals(other.AccelY)
                   && AccelZ.Equals(other.AccelZ)
                   && Roll.Equals(other.Roll)
                   && Pitch.Equals(other.Pitch)
                   && Yaw.Equals(other.Yaw)
                   && GyroX.Equals(other.GyroX)
                   && GyroY.Equals(other.GyroY)
                   && GyroZ.Equals(other.GyroZ)
                   && DeltaAccelX.Equals(other.DeltaAccelX)
                   && DeltaAccelY.Equals(other.DeltaAccelY)
                   && DeltaAccelZ.Equals(other.DeltaAccelZ)
                   && DeltaRoll.Equals(other.DeltaRoll)
                   && DeltaPitch.Equals(other.DeltaPitch)
                   && DeltaYaw.Equals(other.DeltaYaw)
                   && DeltaGyroX.Equals(other.DeltaGyroX)
                   && DeltaGyroY.Equals(other.DeltaGyroY)
                   && DeltaGyroZ.Equals(other.DeltaGyroZ)
                   && StdAccelX.Equals(other.StdAccelX)
                   && StdAccelY.Equals(other.StdAccelY)
                   && StdAccelZ.Equals(other.StdAccelZ)
                   && StdRoll.Equals(other.StdRoll)
                   && StdPitch.Equals(other.StdPitch)
                   && StdYaw.Equals(other.StdYaw)
                   && StdGyroX.Equals(other.StdGyroX)
                   && StdGyroY.Equals(other.StdGyroY)
                   && StdGyroZ.Equals(other.StdGyroZ);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LevelingData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields that Equals compares, so equal instances hash alike. Each
                // step multiplies by 397 and XORs in the next field, and unchecked lets the
                // product wrap instead of throwing.
                var hashCode = OdometerRaw;
                hashCode = (hashCode * 397) ^ FirstTimestampMs;
                hashCode = (hashCode * 397) ^ LastTimestampMs;
                hashCode = (hashCode * 397) ^ DataCount;
                hashCode = (hashCode * 397) ^ AccelX.GetHashCode();
                hashCode = (hashCode * 397) ^ AccelY.GetHashCode();
                hashCode = (hashCode * 397) ^ AccelZ.GetHashCode();
                hashCode = (hashCode * 397) ^ Roll.GetHashCode();
                hashCode = (hashCode * 397) ^ Pitch.GetHashCode();
                hashCode = (hashCode * 397) ^ Yaw.GetHashCode();
                hashCode = (hashCode * 397) ^ GyroX.GetHashCode();
                hashCode = (hashCode * 397) ^ GyroY.GetHashCode();
                hashCode = (hashCode * 397) ^ GyroZ.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaAccelX.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaAccelY.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaAccelZ.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaRoll.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaPitch.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaYaw.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaGyroX.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaGyroY.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaGyroZ.GetHashCode();
                hashCode = (hashCode * 397) ^ StdAccelX.GetHashCode();
                hashCode = (hashCode * 397) ^ StdAccelY.GetHashCode();
                hashCode = (hashCode * 397) ^ StdAccelZ.GetHashCode();
                hashCode = (hashCode * 397) ^ StdRoll.GetHashCode();
                hashCode = (hashCode * 397) ^ StdPitch.GetHashCode();
                hashCode = (hashCode * 397) ^ StdYaw.GetHashCode();
                hashCode = (hashCode * 397) ^ StdGyroX.GetHashCode();
                hashCode = (hashCode * 397) ^ StdGyroY.GetHashCode();
                hashCode = (hashCode * 397) ^ StdGyroZ.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Only the Hours and Minutes parts of the first timestamp are printed, so whole days
            // drop out: 90,000,000 ms is 1 day 1 h and prints as 1h 00min.
            var firstTimestamp = TimeSpan.FromMilliseconds(FirstTimestampMs);
            var drift = EstimateDriftAngle();
            var normal = GetDriftPlaneNormalWorldFrame();
            var confi = EstimateConfidenceInterval();
            // E and N are the X and Y of the world-frame normal, printed with an explicit sign and
            // with a leading space for zero, such as +0.012 or -0.003. Only the X and Y confidence
            // bounds are shown.
            return string.Format(NumberFormatInfo.InvariantInfo,
                "Drift {0:F2}° E{1:+0.000;-0.000; 0.000} N{2:+0.000;-0.000; 0.000} ±[{3:F4} {4:F4}] after {5}h {6:00}min",
                drift.Deg, normal.X, normal.Y, confi.X, confi.Y, firstTimestamp.Hours, firstTimestamp.Minutes);
        }

        internal Vector3D GetAccelerationRawImu()
        {
            return new Vector3D(AccelX, AccelY, AccelZ);
        }

        internal Vector3D GetAccelerationRawTrolley()
        {
            // Trolley axes swap X and Y and negate all three, so a raw IMU vector (1, 2, 3)
            // becomes (−2, −1, −3).
            return new Vector3D(-AccelY, -AccelX, -AccelZ);
        }
    }
}
