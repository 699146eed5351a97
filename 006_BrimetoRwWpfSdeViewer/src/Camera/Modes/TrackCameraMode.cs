/*
 * Ties a camera to a B-spline track. It evaluates the track at a station, derives a look-at point
 * from the track centre plus optional height and lateral offsets, and moves the camera there.
 * InitializeTrack, MoveToLocal, MoveToInternal and the wheel all clamp the station, store the new
 * TrackInfo first and then call MoveToNextTarget with the previous info; subclasses override that
 * method to place the camera their own way. A point-picking state puts the eye near the track and
 * turns the view around it instead of orbiting the target.
 */
using System.Windows.Input;
using log4net;
using System;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;

public class TrackCameraMode : FreeCameraMode, ITrackCameraMode
{
    /// <summary>
    /// Multiplies the base zoom factor in point-picking wheel moves; together the two give a
    /// thirtieth of the eye-to-target vector per notch.
    /// </summary>
    protected const double MouseWheelPointPickingFactor = 8.0;

    protected const double PointPickingDefaultHeight = 1.5;
    private readonly bool _translateHeight;
    private readonly bool _translateLateral;
    private bool _pointPickingMode;


    public TrackCameraMode(bool orthographic, bool translateHeight, bool translateLateral = true)
        : base(orthographic)
    {
        _translateHeight = translateHeight;
        _translateLateral = translateLateral;
        // Adds a downward z component to the track tangent when that tangent is used as the
        // looking direction.
        TangentLookingDirectionOffset = new Vector3D(0.0, 0.0, -0.176);
        MouseScrollStepSize = 0.5;
        CameraRotationDirection = 1;
    }


    public bool PointPickingMode
    {
        get => _pointPickingMode;
        set
        {
            // Any change flips the state, because SwitchPointPickingMode toggles rather than
            // taking a value.
            if (value == _pointPickingMode)
                return;
            SwitchPointPickingMode();
        }
    }


    protected Vector3D TangentLookingDirectionOffset { get; set; }
    protected double HeightOffset { get; set; }
    protected double LateralOffset { get; set; }

    /// <summary>
    /// The look-at point is the track centre, shifted by HeightOffset along local up and by
    /// LateralOffset along local right, each only when its flag is set. Without track info it is
    /// the current camera target.
    /// </summary>
    protected Point3D Target
    {
        get
        {
            var t = TrackInfo;
            if (t == null)
                return CameraParameters.Target;

            var trackCenter = t.TrackCenter;
            if (_translateHeight == true)
                trackCenter += HeightOffset * t.DirectionUpwards;
            if (_translateLateral == true)
                trackCenter += LateralOffset * t.DirectionRight;

            return trackCenter;
        }
    }

    public BSplineTrack? Track { get; private set; }
    public ITrackInfo? TrackInfo { get; protected set; }


    public void InitializeTrack(BSplineTrack? track)
    {
        if (track != null)
            InitializeTrack(track, track.LocalBeginStation, 0.0, 0.0);
        else
            InitializeTrack(null, 0.0, 0.0, 0.0);
    }


    public virtual void InitializeTrack(BSplineTrack? track, double localChainage, double defaultHeightOffset = 0.0, double defaultLateralOffset = 0.0)
    {
        NeedProjectionMatrixUpdate = true;
        ITrackInfo? previousTrackInfo;
        // With the same track instance the previous info is kept, so MoveToNextTarget turns the
        // existing view by the heading change. A new track resets both offsets and gets a fresh
        // placement.
        if (ReferenceEquals(Track, track))
        {
            previousTrackInfo = TrackInfo;
        }
        else
        {
            previousTrackInfo = null;
            HeightOffset = defaultHeightOffset;
            LateralOffset = defaultLateralOffset;
        }

        Track = track;
        if (track == null)
        {
            TrackInfo = null;
            return;
        }

        // An out-of-range chainage is clamped to the track ends, so a value beyond LocalEndStation
        // is evaluated at the end.
        localChainage = Math.Clamp(localChainage, track.LocalBeginStation, track.LocalEndStation);
        TrackInfo = track.EvaluateAtLocalStation(localChainage);

        MoveToNextTarget(previousTrackInfo, TrackInfo);
    }


    public void SetDistanceToTarget(double distance)
    {
        // Keeps the target and the direction and scales the eye-to-target vector to the requested
        // length; the up vector is not passed on.
        var dirToTarget = new Vector3D(CameraParameters.Eye, CameraParameters.Target);
        var newEye = CameraParameters.Target - dirToTarget.ScaleToLength(distance);
        CameraParameters = new CameraLookAtParameters(CameraParameters.Target, newEye);
    }


