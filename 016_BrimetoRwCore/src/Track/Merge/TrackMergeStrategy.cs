/*
 * How two tracks are merged.
 */
namespace Brimeto.Rw.Core.Track.Merge
{
    /// <summary>
    /// How two tracks are merged
    /// </summary>
    public enum TrackMergeStrategy
    {
        StandardSymmetric = 0,
        PreferLeftTrack,
        PreferRightTrack,
        DistanceDirect,
        DistanceInvert,
        DistanceMix,
    }
}
