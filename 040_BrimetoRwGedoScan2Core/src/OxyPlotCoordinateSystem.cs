/*
 * Chooses world or track coordinates for OxyPlot plots; no member equals zero.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum OxyPlotCoordinateSystem
    {
        World = 1,
        Track = 2,
    }
}
