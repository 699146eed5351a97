/*
 * Selects the measurement reference; CenterLine is zero and is therefore the default mode.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum MeasurementMode
    {
        CenterLine = 0,
        CantedCenterLine = 1,
        Rail = 2,
        CantedRail = 3,
        Track = 4,
    }
}
