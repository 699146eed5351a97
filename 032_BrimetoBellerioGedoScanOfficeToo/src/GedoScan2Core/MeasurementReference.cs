/*
 * Chooses the bounding-box edge point from which measurement points get their numbers.
 */
namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
    public enum MeasurementReference
    {
        LeftRail,
        RightRail,
        CenterOfTrack
    }
}
