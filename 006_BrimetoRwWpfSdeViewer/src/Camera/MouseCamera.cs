/*
 * Owns one instance of each camera mode and routes everything through whichever one is current.
 * Setting ProjectionMode swaps the current mode and seeds the new mode with the old one's track,
 * chainage or target. Mouse input and target, chainage and distance requests go to the current
 * mode, and afterwards CameraChanged or CameraChainageChanged is raised. For rendering,
 * ApplyAbsoluteCameraTransform sets the matrices and ChangeToRelativeCameraTransform returns the
 * offset. Draw subtracts that offset from world positions when it draws the position,
 * reference-rail and scale-bar markers.
 */
using System.Runtime.CompilerServices;

using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer.Camera;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using Camera.Modes;

using SharpGL;
using SharpGL.Enumerations;
using SharpGL.RenderContextProviders;

public class MouseCamera : IOpenGlObject
{


	/// <summary>
	/// The mode objects live as long as the camera, so each keeps its own state (distance,
	/// direction, track position) while another mode is current.
	/// </summary>
	private readonly TrackCameraMode _perspectiveMode = new TrackCameraMode(false, true);
	private readonly TrackCameraMode _orthographicMode = new TrackCameraMode(true, true);
	private readonly BirdsEyeCameraMode _orthographicBirdMode = new BirdsEyeCameraMode();
	private readonly TrackSectionMode _sectionMode = new TrackSectionMode();
	private readonly TrainDriverCameraMode _trainDriverMode = new TrainDriverCameraMode();
	private readonly TrackSideCamera _trackCamL = new TrackSideCamera(Side.Left);
	private readonly TrackSideCamera _trackCamR = new TrackSideCamera(Side.Right);

	/// <summary>
	/// Holds only the modes that work without a track; the TrackToFollow setter adds or removes the
	/// four track-dependent modes.
	/// </summary>
	public ObservableCollection<CameraProjectionMode> ProjectionModes { get; } = new ObservableCollection<CameraProjectionMode> {
		CameraProjectionMode.Perspective,
		CameraProjectionMode.Orthographic,
		CameraProjectionMode.OrthographicBirdsView
	};

	/// <summary>The position indicator color</summary>
	private Color _positionColor;

	/// <summary>The width of the render window</summary>
	private int _renderWidth;
	/// <summary>The height of the render window</summary>
	private int _renderHeight;
	/// <summary>
	/// Always names the mode held by CurrentMode; only the constructor and the ProjectionMode
	/// setter change either of them.
	/// </summary>
	private CameraProjectionMode _projectionMode;
	private MouseButton _mouseDragButton = MouseButton.Left;
	/// <summary>
	/// Last mouse position seen, not the drag start: MouseMove overwrites it, so each move passes
	/// only the delta since the previous event.
	/// </summary>
	private double _mouseCaptureX;
	private double _mouseCaptureY;
	private BSplineTrack _trackToFollow;

	public MouseCamera()
	{
		// The field and CurrentMode are assigned directly here, so no mode switch runs and no
		// CameraChanged event is raised during construction.
		_projectionMode = CameraProjectionMode.Perspective;
		CurrentMode = _perspectiveMode;
		MouseScrollStepSize = 0.5;
	}

	protected internal ITrackCameraMode CurrentMode { get; private set; }

	/// <summary>
	/// The getter reads the perspective mode, but the setter writes all seven modes, so switching
	/// modes keeps the same far clipping distance.
	/// </summary>
	public double FarPlaneDistance
	{
		get => _perspectiveMode.FarPlaneDistance;
		set
		{
			_perspectiveMode.FarPlaneDistance = value;
			_orthographicMode.FarPlaneDistance = value;
			_orthographicBirdMode.FarPlaneDistance = value;
			_sectionMode.FarPlaneDistance = value;
			_trainDriverMode.FarPlaneDistance = value;
			_trackCamL.FarPlaneDistance = value;
			_trackCamR.FarPlaneDistance = value;
		}
	}

	/// <summary>
	/// The setter reaches only four modes; in train-driver and track-side modes the getter returns
	/// that mode's own value, unaffected by this setter.
	/// </summary>
	public double MouseScrollStepSize
	{
		get => CurrentMode.MouseScrollStepSize;
		set
		{
			_perspectiveMode.MouseScrollStepSize = value;
			_orthographicMode.MouseScrollStepSize = value;
			_orthographicBirdMode.MouseScrollStepSize = value;
			_sectionMode.MouseScrollStepSize = value;
		}
	}

