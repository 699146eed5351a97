/*
 * Kind of a track annotation.
 */
namespace Brimeto.Rw.Core.Track.Metadata.Generic.Annotations
{
    /// <summary>
    /// Kind of a track annotation
    /// </summary>
    public enum TrackAnnotationType
    {
        Point = 0,
        TrackCenter,
        LeftRailInnerEdge,
        RightRailInnerEdge,
        LeftRailImage,
        RightRailImage,
        OrientationOnly,
        Surveyed,
        CameraManualPhoto,
        CameraAutomaticPhoto,
    }
}
