/*
 * Odometer slip state, ordered by severity.
 */
namespace Brimeto.Rw.Core.IMU.SlipDetection
{
    /// <summary>
    /// Odometer slip state, ordered by severity
    /// </summary>
    public enum SlipDetectionStatus
    {
        Unknown = 0,
        AllFine,
        Warning,
        SlipDetected,
        AllDataAvailableInit = AllFine,
    }
}
