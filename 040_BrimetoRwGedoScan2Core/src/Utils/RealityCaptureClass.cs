/*
 * Point-cloud classes with explicit codes that skip numbers, such as 12, 65 and 240, so convert by
 * value rather than by position.
 */
namespace Brimeto.Rw.GedoScan2.Core.Utils
{
    public enum RealityCaptureClass
    {
        NeverClassified = 0,
        Unclassified = 1,
        Ground = 2,
        LowVegetation = 3,
        MediumVegetation = 4,
        HighVegetation = 5,
        Building = 6,
        Noise = 7,
        KeyPoint = 8,
        Water = 9,
        Rail = 10,
        Overlap = 12,
        Wires = 14,
        Poles = 65,
        Signs = 66,
        Sleepers = 240,
        Ballast = 241,
        Collisions = 242
    }
}
