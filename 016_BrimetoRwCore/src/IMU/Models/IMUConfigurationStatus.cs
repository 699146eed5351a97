/*
 * Configuration status bits of an IMU data message.
 */
using System;

namespace Brimeto.Rw.Core.IMU.Models
{
    /// <summary>
    /// Configuration status bits of an IMU data message
    /// </summary>
    [Flags]
    public enum IMUConfigurationStatus
    {
        None = 0,
        ConfigMsgError = 1,
        EarthRateNotPlausible = 2,
        Moving = 4,
    }
}
