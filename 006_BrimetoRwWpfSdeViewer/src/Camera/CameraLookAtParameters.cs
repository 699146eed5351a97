/*
 * An immutable camera pose (target, eye, up) whose orbit, pan and zoom operations each return a
 * new instance. The constructor derives LookingDirection as the vector from eye to target and
 * rejects an eye equal to the target, a zero up vector, or a direction exactly equal to up.
 * Horizontal rotations turn about Up; vertical ones turn about the camera's sideways axis and
 * clamp the vertical angle to ±89°. Pan and zoom inputs are scaled by a fifth of the eye-to-target
 * distance. The two internal methods load either an absolute model-view matrix through the Sde
 * camera or a relative look-at with the target at the origin.
 */
using SharpGL;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera;

public readonly struct CameraLookAtParameters
{
    /// <summary>
    /// Only Zoom enforces this range; constructors, LookAt and the rotations accept any distance.
    /// </summary>
    private const double DistanceMin = 0.2;
    private const double DistanceMax = 100;

    private const double VerticalMax = 1.5533430342749535; // 89 / 180 * PI
    private const double VerticalMin = -1.5533430342749535; // -89 / 180 * PI

    /// <summary>
    /// Z is treated as up when no up vector is given.
    /// </summary>
    private static readonly Vector3D UpDefault = Vector3D.ZAxis;

    public CameraLookAtParameters(Point3D target, Point3D eye, Vector3D up)
    {
        Target = target;
        Eye = eye;
        Up = up;

        LookingDirection = new Vector3D(Eye, Target);

        // Only exact equality is rejected. With up (0,0,1), eye (0,0,0) and target (0,0,2), the
        // direction is (0,0,2), which is parallel to up but not equal, so it is accepted.
        if (Up == LookingDirection)
        {
            throw new System.ArgumentException("looking direction == up direction");
        }

        if (LookingDirection.SquaredLength() <= 0)
        {
            throw new System.ArgumentException("target == eye");
        }

        if (Up.SquaredLength() <= 0)
        {
            throw new System.ArgumentException("up vector is invalid (zero)");
        }
    }

    public CameraLookAtParameters(Point3D target, Point3D eye)
        : this(target, eye, UpDefault)
    {
    }

    public CameraLookAtParameters(double targetX, double targetY, double targetZ, double eyeX, double eyeY, double eyeZ, double upX, double upY, double upZ)
        : this(new Point3D(targetX, targetY, targetZ), new Point3D(eyeX, eyeY, eyeZ), new Vector3D(upX, upY, upZ))
    {
    }

    public CameraLookAtParameters(double targetX, double targetY, double targetZ, double eyeX, double eyeY, double eyeZ)
        : this(new Point3D(targetX, targetY, targetZ), new Point3D(eyeX, eyeY, eyeZ), UpDefault)
    {
    }

    public Point3D Target { get; }

    public Point3D Eye { get; }

    public Vector3D Up { get; }

    public Vector3D LookingDirection { get; }

    public double Distance => LookingDirection.Length();

    /// <summary>
    /// With a distance of 10 the scale is 2, so Zoom(1) changes the distance by 2 units and
    /// TranslateNormal(1, 0) pans by 2 units.
    /// </summary>
    public double ZoomAndTranslationScale => this.Distance / 5.0;

    /// <summary>
    /// Rotate around target horizontal.
    /// </summary>
    /// <param name="angle">Angle in Rad.</param>
    public CameraLookAtParameters RotateHorizontal(double angle)
    {
        // Orbits the eye about an axis along Up through the target, keeping the target fixed and
        // the distance unchanged.
        var eye = Eye.RotateAboutPoint(Target, Up, angle);
        return new CameraLookAtParameters(Target, eye, Up);
    }

    /// <summary>
    /// Rotate target horizontal around TopDown axis of the camera.
    /// </summary>
    /// <param name="angle">Angle in Rad.</param>
    public CameraLookAtParameters RotateTargetHorizontal(double angle)
    {
        var target = Target.RotateAboutPoint(Eye, Up, angle);
        return new CameraLookAtParameters(target, Eye, Up);
    }

    /// <summary>
    /// Rotate around target vertical.
    /// </summary>
    /// <param name="angle">Angle in Rad.</param>
    public CameraLookAtParameters RotateVertical(double angle)
    {
        // Clamps the step so that the resulting vertical angle stays within ±VerticalMax. For
        // example, at 1.5 rad plus a step of 0.2 rad the sum of 1.7 exceeds 1.5533, so the
        // rotation becomes 0.0533 rad and stops at the limit.
        var verticalAngle = LookingDirection.VerticalAngle();
        var resultVerticalAngle = verticalAngle + angle;
        double rotationAngle;
        if (resultVerticalAngle > VerticalMax)
        {
            rotationAngle = VerticalMax - verticalAngle;
        }
        else if (resultVerticalAngle < VerticalMin)
        {
            rotationAngle = VerticalMin - verticalAngle;
        }
        else
        {
            rotationAngle = angle;
        }

        // The cross product of the view direction and Up is the camera's sideways axis, so
        // rotating about it tilts the view up or down.
        var rotAxis = Vector3D.CrossProduct(LookingDirection, Up);

        var eye = Eye.RotateAboutPoint(Target, rotAxis, rotationAngle);
        return new CameraLookAtParameters(Target, eye, Up);
    }

    /// <summary>
    /// Rotate target vertical around leftRight axis of the camera.
    /// </summary>
    /// <param name="angle">Angle in Rad.</param>
    public CameraLookAtParameters RotateTargetVertical(double angle)
    {
        // Uses the same clamp as RotateVertical, but swings the target about the eye instead of
        // moving the eye.
        var verticalAngle = LookingDirection.VerticalAngle();
        var resultVerticalAngle = verticalAngle + angle;
        double rotationAngle;
        if (resultVerticalAngle > VerticalMax)
        {
            rotationAngle = VerticalMax - verticalAngle;
        }
        else if (resultVerticalAngle < VerticalMin)
        {
            rotationAngle = VerticalMin - verticalAngle;
        }
        else
        {
            rotationAngle = angle;
        }

        var rotAxis = Vector3D.CrossProduct(LookingDirection, Up);

        var target = Target.RotateAboutPoint(Eye, rotAxis, rotationAngle);
        return new CameraLookAtParameters(target, Eye, Up);
    }

    /// <summary>
    /// Translates moving along viewing direction (yellow axis).
    /// </summary>
    /// <param name="deltaDepth">Positive is towards eye.</param>
    /// <returns></returns>
    public CameraLookAtParameters TranslateIntoDepth(double deltaDepth)
    {
        // The target moves by a vector of length deltaDepth parallel to LookingDirection, without
        // ZoomAndTranslationScale applied; MoveToTarget then carries the eye along so that
        // direction and distance stay the same.
        var target = Target + LookingDirection.ScaleToLength(deltaDepth);
        return MoveToTarget(target);
    }

    /// <summary>
    /// Translates moving normal to viewing direction (normal axis or yellow axis x blue axis).
    /// </summary>
    /// <param name="deltaRight">Positive is towards upper normal axis (right normal axis of yellow axis x blue axis).</param>
    /// <param name="deltaUp">Positive is towards upper camera (blue axis).</param>
    /// <returns></returns>
    public CameraLookAtParameters TranslateNormal(double deltaRight, double deltaUp)
    {
        var scale = this.ZoomAndTranslationScale;
        // The first cross product gives the normalized sideways axis; crossing it with the view
        // direction gives a camera-up axis perpendicular to the view. Both steps are scaled by
        // ZoomAndTranslationScale.
        var upTownBlueAxis = Vector3D.CrossProduct(LookingDirection, Up).Normalize();

        var normalTowardsCamera = Vector3D.CrossProduct(upTownBlueAxis, LookingDirection).Normalize();
        var target = Target + scale * deltaRight * upTownBlueAxis + scale * deltaUp * normalTowardsCamera;
        return MoveToTarget(target);
    }

    public CameraLookAtParameters MoveToTarget(Point3D target)
    {
        // Keeps the same eye-to-target offset, so the view direction and distance are unchanged.
        var eye = target - LookingDirection;
        return new CameraLookAtParameters(target, eye, Up);
    }

    public CameraLookAtParameters MoveToEye(Point3D eye)
    {
        var target = eye + LookingDirection;
        return new CameraLookAtParameters(target, eye, Up);
    }

    /// <summary>
    /// Replaces the direction and distance but keeps Up; a zero lookingDirection or distance makes
    /// eye equal target, which the constructor rejects.
    /// </summary>
    public CameraLookAtParameters LookAt(Point3D target, Vector3D lookingDirection, double distance)
    {
        var eye = target - lookingDirection.ScaleToLength(distance);
        return new CameraLookAtParameters(target, eye, Up);
    }

    /// <summary>
    /// Moves the camera first, then orbits the new eye about the new target.
    /// </summary>
    public CameraLookAtParameters MoveToTargetAndRotateHorizontally(Point3D target, double horizontalRotation)
    {
        var eye = target - LookingDirection;
        eye = eye.RotateAboutPoint(target, Up, horizontalRotation);
        return new CameraLookAtParameters(target, eye, Up);
    }

    public CameraLookAtParameters MoveToEyeAndRotateTargetHorizontally(Point3D eye, double horizontalRotation)
    {
        var target = eye + LookingDirection;
        target = target.RotateAboutPoint(eye, Up, horizontalRotation);
        return new CameraLookAtParameters(target, eye, Up);
    }

    public CameraLookAtParameters Zoom(double deltaEyeTargetDistance)
    {
        var scale = this.ZoomAndTranslationScale;
        // For example, at distance 10 with a delta of -3 the scale is 2 and the new distance is 4;
        // a delta of -10 gives -10, which is clamped to 0.2. A distance already outside 0.2 to 100
        // snaps back into range on any zoom.
        var newDistance = Distance + scale * deltaEyeTargetDistance;

        if (newDistance < DistanceMin)
        {
            newDistance = DistanceMin;
        }
        else if (newDistance > DistanceMax)
        {
            newDistance = DistanceMax;
        }

        // Keeps the target and slides the eye along the current direction to the new distance.
        Point3D eye = Target - LookingDirection.ScaleToLength(newDistance);
        return new CameraLookAtParameters(Target, eye, Up);
    }

    /// <summary>
    /// Converts the pose to Sde types, sets the camera right-handed, then replaces the current GL
    /// matrix with the camera's model-view matrix in meters.
    /// </summary>
    internal void SetAbsoluteModelViewMatrix(OpenGL gl, Brimeto.Sde.Camera sdeCamera)
    {
        var eye = SdeConvert.ToSde(Eye);
        var target = SdeConvert.ToSde(Target);
        var up = SdeConvert.ToSde(Up);
        sdeCamera.LookAtRightHanded(eye, target, up);

        gl.LoadMatrix(sdeCamera.MatrixGlInMeter.ModelView);
    }

    /// <summary>
    /// Resets the GL matrix and looks from the eye offset towards the origin, so the target sits at
    /// (0,0,0). It returns Target, the origin of this frame; geometry has to be drawn relative to
    /// it to appear where the absolute matrix would place it.
    /// </summary>
    internal Point3D ChangeToRelativeCameraTransform(OpenGL gl)
    {
        gl.LoadIdentity();

        double relativeX = Eye.X - Target.X;
        double relativeY = Eye.Y - Target.Y;
        double relativeZ = Eye.Z - Target.Z;

        gl.LookAt(relativeX, relativeY, relativeZ, 0, 0, 0, Up.X, Up.Y, Up.Z);

        return Target;
    }

    public override string ToString()
    {
        return $"Target {Target}, Eye {Eye}";
    }
}
