/*
 * Keeps a perspective camera straight above a point on the track, with the track's forward
 * direction as screen-up. Track loads and station steps rebuild the view from the new track
 * centre, shifted by LateralOffset along DirectionRight, and keep the current height above it.
 * Only right-button drags reach the base class, which shifts that lateral offset.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;

/// <summary>
/// Represents a camera mode where the camera is positioned above the target, looking down vertically.
/// </summary>
public sealed class BirdsEyeCameraMode : TrackCameraMode
{

    private const double DefaultBirdsEyeDistance = 20.0;
    private static readonly Vector3D DefaultBirdLookingDirection = new Vector3D(0.0, 0.0, -1.0);

    public BirdsEyeCameraMode()
        : base(false, false, true)
    {
        TangentLookingDirectionOffset = Vector3D.Undefined;
        // Starts with the origin and a point 20 units above it, with y as up.
        CameraParameters = new CameraLookAtParameters(new Point3D(), new Point3D(0.0, 0.0, DefaultBirdsEyeDistance), Vector3D.YAxis);
        NeedProjectionMatrixUpdate = true;
    }


    public override void Reset()
    {
        var trackInfo = TrackInfo;
        // Without a track it re-centres on the current target, and the distance returns to 20.
        var trackCenter = trackInfo?.TrackCenter ?? CameraParameters.Target;
        Initialize(trackCenter, DefaultBirdLookingDirection, DefaultBirdsEyeDistance);
    }


    public override void Initialize(Point3D target)
    {
        Initialize(target, DefaultBirdLookingDirection, CameraParameters.Distance);
    }


    public override void MouseMove(double deltaScreenRight, double deltaScreenUp, System.Windows.Input.MouseButton mouseDragButton, System.Windows.Input.ModifierKeys modifierKeys)
    {
        // Every other button is dropped, so the view can never be rotated out of the vertical.
        if (mouseDragButton != System.Windows.Input.MouseButton.Right)
            return;
        base.MouseMove(deltaScreenRight, deltaScreenUp, mouseDragButton, modifierKeys);
    }


    protected override void MoveToNextTarget(ITrackInfo? previousTrackInfo, ITrackInfo? currentTrackInfo)
    {
        if (currentTrackInfo == null)
            return;

        // previousTrackInfo is ignored, because the view is rebuilt on every step and its heading
        // simply follows the track. Example: a Distance of 20 puts the eye 20 units above the
        // target in world z.
        Point3D target = currentTrackInfo.TrackCenter + LateralOffset * currentTrackInfo.DirectionRight;
        Point3D eye = target + new Vector3D(0.0, 0.0, CameraParameters.Distance);
        Vector3D up = currentTrackInfo.DirectionForward;
        CameraParameters = new CameraLookAtParameters(target, eye, up);
    }
}
