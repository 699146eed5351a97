/*
 * Holds one immutable slip-detection result, with a shared Unknown value for when no result
 * exists, and renders it as a short readable line.
 */
using System.Globalization;
using Brimeto.Rw.Core.IMU.SlipDetection;

namespace Brimeto.Rw.Core.IMU.Models
{
    public sealed class SlipInfo
    {
        public SlipInfo(SlipDetectionStatus status, int timestampMs, int regionIndex, double estimatedSlip,
            double velocityOdometer, double velocityAccelerometer)
        {
            Status = status;
            TimestampMs = timestampMs;
            RegionIndex = regionIndex;
            EstimatedSlip = estimatedSlip;
            VelocityOdometer = velocityOdometer;
            VelocityAccelerometer = velocityAccelerometer;
        }

        /// <summary>
        /// A single shared instance; since every property is get-only, it can be handed out
        /// anywhere without copying.
        /// </summary>
        public static readonly SlipInfo Unknown =
            new SlipInfo(SlipDetectionStatus.Unknown, 0, 0, 0.0, 0.0, 0.0);

        public SlipDetectionStatus Status { get; }
        public int TimestampMs { get; }
        public int RegionIndex { get; }
        public double EstimatedSlip { get; }
        public double VelocityOdometer { get; }
        public double VelocityAccelerometer { get; }

        public override string ToString()
        {
            // Each known status has its own wording. Slip is multiplied by 1000 to give
            // millimetres and the timestamp divided by 1000 to give seconds, so an EstimatedSlip
            // of 0.0034 at 12500 ms in region 3 prints as slip ~3.4mm at t=12.5s R3.
            switch (Status)
            {
                case SlipDetectionStatus.Unknown:
                    return "unknown";
                case SlipDetectionStatus.AllFine:
                    return "no slip";
                case SlipDetectionStatus.Warning:
                    return string.Format(NumberFormatInfo.InvariantInfo,
                        "? continuous slip ~{0:F1}mm (rough estimate) at t={1:F1}s R{2} ?",
                        EstimatedSlip * 1000.0, TimestampMs / 1000.0, RegionIndex);
                case SlipDetectionStatus.SlipDetected:
                    return string.Format(NumberFormatInfo.InvariantInfo,
                        "! slip ~{0:F1}mm (rough estimate) at t={1:F1}s R{2} !",
                        EstimatedSlip * 1000.0, TimestampMs / 1000.0, RegionIndex);
            }

            // Any status value not matched above falls through to a generic line that prints the
            // status name itself.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0} slip ~{1:F1}mm at t={2:F1}s R{3}", Status,
                EstimatedSlip * 1000.0, TimestampMs / 1000.0, RegionIndex);
        }
    }
}
