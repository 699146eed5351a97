/*
 * Shape of a cant ramp.
 */
namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    /// Shape of a cant ramp
    /// </summary>
    public enum CantTrackElementRampType
    {
        Straight = 0,
        Bloss1,
        SShape,
        Sinoid0,
        Sinoid3,
        Parallel,
        ParallelOutline,
        AntiParallelOutline,
        CrossRoll,
    }
}