    public void MoveToLocal(double localStation)
    {
        var track = Track;
        if (track == null)
        {
            TrackInfo = null;
            return;
        }

        localStation = Math.Clamp(localStation, track.LocalBeginStation, track.LocalEndStation);

        var previousTrackInfo = TrackInfo;
        TrackInfo = track.EvaluateAtLocalStation(localStation);

        MoveToNextTarget(previousTrackInfo, TrackInfo);
    }


    public void MoveToInternal(double internalStation)
    {
        var track = Track;
        if (track == null)
        {
            TrackInfo = null;
            return;
        }

        internalStation = Math.Clamp(internalStation, track.InternalBeginStation, track.InternalEndStation);

        var previousTrackInfo = TrackInfo;
        TrackInfo = track.EvaluateAtInternalStation(internalStation);

        MoveToNextTarget(previousTrackInfo, TrackInfo);
    }


    public void MoveToPoint(ILocalTrackProjectionResult projection)
    {
        // Measured before MoveToLocal, because that call replaces CameraParameters.
        var distance = new Vector3D(CameraParameters.Eye, Target).Length();
        MoveToLocal(projection.LocalStation);

        if (PointPickingMode == true)
        {
            var pickedOriginal = projection.OriginalPoint;
            // The picked point becomes the target. The eye sits 1.5 units back from it, on the
            // line that runs from a spot 1.5 units above the track centre through the picked
            // point.
            var eyeToPick = new Vector3D(projection.TrackCenter + PointPickingDefaultHeight * CameraParameters.Up, pickedOriginal);
            var eye = pickedOriginal - eyeToPick.ScaleToLength(PointPickingDefaultHeight);
            CameraParameters = new CameraLookAtParameters(pickedOriginal, eye, CameraParameters.Up);
        }
        else
        {
            // Only modes that translate both height and lateral jump to the picked point; the
            // others keep just the station move.
            if (_translateLateral == true && _translateHeight == true)
            {
                var original = projection.OriginalPoint;
                var eye = original - TrackInfo.DirectionForward.ScaleToLength(distance);
                CameraParameters = new CameraLookAtParameters(original, eye, CameraParameters.Up);

                // update lateral and height of mode
                var offset = projection.MeasureOffset(projection.TrackCenter, true, false);
                LateralOffset = offset.Lateral;
                HeightOffset = offset.Height;
            }
        }
    }


    protected virtual void MoveToNextTarget(ITrackInfo? previousTrackInfo, ITrackInfo? currentTrackInfo)
    {
        ArgumentNullException.ThrowIfNull(currentTrackInfo, nameof(currentTrackInfo));
        // TrackInfo already holds the current info here, so Target is the new look-at point with
        // the offsets applied.
        var oldTarget = Target;
        // Without previous info the eye is placed Distance back along the tilted tangent; in point
        // picking it is placed at the track centre instead, looking Distance ahead along the tangent.
        if (previousTrackInfo == null)
        {
            Point3D eye;
            var target = oldTarget;
            if (PointPickingMode == true)
            {
                eye = currentTrackInfo.TrackCenter;
                target = eye + currentTrackInfo.DirectionForward.ScaleToLength(CameraParameters.Distance);
            }
            else
            {
                var dirToTarget = currentTrackInfo.DirectionForward + TangentLookingDirectionOffset;
                var distance = CameraParameters.Distance;
                eye = oldTarget - dirToTarget.ScaleToLength(distance);
            }

            CameraParameters = new CameraLookAtParameters(target, eye);
        }
        else
        {
            // The view turns by the difference of the two headings, which keeps its angle to the
            // track while stepping. Example: headings of 0.30 and then 0.35 rotate the view by
            // -0.05.
            var previousAzimuth = previousTrackInfo.DirectionForward.HorizontalAngle();
            var currentAzimuth = currentTrackInfo.DirectionForward.HorizontalAngle();

            if (_pointPickingMode == true)
            {
                // In point picking the eye moves with the track centre and the target turns around
                // it.
                var moveEye = currentTrackInfo.TrackCenter - previousTrackInfo.TrackCenter;
                var eye = CameraParameters.Eye + moveEye;
                CameraParameters = CameraParameters.MoveToEyeAndRotateTargetHorizontally(eye, previousAzimuth - currentAzimuth);
            }
            else
            {
                CameraParameters = CameraParameters.MoveToTargetAndRotateHorizontally(oldTarget, previousAzimuth - currentAzimuth);
            }
        }
    }


