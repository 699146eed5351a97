/*
 * Kind of a station interval boundary.
 */
namespace Brimeto.Rw.Core.Track.Chainage
{
    /// <summary>
    /// Kind of a station interval boundary
    /// </summary>
    public enum StationIntervalBoundaryType
    {
        Start = 0,
        End,
        OverlengthStart,
        OverlengthEnd,
        VoidStart,
        VoidEnd,
    }
}
