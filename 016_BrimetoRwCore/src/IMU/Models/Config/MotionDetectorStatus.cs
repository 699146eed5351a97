/*
 * Sensors that show motion (Idle when none).
 */
using System;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// Sensors that show motion (Idle when none)
    /// </summary>
    [Flags]
    public enum MotionDetectorStatus
    {
        Idle = 0,
        InstableOdometer = 1,
        InstableAccelerometers = 2,
        InstableGyros = 4,
        InstableRollPitchYaw = 8,
        InstableAccelerometersRelative = 16,
    }
}