	/// <summary>
	/// Like MouseScrollStepSize, the value is pushed to four modes only and read back from
	/// whichever mode is current.
	/// </summary>
	public int CameraRotationDirection
	{
		get => CurrentMode.CameraRotationDirection;
		set
		{
			_perspectiveMode.CameraRotationDirection = value;
			_orthographicMode.CameraRotationDirection = value;
			_orthographicBirdMode.CameraRotationDirection = value;
			_sectionMode.CameraRotationDirection = value;
		}
	}

	public double SectionViewHalfDepth
	{
		get => _sectionMode.HalfDepth;
		set => _sectionMode.HalfDepth = value;
	}

	public CameraProjectionMode ProjectionMode
	{
		get => _projectionMode;
		set
		{
			// Setting the same mode again returns early, so no re-initialisation and no
			// CameraChanged event happen.
			if (_projectionMode == value) { return; }

			_projectionMode = value;

			// before we switch the mode, save the state of the old mode
			// so it can be used as a basis for the new projection
			var cameraParameters = CurrentMode.CameraParameters;
			// Target, track and track info are read before CurrentMode is replaced; afterwards
			// they would come from the new mode.
			var oldTarget = cameraParameters.Target;
			var oldTrack = CurrentMode.Track;
			var oldTrackInfo = CurrentMode.TrackInfo;
			// The cast on the first arm makes TrackCameraMode the type of the switch expression,
			// so every other mode instance must convert to it.
			var newMode = value switch {
#pragma warning disable CS0618 // Type or member is obsolete
				CameraProjectionMode.Perspective => (TrackCameraMode) _perspectiveMode,
#pragma warning restore CS0618 // Type or member is obsolete
				CameraProjectionMode.Orthographic => _orthographicMode,
				CameraProjectionMode.OrthographicBirdsView => _orthographicBirdMode,
				CameraProjectionMode.OrthographicSection => _sectionMode,
				CameraProjectionMode.TrainDriver => _trainDriverMode,
				CameraProjectionMode.TrackCameraLeft => _trackCamL,
				CameraProjectionMode.TrackCameraRight => _trackCamR,
				_ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
			};
			CurrentMode = newMode;
			// With a track and a known position, the new mode starts at the same local station;
			// with a track only, it uses its own default position on it; without a track, it
			// centres on the old target.
			if (oldTrack is not null && oldTrackInfo is not null) {
				CurrentMode.InitializeTrack(oldTrack, oldTrackInfo.LocalStation, 0, 0);
			} else if (oldTrack is not null) {
				CurrentMode.InitializeTrack(oldTrack);
			} else {
				CurrentMode.Initialize(oldTarget);
			}
			RaiseCameraChanged();
		}
	}

	public bool PointPickingMode
	{
		get => CurrentMode.PointPickingMode;
		set
		{
			// Without a followed track the request is ignored, so picking can only be switched on
			// in track mode.
			if (TrackToFollow is null) return;
			CurrentMode.PointPickingMode = value;
		}
	}

	/// <summary>
	/// Private setter, changed only by EnableFreeCamera and EnableTrackCamera. Removing modes here
	/// does not change ProjectionMode, even if the current mode is one of those removed.
	/// </summary>
	public BSplineTrack TrackToFollow
	{
		get => _trackToFollow;
		private set
		{
			if (_trackToFollow == value) { return; }
			_trackToFollow = value;
			if (value is null) {
				ProjectionModes.Remove(CameraProjectionMode.OrthographicSection);
				ProjectionModes.Remove(CameraProjectionMode.TrainDriver);
				ProjectionModes.Remove(CameraProjectionMode.TrackCameraLeft);
				ProjectionModes.Remove(CameraProjectionMode.TrackCameraRight);
				return;
			}
			// The Contains checks keep the list free of duplicates when switching from one track
			// to another.
			if (!ProjectionModes.Contains(CameraProjectionMode.OrthographicSection)) {
				ProjectionModes.Add(CameraProjectionMode.OrthographicSection);
			}
			if (!ProjectionModes.Contains(CameraProjectionMode.TrainDriver)) {
				ProjectionModes.Add(CameraProjectionMode.TrainDriver);
			}
			if (!ProjectionModes.Contains(CameraProjectionMode.TrackCameraLeft)) {
				ProjectionModes.Add(CameraProjectionMode.TrackCameraLeft);
			}
			if (!ProjectionModes.Contains(CameraProjectionMode.TrackCameraRight)) {
				ProjectionModes.Add(CameraProjectionMode.TrackCameraRight);
			}
		}
	}