    public override void MouseMove(double deltaScreenRight, double deltaScreenUp, MouseButton mouseDragButton, ModifierKeys modifierKeys)
    {
        var track = Track;
        // A left drag, or any drag without a track, rotates. In point picking it turns the target
        // around the eye instead of orbiting.
        if (mouseDragButton == System.Windows.Input.MouseButton.Left || track == null)
        {
            if (PointPickingMode == true)
            {
                var angleRight = -CameraRotationDirection * deltaScreenRight * MouseRotationFactor;
                var angleUp = CameraRotationDirection * deltaScreenUp * MouseRotationFactor;
                var cameraParams = CameraParameters;
                cameraParams = cameraParams.RotateTargetHorizontal(angleRight);
                CameraParameters = cameraParams.RotateTargetVertical(angleUp);
            }
            else
            {
                base.MouseMove(deltaScreenRight, deltaScreenUp, mouseDragButton, modifierKeys);
            }
        }
        else
        {
            if (PointPickingMode == true)
            {
                // Moves the eye along world z: a deltaScreenUp of 0.05 raises it by 1.
                var offset = new Point3D(0.0, 0.0, deltaScreenUp * MouseTranslationFactor);
                // move camera because moving target will not have any effect
                CameraParameters = CameraParameters.MoveToEye(CameraParameters.Eye + offset);
            }
            else
            {
                // A drag changes only the enabled offsets; a deltaScreenUp of 0.01 lowers
                // HeightOffset by 0.2. The target then follows the recomputed Target.
                if (_translateHeight == true)
                    HeightOffset -= deltaScreenUp * MouseTranslationFactor;
                if (_translateLateral == true)
                    LateralOffset -= deltaScreenRight * MouseTranslationFactor;

                CameraParameters = CameraParameters.MoveToTarget(Target);
            }
        }
    }


    public override void MouseWheel(int delta, ModifierKeys modifierKeys)
    {
        var track = Track;
        var trackInfo = TrackInfo;
        // Control, or a missing track, zooms; otherwise the wheel steps along the track.
        if (modifierKeys.HasFlag(ModifierKeys.Control) || track == null || trackInfo == null)
        {
            if (PointPickingMode == true)
            {
                var iToTarget = new Vector3D(CameraParameters.Eye, CameraParameters.Target);
                // Moves the eye and the target together by a thirtieth of their separation in the
                // wheel's direction: when they are 3 units apart, both move 0.1.
                var delta2 = Math.Sign(delta) * iToTarget * MouseWheelZoomFactor * MouseWheelPointPickingFactor;
                CameraParameters = new CameraLookAtParameters(CameraParameters.Target + delta2, CameraParameters.Eye + delta2, CameraParameters.Up);
            }
            else
            {
                base.MouseWheel(delta, modifierKeys);
            }
        }
        else
        {
            // Steps by MouseScrollStepSize using only the wheel sign, so station 100.0 with a step
            // of 0.5 goes to 100.5. MoveToInternal clamps at the track ends.
            var nextStation = trackInfo.InternalStation + Math.Sign(delta) * MouseScrollStepSize;
            MoveToInternal(nextStation);
        }
    }


    public override void Reset()
    {
        // Both offsets return to zero before Target is read, so the view recentres on the track
        // centre.
        HeightOffset = 0.0;
        LateralOffset = 0.0;

        var trackInfo = TrackInfo;
        if (trackInfo == null)
        {
            base.Reset();
        }
        else
        {
            var target = Target;
            var direction = trackInfo.DirectionForward + TangentLookingDirectionOffset;

            Initialize(target, direction, DefaultCamDistance);

            if (PointPickingMode == true)
                ResetPointPickingMode();
        }
    }


    private void SwitchPointPickingMode()
    {
        var dirToTarget = new Vector3D(CameraParameters.Eye, CameraParameters.Target);

        // Entering moves the eye forward to the raised target. Leaving makes the current eye the
        // target and steps back by one eye-to-target vector; the 1.5 lift is kept.
        if (PointPickingMode == false)
        {
            ResetPointPickingMode();
            _pointPickingMode = true;
        }
        else
        {
            CameraParameters = new CameraLookAtParameters(CameraParameters.Eye, CameraParameters.Eye - dirToTarget, CameraParameters.Up);
            _pointPickingMode = false;
        }
    }


    private void ResetPointPickingMode()
    {
        var dirToTarget = new Vector3D(CameraParameters.Eye, CameraParameters.Target);
        // Lifts by 1.5 along Up. The eye goes to the old target and the target moves one more
        // eye-to-target vector ahead, so the direction and distance stay the same.
        var perpendicular = PointPickingDefaultHeight * CameraParameters.Up;
        CameraParameters = new CameraLookAtParameters(CameraParameters.Target + dirToTarget + perpendicular, CameraParameters.Target + perpendicular, CameraParameters.Up);
    }
}
