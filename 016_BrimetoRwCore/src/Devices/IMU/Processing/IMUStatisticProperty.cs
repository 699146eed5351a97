/*
 * Names the statistics an IMU processing run reports, such as the point count, leveling age,
 * mechanical roll and pitch offsets, switch regions, average velocity and odometer scale.
 */
namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    /// <summary>
    /// IMU statistics properties created by the CalculateProperties method stored in a "key=value" multi-line string format
    /// </summary>
    public enum IMUStatisticProperty 
    {
        NumTotalImuPoints,
        LevelingAgeSeconds,
        MechanicalRollOffset,
        MechanicalPitchOffset,
        NumSwitchRegions,
        AvgVelocity,
        RefPointOdometerScale,
        Undefined
    }
}
