/*
 * Track line along which chords are measured.
 */
namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Track line along which chords are measured
    /// </summary>
    public enum TrackChordPosition
    {
        TrackCenter = 0,
        LeftRailHead,
        LeftRailInnerEdge,
        RightRailInnerEdge,
        RightRailHead,
        Axis3D,
        Axis2DAndGradient,
        // the callers' names of a chord through the point they hand in, the track centre
        Backward = TrackCenter,
        Top = TrackCenter,
        Horizontal = TrackCenter,
        Vertical = TrackCenter,
    }
}
