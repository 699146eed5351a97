/*
 * How a detected platform is oriented; Flat is zero, the default value.
 */
namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
    public enum PlatformOrientation
    {
        Flat,
        FixedToRail,
        Free,
        Left,
        Right,
        Both,
        RunAlong
    }
}
