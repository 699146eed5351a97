/*
 * Watches the track from one side with a perspective view. The target rides HeightOffset above the
 * track centre, and the eye sits the camera distance off to the left or right along the track's
 * right direction. Each station move rebuilds the view. Left drags are ignored, and other drags
 * change only the height offset.
 */
using System.Windows.Input;
using log4net;
using System;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;

public sealed class TrackSideCamera : TrackCameraMode
{
    private const double DefaultHeight = 2.0;
    private const double DefaultDistance = 5.0;
    private readonly int _lateralSign;


    public TrackSideCamera(Side cameraSide)
        : base(false, true, false)
    {
        TangentLookingDirectionOffset = new Vector3D();
        HeightOffset = DefaultHeight;
        // Set before any track exists, so later placements pick it up through
        // CameraParameters.Distance.
        SetDistanceToTarget(DefaultDistance);

        _lateralSign = cameraSide switch
        {
            Side.Left => -1,
            Side.Right => +1,
            _ => throw new ArgumentOutOfRangeException(nameof(cameraSide))
        };
    }


    public override void InitializeTrack(BSplineTrack? track, double localChainage, double defaultHeightOffset = 0.0,
        double defaultLateralOffset = 0.0)
    {
        // A value of zero means keep the current HeightOffset, so the base class's offset reset on
        // a new track does not drop the 2.0 default.
        var height = defaultHeightOffset.Equals(0.0) ? HeightOffset : defaultHeightOffset;
        base.InitializeTrack(track, localChainage, height, defaultLateralOffset);
    }


    public override void MouseMove(double deltaScreenRight, double deltaScreenUp, MouseButton mouseDragButton,
        ModifierKeys modifierKeys)
    {
        if (mouseDragButton == System.Windows.Input.MouseButton.Left)
            return;

        base.MouseMove(deltaScreenRight, deltaScreenUp, mouseDragButton, modifierKeys);
    }


    protected override void MoveToNextTarget(ITrackInfo? previousTrackInfo, ITrackInfo? currentTrackInfo)
    {
        if (currentTrackInfo == null)
            return;

        // Example: a distance of 5 on the left side puts the eye 5 units along -DirectionRight.
        var lateralOffset = _lateralSign * CameraParameters.Distance;
        var heightOffset = HeightOffset;
        var currentUp = currentTrackInfo.DirectionUpwards;
        var currentRight = currentTrackInfo.DirectionRight;
        var target = currentTrackInfo.TrackCenter + heightOffset * currentUp;
        var eye = target + lateralOffset * currentRight;
        CameraParameters = new CameraLookAtParameters(target, eye, currentUp);
    }
}
