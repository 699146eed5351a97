/*
 * Maps a RailReferencePoint choice to the matching point of an ILocalTrackInfo, so a caller can
 * pick the left or right rail point, the track centre or the 3D axis from a setting. Axis3D is the
 * only case computed by a method call rather than read from a property. Any other value throws
 * NotSupportedException.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Geometry
{
    public static class RailReferencePointExtensions
    {
        public static Point3D Select(this RailReferencePoint referencePoint, ILocalTrackInfo trackInfo)
        {
            switch (referencePoint)
            {
                case RailReferencePoint.LeftRailAtMidOfRailHead:
                    return trackInfo.LeftRailAtMidOfRailHead;

                case RailReferencePoint.LeftRailAtInnerEdge:
                    return trackInfo.LeftRailAtInnerEdge;

                case RailReferencePoint.TrackCenter:
                    return trackInfo.TrackCenter;

                case RailReferencePoint.Axis3D:
                    return trackInfo.GetTrackAxis3D();

                case RailReferencePoint.RightRailAtInnerEdge:
                    return trackInfo.RightRailAtInnerEdge;

                case RailReferencePoint.RightRailAtMidOfRailHead:
                    return trackInfo.RightRailAtMidOfRailHead;

                default:
                    throw new NotSupportedException(referencePoint.ToString());
            }
        }
    }
}
