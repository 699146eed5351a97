/*
 * Selects how the track axes are built, and whether fitting fixes rotation.
 */
namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
    public enum GroundCoilOrientation
    {
        Flat,
        FixedToRail,
        Free
    }
}
