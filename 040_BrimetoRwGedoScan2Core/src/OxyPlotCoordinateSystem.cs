/*
 * Chooses world or track coordinates for OxyPlot plots; no member equals zero.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum OxyPlotCoordinateSystem
    {
        World = 1,
        Track = 2,
        // other spelling used by callers: the rotated pen (HPGL, Y up) coordinates of the world view
        PenCoordinatesHpglYUpSystem = World,
        // the rotated views (rotated by the track inclination) are the world view
        RotatedClockwise = World,
        PlaneCoordinates = World,
        SectionForward = World,
        Bim = World,
        // the unrotated views are the track view
        Original = Track,
        Gradient = Track,
    }
}
