/*
 * One data message of the IMU box, either decoded into properties (ImuDataMessage) or read
 * straight from the raw big-endian record (ImuRawDataMessage).
 */
namespace Brimeto.Rw.Core.IMU.Models
{
    /// <summary>
    /// Read-only view of one message: status flags, acceleration and rotation readings with their
    /// integration times, earth rate, position, attitude and raw counters, plus four checks whose
    /// rules lie with the implementing types.
    /// </summary>
    public interface IImuDataMessage
    {
        /// <summary>
        /// A Flags value, so bits such as Moving and ConfigMsgError can be set together; None means
        /// no bit is set.
        /// </summary>
        IMUConfigurationStatus ConfigStatus { get; }

        IMUMechanizationStatus MechanicalStatus { get; }

        /// <summary>
        /// ImuSensorStatus names only Ok (0), so any set bit shows up as an unnamed number.
        /// </summary>
        ImuSensorStatus AccelerometerStatus { get; }

        ImuSensorStatus GyroStatus { get; }

        double AccelerationX { get; }

        double AccelerationY { get; }

        double AccelerationZ { get; }

        double AccelerometerIntegralTime { get; }

        double EarthRateD { get; }

        double EarthRateE { get; }

        double EarthRateN { get; }

        double GyroIntegralTime { get; }

        double GyroX { get; }

        double GyroY { get; }

        double GyroZ { get; }

        double Height { get; }

        double Latitude { get; }

        double Longitude { get; }

        double Pitch { get; }

        double Roll { get; }

        double Yaw { get; }

        float AlignmentTimeRemainingSeconds { get; }

        float ImuTemperatureCelsius { get; }

        int GaugeRaw { get; }

        int LastTriggerMs { get; }

        int MessageCounter { get; }

        int OdometerRaw { get; }

        int TimestampMs { get; }

        string ImuHeader { get; }

        ushort DataCrc { get; }

        ushort InputCrc { get; }

        bool HasError();

        bool HasWarning();

        bool IsInitializing();

        bool IsValid();
    }
}
