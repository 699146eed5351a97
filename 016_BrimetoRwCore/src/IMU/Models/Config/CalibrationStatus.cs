/*
 * Problems found in an IMU calibration (Valid when none).
 */
using System;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// Problems found in an IMU calibration (Valid when none)
    /// </summary>
    [Flags]
    public enum CalibrationStatus
    {
        Valid = 0,
        MovementDuringLeveling = 1,
        Incomplete = 2,
        DeltaYawNot180 = 4,
        PitchNotInversed = 8,
        RollNotInversed = 16,
        Timestamps12DoNotMatch = 32,
        OutdatedServerSide = 64,
    }
}
