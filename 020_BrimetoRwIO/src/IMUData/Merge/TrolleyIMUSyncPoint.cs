/*
 * Holds one matching moment between trolley and IMU: the measurement point type plus each side's
 * timestamp and raw odometer.
 */
using Brimeto.Rw.Core.IMU.Models.Measurements;

namespace Brimeto.Rw.IO.IMUData.Merge {
    public struct TrolleyIMUSyncPoint {
        public readonly MeasurementPointType Type;
        public readonly int TrolleyTimestampMs;
        public readonly int TrolleyOdometerRaw;
        public readonly int ImuOdometerRaw;
        public readonly int ImuTimestampMs;

        public TrolleyIMUSyncPoint(MeasurementPointType type, int trolleyTimestampMs, int trolleyOdometerRaw,
            int imuOdometerRaw, int imuTimestampMs) {
            // Clears all fields first; each is then set from the arguments.
            this = default;
            this.Type = type;
            this.TrolleyTimestampMs = trolleyTimestampMs;
            this.TrolleyOdometerRaw = trolleyOdometerRaw;
            this.ImuOdometerRaw = imuOdometerRaw;
            this.ImuTimestampMs = imuTimestampMs;
        }
    }
}
