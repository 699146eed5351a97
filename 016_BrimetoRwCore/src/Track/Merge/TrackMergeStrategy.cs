/*
 * How two tracks are merged. The merge dialog names the strategies by the distances it plots:
 * DistanceDirect keeps the left (first) track whole, DistanceInvert the right one, DistanceMix
 * cuts both at the mid-point; these are the same values and print the first names.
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
        DistanceDirect = PreferLeftTrack,
        DistanceInvert = PreferRightTrack,
        DistanceMix = StandardSymmetric,
    }
}
