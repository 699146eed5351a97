/*
 * Defines the contract shared by all camera modes: the projection call with its dirty flag, the
 * initialization overloads, and mouse handlers that replace CameraParameters.
 */
using System.Windows.Input;
using log4net;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera;

public interface ICameraMode
{
    double MouseScrollStepSize { get; set; }
    int CameraRotationDirection { get; set; }
    double FarPlaneDistance { get; set; }
    CameraLookAtParameters CameraParameters { get; }
    /// <summary>
    /// True after a change that alters the projection; the implementations of SetProjectionMatrix
    /// clear it.
    /// </summary>
    bool NeedProjectionMatrixUpdate { get; }

    void SetProjectionMatrix(OpenGL gl, Sde.Camera sdeCamera, double aspectRatio);
    void Initialize(Point3D target);
    void Initialize(Point3D target, Vector3D lookingDirection);
    void Initialize(Point3D target, Vector3D lookingDirection, double distance);
    void MouseWheel(int delta, ModifierKeys modifierKeys);
    void MouseMove(double deltaScreenRight, double deltaScreenUp, MouseButton mouseDragButton, ModifierKeys modifierKeys);
    void Reset();
}


/// <summary>
/// Adds track following: loading a track at a chainage, moving by local or internal station or to a
/// projected point, and toggling point picking.
/// </summary>
public interface ITrackCameraMode : ICameraMode
{
    BSplineTrack? Track { get; }
    ITrackInfo? TrackInfo { get; }
    bool PointPickingMode { get; set; }

    void InitializeTrack(BSplineTrack? track);
    void InitializeTrack(BSplineTrack? track, double localChainage, double defaultHeightOffset = 0.0,
        double defaultLateralOffset = 0.0);
    void SetDistanceToTarget(double distance);
    void MoveToLocal(double localStation);
    void MoveToInternal(double internalStation);
    void MoveToPoint(ILocalTrackProjectionResult projection);
}
