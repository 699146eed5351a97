/*
 * Wraps one fixed-length IMU status record and exposes its fields by reading and writing a single
 * byte buffer at fixed offsets. Raw integers are converted to physical units through the
 * Lci100N.FromRaw and Lci100N.ToRaw helpers. Nothing is parsed up front: every getter decodes on
 * demand, and the few setters encode back into the same buffer, so that buffer is the only state.
 * The status checks combine the mechanization and configuration flag bytes, and ToString uses them
 * for its prefix. The buffer can be copied out to a DTO, written to a stream, cloned or handed out
 * by reference.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.Models
{
    /// <summary>
    /// Because this struct wraps a reference-typed buffer, copies of a value share one byte array,
    /// and a setter called on one copy changes what every other copy reads. Use Clone to get an
    /// independent message.
    /// </summary>
    public struct ImuRawDataMessage : IImuDataMessage
    {
        /// <summary>
        /// Byte length of one message. The last field, DataCrc, occupies offsets 112 and 113, so
        /// every accessor stays inside the first 114 bytes.
        /// </summary>
        public const int Size = 114;

        /// <summary>
        /// Every property reads or writes this buffer at a fixed offset, so field offsets must not
        /// overlap. For example, the Int32 fields at 58, 62 and 66 each span four bytes.
        /// </summary>
        private readonly byte[] _raw;

        public ImuRawDataMessage(byte[] rawMessage)
        {
            // Null input yields an all-zero buffer, so every field decodes from a raw zero instead
            // of throwing.
            if (rawMessage == null)
            {
                // seems we got a network message
                _raw = new byte[Size];
            }
            else if (rawMessage.Length < Size)
            {
                // seems we got a network message
                _raw = new byte[Size];
                // Shorter input is copied into the start of a fresh buffer and the missing tail
                // stays zero, so fields beyond the received bytes decode from zeros.
                Array.Copy(rawMessage, _raw, rawMessage.Length);
            }
            else
            {
                // Arrays of Size bytes or more are kept by reference without copying, so the
                // caller's array and this message see each other's writes. Bytes past Size are
                // never read, and WriteTo leaves them out.
                _raw = rawMessage;
            }
        }

        /// <summary>
        /// [ms] we timestamp our internal representation when processing the data
        /// </summary>
        public int TimestampMs => _raw.Int32(0);

        /// <summary>
        /// odometer change is detected in this measurement
        /// </summary>
        public int OdometerRaw => _raw.Int32(4);

        /// <summary>
        /// [100N raw] gauge raw value
        /// </summary>
        public int GaugeRaw
        {
            get => _raw.Int32(8);
            set => _raw.WriteInt32(8, value);
        }

        /// <summary>
        /// [ms] we can use this to time-correlate the GPS events using first order integration from
        /// IMU timestamps from one trigger to another
        /// </summary>
        public int LastTriggerMs => _raw.Int32(12);

        /// <summary>
        /// Tg
        /// </summary>
        public string ImuHeader => new string(new[] {(char) _raw[17], (char) _raw[16]});

        /// <summary>
        /// increases by one from 1 to 2^31. Can be used to detect skipped and duplicate messages
        /// </summary>
        public int MessageCounter => _raw.Int32(18);

        /// <summary>
        /// [rad] -  IMU angle in RAD only,  semi circle   / (6E8)
        /// to get degrees: multiply by 180/pi
        /// </summary>
        public double Roll
        {
            // Specified right-hand coordinate system, with
            // pitch positive nose-up (about Y axis)
            // roll positive right wing down (about X axis)
            // yaw positive to the east (about Z axis)
            //
            // RW 1.4.02.03 sends positive yaw left and number between [0-2Pi)
            // RW 1.4.02.04 sends positive yaw right (east) and number between (-Pi..Pi]
            //
            // Rufus (1.5.0.5) and all other future versions of the software
            // expect corrected yaw spec (yaw positive right, number between (-Pi..Pi]).
            get => -Lci100N.FromRaw.GyroAngleRad(_raw.Int32(22));
            // The setter mirrors the getter: the angle is converted to raw first and then negated.
            // Setting a value and reading it back therefore returns the same angle, as long as
            // ToRaw and FromRaw are inverse.
            set => _raw.WriteInt32(22, -Lci100N.ToRaw.GyroAngleRad(value));
        }

        /// <summary>
        /// [rad]
        /// </summary>
        public double Pitch
        {
            // Same sign flip as Roll, applied on both read and write.
            get => -Lci100N.FromRaw.GyroAngleRad(_raw.Int32(26));
            set => _raw.WriteInt32(26, -Lci100N.ToRaw.GyroAngleRad(value));
        }

        /// <summary>
        /// [rad]
        /// </summary>
        public double Yaw
        {
            // The angle is stored as its complement to π. Reading returns π minus the converted
            // raw angle, and the setter writes the raw form of π minus the value, so a set
            // followed by a get returns the original angle. A raw zero therefore reads as π.
            get => Math.PI - Lci100N.FromRaw.GyroAngleRad(_raw.Int32(30));
            set => _raw.WriteInt32(30, Lci100N.ToRaw.GyroAngleRad(Math.PI - value));
        }

        /// <summary>
        /// [rad]
        /// </summary>
        public double Latitude => Lci100N.FromRaw.Wgs84AngleRad(_raw.Int64(34));

        /// <summary>
        /// [rad]
        /// </summary>
        public double Longitude => Lci100N.FromRaw.Wgs84AngleRad(_raw.Int64(42));

        /// <summary>
        /// [m]
        /// </summary>
        public double Height => Lci100N.FromRaw.HeightMeter(_raw.Int32(50));

        /// <summary>
        /// [Configuration Status]
        /// Flags can be set and reset dynamically, in any order, at any time.
        /// </summary>
        public IMUConfigurationStatus ConfigStatus => (IMUConfigurationStatus) _raw[54];

        /// <summary>
        /// [Mechanical Status]
        /// Flags can be set and reset dynamically, in any order, at any time.
        /// </summary>
        public IMUMechanizationStatus MechanicalStatus => (IMUMechanizationStatus) _raw[55];

        /// <summary>
        /// IMU temperature [deg C]
        /// </summary>
        public float ImuTemperatureCelsius => Lci100N.FromRaw.ImuTemperatureCelcius(_raw.Int16(56));

        /// <summary>
        /// Rad
        /// </summary>
        public double GyroX => Lci100N.FromRaw.GyroIncrementRad(_raw.Int32(58));

        /// <summary>
        /// Rad
        /// </summary>
        public double GyroY => Lci100N.FromRaw.GyroIncrementRad(_raw.Int32(62));

        /// <summary>
        /// Rad
        /// </summary>
        public double GyroZ => Lci100N.FromRaw.GyroIncrementRad(_raw.Int32(66));

        /// <summary>
        /// [GyroStatus]
        /// </summary>
        public ImuSensorStatus GyroStatus => (ImuSensorStatus) _raw.Int32(70);

        /// <summary>
        /// m/sec
        /// </summary>
        public double AccelerationX => Lci100N.FromRaw.AccelerationMeterPerSecond(_raw.Int32(74));

        /// <summary>
        /// m/sec
        /// </summary>
        public double AccelerationY => Lci100N.FromRaw.AccelerationMeterPerSecond(_raw.Int32(78));

        /// <summary>
        /// m/sec
        /// </summary>
        public double AccelerationZ => Lci100N.FromRaw.AccelerationMeterPerSecond(_raw.Int32(82));

        /// <summary>
        /// Read as a four-byte integer at offset 86 and cast straight to the flags enum, like
        /// GyroStatus at 70.
        /// </summary>
        public ImuSensorStatus AccelerometerStatus => (ImuSensorStatus) _raw.Int32(86);

        /// <summary>
        /// seconds/1000 since last output = time delta for accelerations to determine velocities
        /// int cast is millisec, round a mulitple of 10ms
        /// </summary>
        public double GyroIntegralTime => Lci100N.FromRaw.IntegralTimeSeconds(_raw.Int16(90));

        /// <summary>
        /// seconds/1000 since last output integral time for accelerations to determine velocities
        /// int cast is millisec, round a mulitple of 10ms
        /// </summary>
        public double AccelerometerIntegralTime => Lci100N.FromRaw.IntegralTimeSeconds(_raw.Int16(92));

        /// <summary>
        /// [seconds]
        /// Time remaining in alignment process, in seconds.  If gyrocompass/external heading initialization is chosen, the time
        /// remaining continues to count down until the set alignment time is reached.
        /// </summary>
        public float AlignmentTimeRemainingSeconds => Lci100N.FromRaw.AlignmentTimeRemaining(_raw.Int32(94));

        /// <summary>
        /// [rad/s] North component of the earth rate
        /// </summary>
        public double EarthRateN
        {
            // All three earth-rate components use one shared conversion in both directions, at the
            // consecutive four-byte offsets 98, 102 and 106.
            get => Lci100N.FromRaw.EarthRateRadPerSecond(_raw.Int32(98));
            set => _raw.WriteInt32(98, Lci100N.ToRaw.EarthRateRadPerSecond(value));
        }

        /// <summary>
        /// [rad/s] East component of the earth rate
        /// </summary>
        public double EarthRateE
        {
            get => Lci100N.FromRaw.EarthRateRadPerSecond(_raw.Int32(102));
            set => _raw.WriteInt32(102, Lci100N.ToRaw.EarthRateRadPerSecond(value));
        }

        /// <summary>
        /// [rad/s] Down component of the earth rate
        /// </summary>
        public double EarthRateD
        {
            get => Lci100N.FromRaw.EarthRateRadPerSecond(_raw.Int32(106));
            set => _raw.WriteInt32(106, Lci100N.ToRaw.EarthRateRadPerSecond(value));
        }

        /// <summary>
        /// CRC input
        /// </summary>
        public ushort InputCrc => _raw.UInt16(110);

        /// <summary>
        /// CRC data
        /// </summary>
        public ushort DataCrc => _raw.UInt16(112);

        /// <summary>
        /// returns if error
        /// </summary>
        public bool HasError()
        {
            // An error is reported when either the mechanization no-go flag (byte 55) or the
            // configuration message-error flag (byte 54) is set.
            return MechanicalStatus.HasFlag(IMUMechanizationStatus.MechanicalNoGo) ||
                   ConfigStatus.HasFlag(IMUConfigurationStatus.ConfigMsgError);
        }

        public bool IsInitializing()
        {
            // Returns true whenever the data-valid bit is clear in the mechanization byte, whatever
            // the other flags are.
            return (MechanicalStatus & IMUMechanizationStatus.DataValid) == 0;
        }

        /// <summary>
        /// returns if warned
        /// </summary>
        public bool HasWarning()
        {
            // A warning is reported on the mechanization warning flag, or when the configuration
            // byte marks the earth rate as not plausible.
            return MechanicalStatus.HasFlag(IMUMechanizationStatus.MechanicalWarning) ||
                   ConfigStatus.HasFlag(IMUConfigurationStatus.EarthRateNotPlausible);
        }

        /// <summary>
        /// return if valid
        /// </summary>
        public bool IsValid()
        {
            return MechanicalStatus.HasFlag(IMUMechanizationStatus.DataValid);
        }

        /// <summary>
        ///   Return the parsed instance of this message as a data transfer object (DTO).
        /// </summary>
        public ImuDataMessage GetDataTransferObject()
        {
            // Every property getter runs once here, so the DTO holds converted values taken at
            // this moment and does not follow later writes to the buffer.
            return new ImuDataMessage
            {
                TimestampMs = TimestampMs,
                OdometerRaw = OdometerRaw,
                GaugeRaw = GaugeRaw,
                LastTriggerMs = LastTriggerMs,
                ImuHeader = ImuHeader,
                MessageCounter = MessageCounter,
                Roll = Roll,
                Pitch = Pitch,
                Yaw = Yaw,
                Latitude = Latitude,
                Longitude = Longitude,
                Height = Height,
                ConfigStatus = ConfigStatus,
                MechanicalStatus = MechanicalStatus,
                ImuTemperatureCelsius = ImuTemperatureCelsius,
                GyroX = GyroX,
                GyroY = GyroY,
                GyroZ = GyroZ,
                GyroStatus = GyroStatus,
                AccelerationX = AccelerationX,
                AccelerationY = AccelerationY,
                AccelerationZ = AccelerationZ,
                AccelerometerStatus = AccelerometerStatus,
                GyroIntegralTime = GyroIntegralTime,
                AccelerometerIntegralTime = AccelerometerIntegralTime,
                AlignmentTimeRemainingSeconds = AlignmentTimeRemainingSeconds,
                EarthRateN = EarthRateN,
                EarthRateE = EarthRateE,
                EarthRateD = EarthRateD,
                InputCrc = InputCrc,
                DataCrc = DataCrc
            };
        }

        public override string ToString()
        {
            var formatInfo = NumberFormatInfo.InvariantInfo;
            var sb = new StringBuilder(256);
            // At most one prefix is written, chosen in the order error, init, warning, so an error
            // hides the other two.
            if (HasError()) sb.Append("ERROR ");
            else if (IsInitializing()) sb.Append("INIT ");
            else if (HasWarning()) sb.Append("WARN ");

            // Invariant formatting keeps the decimal point fixed. A TimestampMs of 12345 prints as
            // 12.345s, followed by the flag names of the mechanization and configuration bytes.
            sb.AppendFormat(formatInfo, "{0:F3}s|", TimestampMs / 1000.0);
            sb.Append(MechanicalStatus);
            sb.Append('|');
            sb.Append(ConfigStatus);
            // The alignment countdown is shown only while it is positive; once it reaches zero,
            // only the temperature follows.
            if (AlignmentTimeRemainingSeconds > 0)
            {
                sb.AppendFormat(formatInfo, " (aligned in {0:F0}s, temp={1:F1}°C)",
                    AlignmentTimeRemainingSeconds, ImuTemperatureCelsius);
            }
            else
            {
                sb.AppendFormat(formatInfo, " (temp={0:F1}°C)", ImuTemperatureCelsius);
            }

            return sb.ToString();
        }

        public void WriteTo(Stream destination)
        {
            // Writes exactly Size bytes from the start of the buffer, even when the wrapped array
            // is longer.
            destination.Write(_raw, 0, Size);
        }

        public ImuRawDataMessage Clone()
        {
            // Copies the first Size bytes into a new array, so the clone never shares a buffer
            // with this message. The new array also passes the constructor's length check without
            // being copied again.
            var raw = new byte[Size];
            Array.Copy(_raw, raw, Size);
            return new ImuRawDataMessage(raw);
        }

        /// <summary>Return a reference to the internally stored byte buffer.</summary>
        /// <returns>the internal byte buffer</returns>
        public byte[] GetBytesRef()
        {
            // No copy is made: writes through the returned array change this message and every
            // struct copy that shares the buffer.
            return _raw;
        }
    }
}
