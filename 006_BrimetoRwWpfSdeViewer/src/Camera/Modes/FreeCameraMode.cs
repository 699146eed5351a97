/*
 * Holds a look-at camera that the mouse orbits, pans, zooms and flies. It loads either a
 * perspective or an orthographic projection into OpenGL and mirrors that projection onto an Sde
 * camera. Every interaction replaces CameraParameters with a new value derived from the old one.
 * NeedProjectionMatrixUpdate is raised whenever a projection input changes (far plane,
 * initialization, orthographic zoom) and is cleared when SetProjectionMatrix runs. The
 * track-following modes derive from this class.
 */
using System;
using System.Windows.Input;
using log4net;
using SharpGL;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;

public class FreeCameraMode : ICameraMode
{
    public const double DefaultCamDistance = 5.0;
    public const double DefaultFarPlane = 150.0;
    protected const double NearPlane = 0.1;
    protected const double PerspectiveFovAngle = 60.0;
    protected const double MouseRotationFactor = 5.0;
    protected const double MouseTranslationFactor = 20.0;
    /// <summary>
    /// Scales the raw wheel delta into a zoom factor: a delta of 120 gives 0.5.
    /// </summary>
    protected const double MouseWheelZoomFactor = 0.004166666666666667;
    protected const double DefaultCamHeight = 1.0;

    /// <summary>
    /// Points mostly along +y and slightly downward.
    /// </summary>
    protected static readonly Vector3D DefaultLookingDirection = new Vector3D(0.0, 5.0, -1);
    private double _farPlaneDistance;


    public FreeCameraMode(bool orthographic)
    {
        FarPlaneDistance = DefaultFarPlane;
        Orthographic = orthographic;

        Point3D eye = new Point3D();
        // Pairs the origin with a point offset by minus DefaultLookingDirection, which is 5 units
        // back along y and 1 unit up.
        Point3D target = eye - DefaultLookingDirection;
        CameraParameters = new CameraLookAtParameters(eye, target);

        NeedProjectionMatrixUpdate = true;

        MouseScrollStepSize = 0.5;
        // A value of 1 keeps the drag directions as coded, and -1 inverts both rotation axes.
        CameraRotationDirection = 1;
    }


    public int CameraRotationDirection { get; set; }
    public bool Orthographic { get; }
    public double MouseScrollStepSize { get; set; }

    public double FarPlaneDistance
    {
        get => _farPlaneDistance;
        set
        {
            _farPlaneDistance = value;
            NeedProjectionMatrixUpdate = true;
        }
    }

    public CameraLookAtParameters CameraParameters { get; protected set; }
    public bool NeedProjectionMatrixUpdate { get; protected set; }


    public virtual void SetProjectionMatrix(OpenGL gl, Sde.Camera sdeCamera, double aspectRatio)
    {
        NeedProjectionMatrixUpdate = false; // mark it as updated

        // The method replaces the projection matrix and leaves Modelview selected at the end, so
        // any following matrix calls act on the view.
        gl.MatrixMode(SharpGL.Enumerations.MatrixMode.Projection);
        gl.LoadIdentity();



        if (Orthographic == false)
        {
            gl.Perspective(PerspectiveFovAngle, aspectRatio, NearPlane, FarPlaneDistance);
            sdeCamera.PerspectiveRightHanded = new Sde.Camera.PerspectiveProperty(PerspectiveFovAngle, aspectRatio, NearPlane, FarPlaneDistance);
        }
        else
        {
            // The orthographic extent follows the camera distance, so zooming changes the visible
            // size. Example: a distance of 10 with an aspect of 1.5 gives a view volume 30 wide
            // and 20 high.
            double halfHeight = CameraParameters.Distance;
            double halfWidth = halfHeight * aspectRatio;
            gl.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, NearPlane, FarPlaneDistance);
            // The Sde camera receives the full height (2 × halfHeight) and the same planes, so
            // both describe the same volume.
            sdeCamera.OrthographicRightHanded = new Sde.Camera.OrthographicProperty(halfHeight * 2.0, aspectRatio, NearPlane, FarPlaneDistance);
        }

        gl.MatrixMode(SharpGL.Enumerations.MatrixMode.Modelview);
    }


    public virtual void Initialize(Point3D target)
    {
        CameraParameters = CameraParameters.MoveToTarget(target);
        NeedProjectionMatrixUpdate = true;
    }

    public void Initialize(Point3D target, Vector3D lookingDirection)
    {
        // Reuses the current distance, so only the position and the direction change.
        var distance = CameraParameters.Distance;
        CameraParameters = CameraParameters.LookAt(target, lookingDirection, distance);
        NeedProjectionMatrixUpdate = true;
    }

    public void Initialize(Point3D target, Vector3D lookingDirection, double distance)
    {
        CameraParameters = CameraParameters.LookAt(target, lookingDirection, distance);
        NeedProjectionMatrixUpdate = true;
    }


    public virtual void MouseWheel(int delta, ModifierKeys modifierKeys)
    {
        // With Control the wheel zooms; without it the wheel moves the camera in depth by a fixed
        // step.
        if (modifierKeys.HasFlag(ModifierKeys.Control)) // zoom in/out mode
        {
            var zoomFactor = -delta * MouseWheelZoomFactor;
            CameraParameters = CameraParameters.Zoom(zoomFactor);

            // Perspective zoom needs no new projection, but the orthographic extent depends on the
            // distance.
            if (Orthographic)
                NeedProjectionMatrixUpdate = true;
        }
        else // flight mode
        {
            // Only the sign of the wheel delta counts, so any forward notch moves by
            // MouseScrollStepSize, which is 0.5 by default.
            var delta2 = Math.Sign(delta) * MouseScrollStepSize;
            CameraParameters = CameraParameters.TranslateIntoDepth(delta2);
        }
    }

    public virtual void MouseMove(double deltaScreenRight, double deltaScreenUp, MouseButton mouseDragButton, ModifierKeys modifierKeys)
    {
        // A left drag rotates and any other button pans across the view. Example: a
        // deltaScreenRight of 0.1 gives a pan offset of -2.
        if (mouseDragButton == System.Windows.Input.MouseButton.Left)
        {
            var angleRight = CameraRotationDirection * -deltaScreenRight * MouseRotationFactor;
            var angleUp = CameraRotationDirection * deltaScreenUp * MouseRotationFactor;
            var cameraParams = CameraParameters;
            cameraParams = cameraParams.RotateHorizontal(angleRight);
            CameraParameters = cameraParams.RotateVertical(angleUp);
        }
        else
        {
            var rightOffset = -deltaScreenRight * MouseTranslationFactor;
            var upOffset = -deltaScreenUp * MouseTranslationFactor;
            var cameraParams = CameraParameters;
            CameraParameters = cameraParams.TranslateNormal(rightOffset, upOffset);
        }
    }


    public virtual void Reset()
    {
        // Keeps the target and restores the default direction and distance.
        var target = CameraParameters.Target;
        Initialize(target, DefaultLookingDirection, FreeCameraMode.DefaultCamDistance);
    }
}
