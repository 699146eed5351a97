/*
 * Keeps the right segment whole, in travel direction, and trims only the left segment where the
 * right copy begins.
 */
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Merge.Strategies
{
    /// <summary>
    /// Determine the best way to merge two tracks using the settings <see cref="TrackMergeSettings"/> of <see cref="LocalTrackMerge"/>.
    /// </summary>
    internal sealed class TrackMergePreferRightStrategy : TrackMergeStrategyBase
    {
        internal TrackMergePreferRightStrategy(LocalTrackMerge data) : base(TrackMergeStrategy.PreferRightTrack, data)
        {

        }

        internal override void GetDirectionalTrackLocalCopies(out LocalBSplineTrack left, out LocalBSplineTrack right)
        {
            var leftSegment = Data.GetLeftSegment();
            var rightSegment = Data.GetRightSegment();
            right = rightSegment.GetDirectionalTrackLocalCopy();
            // The cut is the right copy's first reference-spline point, so only the left track
            // adapts to the joint.
            var cut = right.ReferenceSpline.EvaluateAtParametric(0.0);
            var gapSmoothingDistance = Data.Settings.GapSmoothingDistance;
            left = leftSegment.GetDirectionalTrackLocalCopy(cut, Side.Left, gapSmoothingDistance);
        }
    }
}
