/*
 * Names the two coordinate systems, World and Track, that the profile code distinguishes.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D
{
    public enum CoordinateSystem
    {
        World,
        Track
    }
}
