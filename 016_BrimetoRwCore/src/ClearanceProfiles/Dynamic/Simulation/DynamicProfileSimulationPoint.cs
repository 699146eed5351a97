/*
 * Holds where one simulated profile point landed: the track chainage of its projection and its
 * lateral and height offset from the track centre in the plane at that chainage.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation
{
    internal readonly struct DynamicProfileSimulationPoint
    {
        public DynamicProfileSimulationPoint(ILocalTrackProjectionResult projection)
        {
            // A failed projection is stored as NaN chainage and an undefined point, so IsUndefined
            // lets consumers filter it out.
            if (projection.IsValid())
            {
                LocalChainage = projection.LocalStation;
                var offset = projection.MeasureOffsetToCenter(true, true);
                // op - offset on plane perpendicular to track at LocalStation
                ProfilePoint = new Point2D(offset.Lateral, offset.Height);
            }
            else
            {
                LocalChainage = double.NaN;
                ProfilePoint = Point2D.Undefined;
            }
        }

        public double LocalChainage { get; }


        public Point2D ProfilePoint { get; }

        public bool IsUndefined =>
            double.IsNaN(LocalChainage) ||
            ProfilePoint.IsUndefined;
    }
}
