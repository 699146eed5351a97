/*
 * Symmetric strategy: cuts both segments at the midpoint between the left end and the right start,
 * so each side gives up or extends by about the same amount.
 */
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Merge.Strategies
{
    /// <summary>
    /// Determine the best way to merge two tracks using the settings <see cref="TrackMergeSettings"/> of <see cref="LocalTrackMerge"/>.
    /// </summary>
    internal sealed class TrackMergeDefaultStrategy : TrackMergeStrategyBase
    {
        internal TrackMergeDefaultStrategy(LocalTrackMerge data) : base(TrackMergeStrategy.StandardSymmetric, data)
        {
        }

        internal override void GetDirectionalTrackLocalCopies(out LocalBSplineTrack left, out LocalBSplineTrack right)
        {
            var leftSegment = Data.GetLeftSegment();
            var rightSegment = Data.GetRightSegment();
            var cut = leftSegment.GetMidPoint(rightSegment);
            
            var gapSmoothingDistance = Data.Settings.GapSmoothingDistance;
            // The left copy is trimmed to end near the cut and the right copy to start near it,
            // each within half of GapSmoothingDistance.
            left = leftSegment.GetDirectionalTrackLocalCopy(cut, Side.Left, gapSmoothingDistance);
            right = rightSegment.GetDirectionalTrackLocalCopy(cut, Side.Right, gapSmoothingDistance);
        }
    }
}
