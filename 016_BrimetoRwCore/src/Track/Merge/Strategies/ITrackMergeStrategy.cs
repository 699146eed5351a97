/*
 * Joins the two tracks of a LocalTrackMerge into one local track, in the way its strategy names.
 */
using Brimeto.Rw.Core.Track.Geometry;

namespace Brimeto.Rw.Core.Track.Merge.Strategies
{
    public interface ITrackMergeStrategy
    {
        LocalBSplineTrack CreateTrack();
    }
}
