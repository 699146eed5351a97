/*
 * Keeps the left segment whole, in travel direction, and trims only the right segment where the
 * left copy ends.
 */
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Merge.Strategies
{
    /// <summary>
    /// Determine the best way to merge two tracks using the settings <see cref="TrackMergeSettings"/> of <see cref="LocalTrackMerge"/>.
    /// </summary>
    internal sealed class TrackMergePreferLeftStrategy : TrackMergeStrategyBase
    {
        internal TrackMergePreferLeftStrategy(LocalTrackMerge data) : base(TrackMergeStrategy.PreferLeftTrack, data)
        {

        }

        internal override void GetDirectionalTrackLocalCopies(out LocalBSplineTrack left, out LocalBSplineTrack right)
        {
            var leftSegment = Data.GetLeftSegment();
            var rightSegment = Data.GetRightSegment();
            left = leftSegment.GetDirectionalTrackLocalCopy();
            // The cut is the left copy's last reference-spline point, so only the right track
            // adapts to the joint.
            var cut = left.ReferenceSpline.EvaluateAtParametric(1.0);
            var gapSmoothingDistance = Data.Settings.GapSmoothingDistance;
            right = rightSegment.GetDirectionalTrackLocalCopy(cut, Side.Right, gapSmoothingDistance);
        }
    }
}
