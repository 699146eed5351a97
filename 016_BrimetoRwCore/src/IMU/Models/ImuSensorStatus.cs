/*
 * Status bits of the gyros or accelerometers of an IMU data message.
 */
using System;

namespace Brimeto.Rw.Core.IMU.Models
{
    /// <summary>
    /// Status bits of the gyros or accelerometers of an IMU data message
    /// </summary>
    [Flags]
    public enum ImuSensorStatus
    {
        Ok = 0,
    }
}