	public bool FollowsTrack => TrackToFollow is not null;

	/// <summary>
	/// Null when the current mode has no position on a track; several callers below rely on that
	/// null check.
	/// </summary>
	public ITrackInfo CameraTrackInfo => CurrentMode.TrackInfo;

	public event EventHandler<CameraChainageChangedEventArgs> CameraChainageChanged;
	public event EventHandler<CameraChangedEventArgs> CameraChanged;

	/// <summary>The position indicator color</summary>
	public Color PositionColor
	{
		get => _positionColor;
		set
		{
			if (value.Equals(_positionColor)) return;

			_positionColor = value;
		}
	}

	/// <summary>
	/// Draws the position of camera on the track.
	/// </summary>
	/// <param name="gl"></param>
	/// <param name="cameraOffset"></param>
	public void Draw(OpenGL gl, Point3D cameraOffset)
	{
		// The viewport is read first because the free-camera branch replaces it and must restore
		// it, and the scale bar needs its pixel size.
		var viewport = new int[4];
		gl.GetInteger(GetTarget.Viewport, viewport);

		var trackInfo = CurrentMode.TrackInfo;
		if (FollowsTrack && trackInfo is not null) {

			var posColor = PositionColor;
			// Alpha is halved with integer division, e.g. A = 255 gives 127, so the markers are
			// semi-transparent.
			var trackColor = (byte) (posColor.A / 2u);

			gl.LineWidth(1f);
			gl.Color(posColor.R, posColor.G, posColor.B, trackColor);

			// Draws a small cross-hair at the target, 0.1 to each side and 0.1 upward. It is left
			// out while picking and in train-driver mode.
			if (!PointPickingMode && ProjectionMode != CameraProjectionMode.TrainDriver) {
				var endOfTarget = CurrentMode.CameraParameters.Target - cameraOffset;
				gl.Begin(BeginMode.Lines);
				gl.Vertex((endOfTarget - 0.1 * trackInfo.DirectionRight).ToArray());
				gl.Vertex((endOfTarget + 0.1 * trackInfo.DirectionRight).ToArray());
				gl.Vertex(endOfTarget.ToArray());
				gl.Vertex((endOfTarget + 0.1 * trackInfo.DirectionUpwards).ToArray());
				gl.End();
			}
			// In section view each rail gets a tick 0.014 downward from its inner edge and a line
			// from that edge to the middle of the railhead.
			if (ProjectionMode == CameraProjectionMode.OrthographicSection) {
				gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
				gl.Begin(BeginMode.Lines);
				var pos = trackInfo.LeftRailAtInnerEdge - cameraOffset;
				var up = trackInfo.DirectionUpwards.ScaleToLength(0.014);
				gl.Vertex(pos);
				gl.Vertex(pos - up);
				gl.Vertex(pos);
				gl.Vertex(trackInfo.LeftRailAtMidOfRailHead - cameraOffset);
				pos = trackInfo.RightRailAtInnerEdge - cameraOffset;
				gl.Vertex(pos);
				gl.Vertex(pos - up);
				gl.Vertex(pos);
				gl.Vertex(trackInfo.RightRailAtMidOfRailHead - cameraOffset);
				gl.End();
			}
			DrawTriangleHeightRef(gl, cameraOffset, trackInfo, PositionColor);
			DrawTrianglePositionRef(gl, cameraOffset, trackInfo, PositionColor);
		} else {
			// draw a cross as free camera position indicator

			// The viewport is a square in the middle of the screen. 
			var vpWidth = (int) (40 / CurrentMode.CameraParameters.Distance);
			var screenX = viewport[2] / 2;
			var screenY = viewport[3] / 2;
			gl.Viewport(screenX - vpWidth, screenY - vpWidth, 2 * vpWidth + 1, 2 * vpWidth + 1);

			gl.MatrixMode(MatrixMode.Projection);
			gl.PushMatrix();
			gl.LoadIdentity();
			// The ortho volume spans ±0.5 while the cross vertices reach ±1, so the lines are
			// clipped at the square's edges and the cross fills it exactly.
			gl.Ortho(-0.5, 0.5, -0.5, 0.5, -1, 1);

			gl.MatrixMode(MatrixMode.Modelview);
			gl.PushMatrix();
			gl.LoadIdentity();

			gl.Color(0f, 1f, 1f, 0.75f);
			gl.LineWidth(1f);
			gl.Begin(BeginMode.Lines);
			gl.Vertex4d(-1, 0, 0, 1);
			gl.Vertex4d(1, 0, 0, 1);
			gl.Vertex4d(0, -1, 0, 1);
			gl.Vertex4d(0, 1, 0, 1);
			gl.End();

			// The saved viewport is restored before the matrices are popped, so later drawing uses
			// the full window again.
			gl.Viewport(viewport[0], viewport[1], viewport[2], viewport[3]);

			gl.MatrixMode(MatrixMode.Projection);
			gl.PopMatrix();

			gl.MatrixMode(MatrixMode.Modelview);
			gl.PopMatrix();
		}

		// draw scale
		if (CurrentMode is TrackSectionMode track) {
			DrawScaleBar(gl, viewport[2], viewport[3], track);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void DrawTriangleHeightRef(OpenGL gl, Point3D cameraOffset, ILocalTrackInfo trackInfo, Color positionColor)
	{
		// Builds a triangle with its apex at the inner edge of the height reference rail and its
		// 0.1-wide base 0.1 below it, so it points up at the reference.
		var p1 = trackInfo.HeightReferenceRail switch {
			Side.Left => trackInfo.LeftRailAtInnerEdge,
			Side.Right => trackInfo.RightRailAtInnerEdge,
			_ => Point3D.Undefined
		};
		p1 -= cameraOffset;
		var p2 = p1 - 0.1 * trackInfo.DirectionUpwards - 0.05 * trackInfo.DirectionRight;
		var p3 = p1 - 0.1 * trackInfo.DirectionUpwards + 0.05 * trackInfo.DirectionRight;
		DrawTriangle(gl, p1, p2, p3, positionColor);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void DrawTrianglePositionRef(OpenGL gl, Point3D cameraOffset, ILocalTrackInfo trackInfo, Color positionColor)
	{

		Point3D pos;
		double sign;
		// Unlike the height triangle, nothing is drawn when no position reference rail is set.
		switch (trackInfo.PositionReferenceRail) {
			case Side.Left:
				pos = trackInfo.LeftRailAtInnerEdge;
				sign = -1.0;
				break;
			case Side.Right:
				pos = trackInfo.RightRailAtInnerEdge;
				sign = +1.0;
				break;
			default: return;
		}

		pos -= cameraOffset;
		// The base lies 0.1 on the outer side of the chosen rail (sign −1 for left, +1 for right),
		// so the apex points toward the track centre.
		var p2 = pos + 0.05 * trackInfo.DirectionUpwards + sign * 0.1 * trackInfo.DirectionRight;
		var p3 = pos - 0.05 * trackInfo.DirectionUpwards + sign * 0.1 * trackInfo.DirectionRight;

		DrawTriangle(gl, pos, p2, p3, positionColor);
	}


	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void DrawTriangle(OpenGL gl, Point3D p1, Point3D p2, Point3D p3, Color positionColor)
	{
		// The outline uses whatever colour is current on gl; the fill then sets the half-alpha
		// position colour. Polygon mode is left as Fill afterwards.
		gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
		gl.Begin(BeginMode.Triangles);
		gl.Vertex(p1.X, p1.Y, p1.Z);
		gl.Vertex(p2.X, p2.Y, p2.Z);
		gl.Vertex(p3.X, p3.Y, p3.Z);
		gl.End();

		gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
		var trackColor = (byte) (positionColor.A / 2u);
		gl.Color(positionColor.R, positionColor.G, positionColor.B, trackColor);
		gl.Begin(BeginMode.Triangles);
		gl.Vertex(p1.X, p1.Y, p1.Z);
		gl.Vertex(p2.X, p2.Y, p2.Z);
		gl.Vertex(p3.X, p3.Y, p3.Z);
		gl.End();
	}

	/// <summary>
	/// Takes the screen right direction as looking × Z and derives screen up from it. Pixel
	/// positions are then mapped to world offsets in the view plane, sized by the section mode's
	/// Width and Height.
	/// </summary>
	private static void DrawScaleBar(OpenGL gl, int viewportWidth, int viewportHeight, TrackSectionMode orthoSection)
	{
		var width = orthoSection.Width;
		var height = orthoSection.Height;
		var lookingDirection = orthoSection.CameraParameters.LookingDirection.Normalize();

		var dirRi = Vector3D.CrossProduct(lookingDirection, Vector3D.ZAxis).Normalize();
		var dirUp = Vector3D.CrossProduct(dirRi, lookingDirection).Normalize();

		// local func since the screen dimensions won't change
		Point3D Pixel2World(int x, int y)
		{
			// Pixel (0,0) maps to (−width/2, −height/2). For example, an 800-pixel viewport with
			// Width 4 maps x = 740 to 0.925·4 − 2 = 1.7.
			var rx = (double) x / viewportWidth;
			var ry = (double) y / viewportHeight;
			var sx = rx * width - width / 2d;
			var sy = ry * height - height / 2d;
			return (Point3D) (sx * dirRi + sy * dirUp);
		}

		GetSuitableScale(width, out var scale, out var text);
		// The bar starts 60 pixels from the right and 12 up. It goes 7 pixels down, then scale to
		// the left, then 7 up, giving a bracket; dirRi7Pix is seven pixels in world units along
		// dirUp.
		var xpos = viewportWidth - 60;
		var dirRi7Pix = 7d * height / viewportHeight * dirUp;

		gl.Color(0.8f, 0.8f, 0.8f);
		gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
		gl.LineWidth(2f);
		gl.Begin(BeginMode.LineStrip);
		var p = Pixel2World(xpos, 12);
		gl.Vertex(p);
		p -= dirRi7Pix;
		gl.Vertex(p);
		p -= scale * dirRi;
		gl.Vertex(p);
		p += dirRi7Pix;
		gl.Vertex(p);
		gl.End();

		gl.LineWidth(1f);
		// ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
		gl.DrawText(xpos + 5, 5, 0.8f, 0.8f, 0.8f, "Courier New", 12f, text);
	}

	/// <summary>
	/// Calls to this method are compiled only in DEBUG builds. It draws four fixed rectangles in
	/// rail coordinates whose origin is the left rail's inner edge, with x along DirectionRight and
	/// y along DirectionUpwards.
	/// </summary>
	[Conditional("DEBUG")]
	private static void ConditionalDebugDrawTrolley(OpenGL gl, Point3D cameraOffset, ITrackInfo trackInfo)
	{
		// ReSharper disable InconsistentNaming
		// show bounds for top and bottom
		var input_fixedSide_topDown = new Bounds2D(0.021, 0.052, 0.081, 0.092);
		var input_fixedSide_thorax = new Bounds2D(0.06, 0.088, 0.166, 0.1);
		// show bounds for top and bottom
		var input_fixedSide_topDown_side = new Bounds2D(0.217, 0.100, trackInfo.Gauge + 0.120, 0.180);
		// show bounds for head
		var input_fixedSide_head = new Bounds2D(-0.1505, 0.134, 0.0445, 0.2915);

		gl.Color((byte) 255, (byte) 190, (byte) 0, (byte) 125);
		gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
		gl.Begin(BeginMode.Quads);
		var zero = trackInfo.LeftRailAtInnerEdge - cameraOffset;
		var ri = trackInfo.DirectionRight;
		var up = trackInfo.DirectionUpwards;
		DrawRectangle(gl, input_fixedSide_topDown, zero, ri, up);
		DrawRectangle(gl, input_fixedSide_thorax, zero, ri, up);
		DrawRectangle(gl, input_fixedSide_topDown_side, zero, ri, up);
		DrawRectangle(gl, input_fixedSide_head, zero, ri, up);
		gl.End();
		// ReSharper restore InconsistentNaming
	}

	/// <summary>
	/// Emits the four corners in winding order; it must be called between Begin(Quads) and End, as
	/// the debug method does.
	/// </summary>
	private static void DrawRectangle(OpenGL gl, Bounds2D fixedSideCorpus, Point3D zero, Vector3D ri, Vector3D up)
	{
		gl.Vertex(zero + fixedSideCorpus.MinX * ri + fixedSideCorpus.MinY * up);
		gl.Vertex(zero + fixedSideCorpus.MinX * ri + fixedSideCorpus.MaxY * up);
		gl.Vertex(zero + fixedSideCorpus.MaxX * ri + fixedSideCorpus.MaxY * up);
		gl.Vertex(zero + fixedSideCorpus.MaxX * ri + fixedSideCorpus.MinY * up);
	}


	private static void GetSuitableScale(double w, out double scale, out string text)
	{
		// The bar must be at least 15% of the visible width, e.g. 0.6 for a width of 4.
		var lowerLimit = 15 * 0.01 * w;
		var unit = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Length).Unit;
		var f = unit.ConversionFactor();
		// values and names share indices: each value is its label's number divided by the display
		// unit's conversion factor, so the label reads in the user's unit.
		var values = new[] {
				0.1 / f, 0.2 / f, 0.5 / f,
				1.0 / f, 2.0 / f, 5.0 / f,
				10 / f, 20 / f, 50 / f, 100 / f
			};
		var names = new[] {
				"0.1", "0.2", "0.5",
				"1", "2", "5",
				"10", "20", "50", "100"
			};
		var i = ArrayUtils.BinarySearchIndexBefore(values, lowerLimit);
		// A negative search result falls back to index 0, the 0.1 step.
		if (i < 0) {
			i = 0;
		}
		scale = values[i];
		text = names[i] + unit.Symbol();
	}

	internal void MouseWheel(int delta)
	{
		var modifiers = Keyboard.Modifiers;
		CurrentMode.MouseWheel(delta, modifiers);
		// With Ctrl held only CameraChanged is raised. Otherwise the chainage event is tried,
		// which raises nothing when the mode has no track info.
		if (modifiers.HasFlag(ModifierKeys.Control)) {
			RaiseCameraChanged();
		} else {
			CheckAndRaiseChainageChanged();
		}
	}

	internal void MouseStartDrag(double x, double y, MouseButton mouseDragButton)
	{
			_mouseCaptureX = x;
			_mouseCaptureY = y;
			_mouseDragButton = mouseDragButton;
	}

	internal void MouseMove(double x, double y)
	{
		var deltaX = x - _mouseCaptureX;
		// y coordinate is flipped because origin of screen is top-left, but GL origin lower-left
		var deltaY = _mouseCaptureY - y;
		_mouseCaptureX = x;
		_mouseCaptureY = y;
		CurrentMode.MouseMove(deltaX, deltaY, _mouseDragButton, Keyboard.Modifiers);
	}

	internal void MouseUp(double x, double y)
	{
		// Raising once on release, rather than on every move, keeps listeners from updating during
		// a drag.
		RaiseCameraChanged();
	}


	internal void SetTarget(Point3D target)
	{
		CurrentMode.Initialize(target);
		RaiseCameraChanged();
	}

	internal void SetTarget(Point3D target, Vector3D lookingDirection)
	{
		// Unlike the one-argument overload, this one raises no CameraChanged event.
		CurrentMode.Initialize(target, lookingDirection, 5);
	}

	/// <summary>
	/// Sets the looking direction while keeping the current target.
	/// </summary>
	/// <param name="lookingDirection"></param>
	internal void SetLookingDirection(Vector3D lookingDirection)
	{
		var target = CurrentMode.CameraParameters.Target;

		CurrentMode.Initialize(target, lookingDirection);
	}

	public void SetLookingDirection(Point3D eye, Vector3D lookingDirection)
	{
		var distance = CurrentMode.CameraParameters.Distance;
		// The target is placed ahead of the eye by the current target distance, so the eye stays
		// where it was given.
		Point3D target = eye + lookingDirection.ScaleToLength(distance);
		CurrentMode.Initialize(target, lookingDirection);
	}


	internal void ResetCamera()
	{

		// Only the perspective, orthographic and section modes are reset, and no event is raised.
		_perspectiveMode.Reset();
		// ReSharper disable once ObviousSideEffect
		// ReSharper disable ObviousSideEffect
		_orthographicMode.Reset();
		_sectionMode.Reset();
	}

	internal void EnableFreeCamera()
	{
		// Picking is switched off and the current mode's track cleared before TrackToFollow is
		// nulled, which removes the track-dependent modes from the list.
		CurrentMode.PointPickingMode = false;
		CurrentMode.InitializeTrack(null);
		TrackToFollow = null;
	}

	internal void EnableTrackCamera(BSplineTrack track, double localChainage)
	{
		// Checked before InitializeTrack, because afterwards the track info already reports the
		// new chainage. The comparison is exact, so any difference in the double raises the event.
		bool unchanged = TrackToFollow == track && CameraTrackInfo is not null && CameraTrackInfo.LocalStation.Equals(localChainage);
		CurrentMode.InitializeTrack(track, localChainage);
		TrackToFollow = track;
		if (!unchanged) {
			CheckAndRaiseChainageChanged();
		}
	}

	internal void SetTarget(double localChainage)
	{
		var ti = CurrentMode.TrackInfo;
		// Taken before MoveToLocal, for the same reason as in EnableTrackCamera.
		var unchanged = ti is not null && ti.LocalStation.Equals(localChainage);
		CurrentMode.MoveToLocal(localChainage);
		if (!unchanged) {
			CheckAndRaiseChainageChanged();
		}
	}

	internal void SetTarget(ILocalTrackProjectionResult projection)
	{
		CurrentMode.MoveToPoint(projection);
		// Always raises, because a projected point may move the camera even at an unchanged
		// chainage.
		CheckAndRaiseChainageChanged();
	}

	internal void SetDistanceToTarget(double distance)
	{
		if (PointPickingMode) {
			return; // ignore when picking
		}
		CurrentMode.SetDistanceToTarget(distance);
	}
	
	internal void SetTrainDriverCameraHeight(double cameraHeight)
	{
		_trainDriverMode.HeightAboveRail = cameraHeight;
	}

	private void CheckAndRaiseChainageChanged()
	{
		var trackInfo = CameraTrackInfo;
		if (trackInfo is null) { return; }

		// Birds-eye view reports the camera's Up vector and every other mode reports the looking
		// direction, the same choice RaiseCameraChanged makes.
		var upwards = ProjectionMode == CameraProjectionMode.OrthographicBirdsView
			? CurrentMode.CameraParameters.Up
			: CurrentMode.CameraParameters.LookingDirection;

		CameraChainageChanged?.Invoke(this,
			new CameraChainageChangedEventArgs(trackInfo,
				CurrentMode.CameraParameters.Eye, CurrentMode.CameraParameters.Target, upwards));
		// CameraChanged always follows the chainage event, so listeners of both see the chainage
		// first.
		RaiseCameraChanged();
	}

	internal void RaiseCameraChanged()
	{
		var up = ProjectionMode == CameraProjectionMode.OrthographicBirdsView
			? CurrentMode.CameraParameters.Up
			: CurrentMode.CameraParameters.LookingDirection;

		CameraChanged?.Invoke(this, new CameraChangedEventArgs(
				CurrentMode.CameraParameters.Eye,
				CurrentMode.CameraParameters.Target,
				up
			));
	}

	/// <summary>
	/// Applies all necessary viewmatrix calculations
	/// </summary>
	internal void ApplyAbsoluteCameraTransform(OpenGL gl, Brimeto.Sde.Camera sdeCamera)
	{
		var env = gl.RenderContextProvider;
		var width = env.Width;
		var height = env.Height;
		// The projection matrix is rebuilt only when the mode asks for it or the render size
		// differs from the cached size; the model-view matrix is set on every call.
		if (CurrentMode.NeedProjectionMatrixUpdate || width != _renderWidth || height != _renderHeight) {

			var aspectRatio = width / (double) height;
			_renderWidth = width;
			_renderHeight = height;
			CurrentMode.SetProjectionMatrix(gl, sdeCamera, aspectRatio);
		}
		CurrentMode.CameraParameters.SetAbsoluteModelViewMatrix(gl, sdeCamera);
	}

	/// <summary>
	/// After this method is called <see cref="CameraParameters.Eye"/> will be Point3D.Zero
	/// </summary>
	internal void ChangeToRelativeCameraTransform(OpenGL gl, out Point3D cameraOffset)
	{
		// Draw expects this offset, since it subtracts it from every world position it draws.
		cameraOffset = CurrentMode.CameraParameters.ChangeToRelativeCameraTransform(gl);
	}
}
