/*
 * Renders a thin orthographic slab across the track. The visible height is twice the camera
 * distance, and the depth is limited to ±HalfDepth around the target. Both offsets can be panned
 * and left-button rotation is ignored. The wheel steps the station and re-aims the camera straight
 * along the track at the new Target, without carrying over any earlier turn.
 */
using SharpGL.Enumerations;
using System;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;

/// <summary>
/// Camera mode for Track Section rendering where is focused onto a track with a zoomed view
/// </summary>
public class TrackSectionMode : TrackCameraMode
{
    private const bool TranslateHeight = true;
    private const bool TranslateLateral = true;

    private double _halfDepth;


    public TrackSectionMode()
        : base(true, TranslateHeight, TranslateLateral)
    {
        // Starts at 0.1, the same value as NearPlane.
        _halfDepth = NearPlane;
        TangentLookingDirectionOffset = new Vector3D(0.0, 0.0, 0.0);
    }


    /// <summary>
    /// The depth of our bounding box (DEPTH) is 2 * HalfDepth
    /// Together with the camera distance this gives us the near and far plane distances of our camera.
    /// </summary>
    public double HalfDepth
    {
        get => _halfDepth;
        set
        {
            // Values below 0.001 throw and leave the old depth in place.
            ArgumentOutOfRangeException.ThrowIfLessThan(value, 0.001);

            _halfDepth = value;
            NeedProjectionMatrixUpdate = true;
        }
    }

    /// <summary>
    /// The width of our bounding box (WIDTH)
    /// This is 2 * ASPECT_RATIO * halfHeight
    /// </summary>
    public double Width { get; private set; }

    /// <summary>
    /// The height of our bounding box (HEIGHT)
    /// This is 2 * halfHeight
    /// </summary>
    public double Height { get; private set; }



    public override void SetProjectionMatrix(SharpGL.OpenGL gl, Sde.Camera sdeCamera, double aspectRatio)
    {
        gl.MatrixMode(MatrixMode.Projection);
        gl.LoadIdentity();

        // we do not need NearPlane, so let filter it out
        var halfHeight = CameraParameters.Distance;

        var halfWidth = halfHeight * aspectRatio;
        // Stored so the section size can be read after each projection update. Example: a distance
        // of 5 with an aspect of 1.6 gives a Width of 16 and a Height of 10.
        Width = 2.0 * halfWidth;
        Height = 2.0 * halfHeight;

        // The near and far planes bracket the target: a distance of 5 with a HalfDepth of 0.1
        // gives 4.9 and 5.1. A depth larger than the distance clamps the near plane to 0.001.
        var nearPlane = Math.Max(halfHeight - HalfDepth, 0.001);
        var farPlane = halfHeight + HalfDepth;
        gl.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, nearPlane, farPlane);
        sdeCamera.OrthographicRightHanded = new Sde.Camera.OrthographicProperty(Height, aspectRatio, nearPlane, farPlane);

        gl.MatrixMode(MatrixMode.Modelview);
        // Cleared at the end here, whereas the base class clears it first.
        NeedProjectionMatrixUpdate = false;
    }


    public override void MouseMove(double deltaScreenRight, double deltaScreenUp, MouseButton mouseDragButton, ModifierKeys modifierKeys)
    {
        // we don't want to handle camera rotations, only step axe and distance changes
        // so ignore left mouse button changes
        if (mouseDragButton == System.Windows.Input.MouseButton.Left)
        {
        }
        else
        {
            // handle other mouse button changes..
            // pan, roll
            base.MouseMove(deltaScreenRight, deltaScreenUp, mouseDragButton, modifierKeys);
        }
    }


    public override void MouseWheel(int delta, ModifierKeys modifierKeys)
    {
        var track = Track;
        var trackInfo = TrackInfo;
        if (modifierKeys.HasFlag(ModifierKeys.Control) || track == null || trackInfo == null)
        {
            base.MouseWheel(delta, modifierKeys);
        }
        else
        {
            var nextStation = trackInfo.InternalStation + Math.Sign(delta) * MouseScrollStepSize;
            // Clamped here because this path calls EvaluateAtInternalStation directly instead of
            // going through MoveToInternal.
            nextStation = Math.Clamp(nextStation, track.InternalBeginStation, track.InternalEndStation);

            trackInfo = track.EvaluateAtInternalStation(nextStation);
            TrackInfo = trackInfo;

            var target = Target;
            var distance = CameraParameters.Distance;
            // The eye is placed Distance behind Target along DirectionForward, so the slab stays
            // perpendicular to the track.
            var eye = target - trackInfo.DirectionForward.ScaleToLength(distance);
            CameraParameters = new CameraLookAtParameters(target, eye);
        }
    }
}
