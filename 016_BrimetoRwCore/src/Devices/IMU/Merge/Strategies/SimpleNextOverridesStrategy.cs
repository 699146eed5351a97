/*
 * Handles an overlap by letting the next segment take over. The current segment's thinned points
 * are passed through until one comes within the target spline resolution, in 2D, of the next
 * segment's start-plane point. That point and everything after it are dropped.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Track.Factory;

namespace Brimeto.Rw.Core.Devices.IMU.Merge.Strategies
{
    internal class SimpleNextOverridesStrategy : ImuMergeStrategy
    {
        protected override IEnumerable<TrackDataPoint> OverlapStrategy(ImuDataSegment current, ImuDataSegment next, ImuMergeSettings settings)
        {
            // Squared distances avoid square roots; a 0.5 m resolution gives 0.25, so a point 0.4
            // m away (0.16) ends the enumeration.
            var squaredMinDistance = settings.TargetSplineResolution * settings.TargetSplineResolution;

            var nextPlane = next.StartPlane;
            var nextPoint = nextPlane.Point;

            const double plainCheckDistance = 3.0;
            // Compared against squared 2D distances, so the 3 m window becomes 9.
            const double squaredPlainCheckDistance = plainCheckDistance * plainCheckDistance;

            foreach (var point in EnumerateReducedTrackData(current, settings))
            {
                var p3d = point.GetPoint();
                var dist2d = p3d.SquaredDistance2D(nextPoint);
                
                if (dist2d <= squaredMinDistance)
                {
                    break;
                }

                if (dist2d <= squaredPlainCheckDistance)
                {
                    nextPlane.SignedDistance(p3d);
                }
                
                yield return point;
            }
        }
    }
}
