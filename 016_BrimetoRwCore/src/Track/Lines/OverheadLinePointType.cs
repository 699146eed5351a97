/*
 * Origin of an overhead line point.
 */
namespace Brimeto.Rw.Core.Track.Lines
{
    /// <summary>
    /// Origin of an overhead line point
    /// </summary>
    public enum OverheadLinePointType
    {
        Point = 0,
        Pole,
        Interval,
        Custom,
        Inserted,
        Projected,
        Closest,
        UserDefined,
        InitialDetection,
        PostProcessingCorrection,
        Control,
        Surface,
        LowPoint,
    }
}
