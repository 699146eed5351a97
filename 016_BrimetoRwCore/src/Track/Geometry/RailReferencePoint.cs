/*
 * Reference point of a rail or of the track.
 */
namespace Brimeto.Rw.Core.Track.Geometry
{
    /// <summary>
    /// Reference point of a rail or of the track
    /// </summary>
    public enum RailReferencePoint
    {
        TrackCenter = 0,
        LeftRailAtInnerEdge,
        LeftRailAtMidOfRailHead,
        RightRailAtInnerEdge,
        RightRailAtMidOfRailHead,
        Axis3D,
        InnerEdgeTop,
        RailCenterLine,
        YAxisCenter,
    }
}
