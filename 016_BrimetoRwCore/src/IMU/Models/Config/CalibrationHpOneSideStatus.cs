/*
 * Progress of one side of a high-precision calibration.
 */
namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// Progress of one side of a high-precision calibration
    /// </summary>
    public enum CalibrationHpOneSideStatus
    {
        NotStarted = 0,
        InPogress,
        Done,
        Aborted,
    }
}
