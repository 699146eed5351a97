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
    // Spellings of 005's track detector and helper window for the same views: the front view looks
    // along the track direction, the section is the elevation in that direction
    // (Elevation | Direction is OrthographicSection).
    Orthogonal = Orthographic,
    FromFront = Orthographic,
    Direction = Orthographic,
    Elevation = OrthographicSection,
    Birdseye = OrthographicBirdsView,
    ZoomToFitNorth = OrthographicBirdsView,
    PerspectiveAndOrthographic = Perspective,
}
