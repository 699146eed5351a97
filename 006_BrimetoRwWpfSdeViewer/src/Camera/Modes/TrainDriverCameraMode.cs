/*
 * Places the view at the driver's position, HeightAboveRail over the track centre, aimed along the
 * track tangent. The view is rebuilt on every station move, and mouse drags are ignored.
 */
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;

public sealed class TrainDriverCameraMode : TrackCameraMode
{
    private double _heightAboveRail;


    public TrainDriverCameraMode()
        : base(false, false, false)
    {
        // There is no track yet, so the setter stores the value without moving the camera.
        HeightAboveRail = 3.0;
        TangentLookingDirectionOffset = new Vector3D(0.0, 0.0, 0.0);
    }


    public double HeightAboveRail
    {
        get => _heightAboveRail;
        set
        {
            _heightAboveRail = value;
            var trackInfo = TrackInfo;
            // Passing the current info twice re-places the camera at the new height without
            // changing the station.
            if (trackInfo != null)
                MoveToNextTarget(trackInfo, trackInfo);
        }
    }


    public override void MouseMove(double deltaScreenRight, double deltaScreenUp, MouseButton mouseDragButton,
        ModifierKeys modifierKeys)
    {
        // does not allow interactions
    }


    protected override void MoveToNextTarget(ITrackInfo? previousTrackInfo, ITrackInfo? currentTrackInfo)
    {
        if (currentTrackInfo == null)
            return;

        // Using the track's local up makes the view tilt with the track.
        Vector3D up = currentTrackInfo.DirectionUpwards;
        Vector3D eyeToTarget = currentTrackInfo.DirectionForward;
        Point3D target = currentTrackInfo.TrackCenter + HeightAboveRail * up;
        Point3D eye = target + eyeToTarget;
        CameraParameters = new CameraLookAtParameters(eye, target, up);
    }
}
