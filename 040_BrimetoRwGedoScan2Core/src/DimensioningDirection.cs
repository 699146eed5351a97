/*
 * Enumerates the directions in which a dimension can be taken; None is zero, the default value.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum DimensioningDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        UpAndDown = 3,
        Left = 4,
        Right = 5,
        LeftAndRight = 6,
        Perpendicular = 7,
        NearestPoint = 8,
        Radial = 9
    }
}
