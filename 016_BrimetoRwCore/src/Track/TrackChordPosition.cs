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
        Backward,
        Top,
        Horizontal,
        Vertical,
    }
}
