/*
 * Mechanization status bits of an IMU data message.
 */
using System;

namespace Brimeto.Rw.Core.IMU.Models
{
    /// <summary>
    /// Mechanization status bits of an IMU data message
    /// </summary>
    [Flags]
    public enum IMUMechanizationStatus
    {
        None = 0,
        DataValid = 1,
        MechanicalWarning = 2,
        MechanicalNoGo = 4,
    }
}
