/*
 * Code of an IMU box error.
 */
namespace Brimeto.Rw.Core.IMU.Models.Diagnostics
{
    /// <summary>
    /// Code of an IMU box error
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
    }
}
