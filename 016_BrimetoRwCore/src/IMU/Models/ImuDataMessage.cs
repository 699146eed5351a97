/*
 * Holds one decoded IMU message and derives status checks from its mechanization and configuration
 * flags. ToString condenses the message into one line: a severity prefix, the time in seconds,
 * both flag sets, and the temperature. The remaining alignment time is added while it is positive.
 */
namespace Brimeto.Rw.Core.IMU.Models
{
    using System.Globalization;
    using System.Text;

    public class ImuDataMessage : IImuDataMessage
    {
        public int TimestampMs { get; set; }

        public int OdometerRaw { get; set; }

        public int GaugeRaw { get; set; }

        public int LastTriggerMs { get; set; }

        public string ImuHeader { get; set; }

        public int MessageCounter { get; set; }

        public double Roll { get; set; }

        public double Pitch { get; set; }

        public double Yaw { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Height { get; set; }

        public IMUConfigurationStatus ConfigStatus { get; set; }

        public IMUMechanizationStatus MechanicalStatus { get; set; }

        public float ImuTemperatureCelsius { get; set; }

        public double GyroX { get; set; }

        public double GyroY { get; set; }

        public double GyroZ { get; set; }

        public ImuSensorStatus GyroStatus { get; set; }

        public double AccelerationX { get; set; }

        public double AccelerationY { get; set; }

        public double AccelerationZ { get; set; }

        public ImuSensorStatus AccelerometerStatus { get; set; }

        public double GyroIntegralTime { get; set; }

        public double AccelerometerIntegralTime { get; set; }

        public float AlignmentTimeRemainingSeconds { get; set; }

        public double EarthRateN { get; set; }

        public double EarthRateE { get; set; }

        public double EarthRateD { get; set; }

        public ushort InputCrc { get; set; }

        public ushort DataCrc { get; set; }

        /// <summary>
        /// Either a mechanization no-go or a configuration message error counts as an error.
        /// </summary>
        public bool HasError()
        {
            return this.MechanicalStatus.HasFlag(IMUMechanizationStatus.MechanicalNoGo)
                   || this.ConfigStatus.HasFlag(IMUConfigurationStatus.ConfigMsgError);
        }

        public bool IsInitializing()
        {
            return (this.MechanicalStatus & IMUMechanizationStatus.DataValid) == 0;
        }

        public bool HasWarning()
        {
            return this.MechanicalStatus.HasFlag(IMUMechanizationStatus.MechanicalWarning)
                   || this.ConfigStatus.HasFlag(IMUConfigurationStatus.EarthRateNotPlausible);
        }

        /// <summary>
        /// Tests only the DataValid bit, so other set flags do not matter here.
        /// </summary>
        public bool IsValid()
        {
            return this.MechanicalStatus.HasFlag(IMUMechanizationStatus.DataValid);
        }

        /// <summary>
        /// Exact equality: the message qualifies only when DataValid is the sole mechanization flag
        /// and Moving the sole configuration value, so any extra flag fails it.
        /// </summary>
        public bool IsValidRecordingStatus()
        {
            return this.MechanicalStatus == IMUMechanizationStatus.DataValid
                && this.ConfigStatus == IMUConfigurationStatus.Moving;
        }

        public override string ToString()
        {
            // Invariant formatting keeps a dot as the decimal separator whatever the current
            // culture.
            var nfi = NumberFormatInfo.InvariantInfo;
            var sb = new StringBuilder(256);

            // The checks run in order and only the first match writes its prefix, so a line
            // carries at most one.
            if (this.HasError())
            {
                sb.Append("ERROR ");
            }
            else if (this.IsInitializing())
            {
                sb.Append("INIT ");
            }
            else if (this.HasWarning())
            {
                sb.Append("WARN ");
            }

            // Milliseconds become seconds with three decimals: 12345 is written as 12.345s.
            sb.AppendFormat(nfi, "{0:F3}s|", this.TimestampMs / 1000.0);
            sb.Append(this.MechanicalStatus);
            sb.Append('|');
            sb.Append(this.ConfigStatus);
            // The alignment countdown is shown only while positive, rounded to whole seconds.
            if (this.AlignmentTimeRemainingSeconds > 0)
            {
                sb.AppendFormat(nfi, " (aligned in {0:F0}s, temp={1:F1}°C)", this.AlignmentTimeRemainingSeconds, this.ImuTemperatureCelsius);
            }
            else
            {
                sb.AppendFormat(nfi, " (temp={0:F1}°C)", this.ImuTemperatureCelsius);
            }

            return sb.ToString();
        }
    }
}
