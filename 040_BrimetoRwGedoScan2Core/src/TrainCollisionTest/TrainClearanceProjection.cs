/*
 * Projects a neighbouring track's clearance profile into the cross-section of a main track at one
 * position. A plane is laid through the main track centre along its forward direction. For each
 * profile point, the other track is intersected with that plane and the selected profile point is
 * placed at the hit. The point's offset from the main centre is then expressed in the main track's
 * right and upward directions. The point selector holds the current point index as state between
 * calls.
 */
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.TrainCollisionTest.Internal;

namespace Brimeto.Rw.GedoScan2.Core.TrainCollisionTest
{
    public class TrainClearanceProjection
    {
        public static bool TryProjectClearance(ILocalTrackInfo mainTrackInfo, BSplineTrack otherTrack, IClearanceProfile otherClearance, double maxExtrapolationLength, out Point2D[] projected)
        {
            ArgumentNullException.ThrowIfNull(mainTrackInfo, nameof(mainTrackInfo));
            ArgumentNullException.ThrowIfNull(otherTrack, nameof(otherTrack));
            ArgumentNullException.ThrowIfNull(otherClearance, nameof(otherClearance));

            var plane = new Plane3D(mainTrackInfo.TrackCenter, mainTrackInfo.DirectionForward);
            // Dynamic profiles need the other track to place their points, while static profiles
            // take their points from the profile alone.
            IClearancePointSelector selector = otherClearance is IDynamicClearanceProfile dynamic
                                             ? new DynamicClearancePointSelector(dynamic, otherTrack)
                                             : new StaticClearancePointSelector(otherClearance);
            
            int npoints = selector.PointCount;
            projected = new Point2D[npoints];
            
            for (int i = 0; i < npoints; i++)
            {
                // PointIndex must be set before TryIntersect and Select, because both read the
                // current point through it.
                selector.PointIndex = i;
                if (!otherTrack.TryIntersect(plane, selector.Select, out ILocalTrackInfo intersectionResult, maxExtrapolationLength) || TracksDoOverlap(mainTrackInfo, intersectionResult))
                {
                    // On false, projected stays only filled up to the failing index.
                    return false;   // No way to project, return false instead
                }

                Point3D intersection = selector.Select(intersectionResult);
                projected[i] = ProjectPointToMainTrackPlane(intersection, mainTrackInfo);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool TracksDoOverlap(ILocalTrackInfo a, ILocalTrackInfo b)
        {
            // If the primary (a) or the intersecting track (b) is overlapping with its own local sweeping position, the tracks overlap in 2D projection and should not be considered intersecting
            // Note: Takes max deviation from center position/clearance profile point into consideration
            double maxDeviation = Math.Min(a.CantBase, b.CantBase);
            // Squared distances avoid a square root. Example: with cant bases 1.5 and 1.6 the
            // limit is 1.5, so centres 1.2 apart give 1.44 <= 2.25 and count as overlapping, which
            // makes the whole projection fail.
            return Point3D.SquaredDistance2D(a.TrackCenter, b.TrackCenter) <= maxDeviation * maxDeviation;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Point2D ProjectPointToMainTrackPlane(Point3D p, ILocalTrackInfo ti)
        {
            var v = new Vector3D(ti.TrackCenter, p);
            // X is the lateral offset along DirectionRight and Y the height along
            // DirectionUpwards, both measured from the main track centre.
            double x = Vector3D.DotProduct(v, ti.DirectionRight);
            double y = Vector3D.DotProduct(v, ti.DirectionUpwards);
            return new Point2D(x, y);
        }
    }
}
