/*
 * Part of a rail profile that is visible.
 */
namespace Brimeto.Rw.Core.PatternMatching.Objects
{
    /// <summary>
    /// Part of a rail profile that is visible
    /// </summary>
    public enum VisibleRailPart
    {
        Complete = 0,
        Inside,
        Left,
        Right,
        Both = Complete,
    }
}
