/*
 * Lists the selectable camera views: free perspective or orthographic, bird's-eye, section,
 * driver, and left or right track side.
 */
namespace Brimeto.Rw.Wpf.SdeViewer.Camera;

public enum CameraProjectionMode
{
    Perspective,
    Orthographic,
    OrthographicBirdsView,
    OrthographicSection,
    TrainDriver,
    TrackCameraLeft,
    TrackCameraRight,
    OrthographicFrontView = Orthographic,
}
