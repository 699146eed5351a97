/*
 * Runs the free-pick page: the user clicks two points in the free camera view, and once their
 * horizontal distance lies between MinDistance and MaxDistance a straight track seed is built
 * between them and rail detection starts. UpdateAsync moves the pick pair along and sets Status on
 * each click. Draw marks the current pick while a pick is pending or rejected. CreateTrackData
 * turns the accepted pair into LocalTrackData for the tool. After TwoValidPoints is reached,
 * further picks are ignored.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Camera;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using SharpGL;
using SharpGL.Enumerations;
using System.Threading.Tasks;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

public class PageFreeViewModel : ViewModelBase, ITrackDetectionPage, IOpenGlObject
{
  public enum FreeTrackDetectionState
  {
    NoPoints, OnePoint, TwoValidPoints, TooClose, TooFarApart
  }
  /// <summary>
  /// Bounds for the horizontal distance between the two picks, in point-coordinate units; a
  /// distance of exactly 5.0 still counts as valid.
  /// </summary>
  public const double MinDistance = 0.2;
  public const double MaxDistance = 5.0;
  private Brimeto.Rw.Core.VectorMath.Point3D _lastPick;
  private Brimeto.Rw.Core.VectorMath.Point3D _currentPick;
  private double _distance2D;
  private FreeTrackDetectionState _status;

  private readonly TrackDetectorTool _trackDetectorTool;
  public PageFreeViewModel(TrackDetectorTool trackDetectorTool)
  {
    _trackDetectorTool = trackDetectorTool;
    // Picks are made in the free camera, which is enabled as soon as the page is created.
    trackDetectorTool.PointCloud3DViewModel.EnableFreeCamera();

    CurrentPick = Point3D.Undefined;
    LastPick = Point3D.Undefined;
  }

  public Point3D LastPick
  {
    get => _lastPick;
    set
    {
      if (_lastPick != value)
      {
        _lastPick = value;
        OnPropertyChanged(nameof(LastPick));
      }
    }
  }

  public Point3D CurrentPick
  {
    get => _currentPick;
    set
    {
      if (_currentPick != value)
      {
        _currentPick = value;
        OnPropertyChanged(nameof(CurrentPick));
      }
    }
  }

  public double Distance2D
  {
    get => _distance2D;
    set
    {
      _distance2D = value;
      OnPropertyChanged(nameof(Distance2D));
    }
  }

  public FreeTrackDetectionState Status
  {
    get => _status;
    set
    {
      if (_status != value)
      {
        _status = value;
        OnPropertyChanged(nameof(Status));
        // IsDistanceInvalid is derived from Status, so its change is raised together with it.
        OnPropertyChanged(nameof(IsDistanceInvalid));
      }
    }
  }
  public bool IsDistanceInvalid => Status is FreeTrackDetectionState.TooClose or FreeTrackDetectionState.TooFarApart;

  public CommandBase BackCommand => _trackDetectorTool.ResetCommand;

  public async Task UpdateAsync(PickingResultViewModel pickingResult)
  {
    if (Status == FreeTrackDetectionState.TwoValidPoints)
    {
      return;
    }

    var pick = pickingResult.Point;
    if (pick.IsUndefined)
    {
      return;
    }

    // A defined LastPick means the previous click completed a pair that was rejected as too close
    // or too far, so this click starts a fresh pair as the first point.
    if (LastPick.IsUndefined is false)
    {
      LastPick = Point3D.Undefined;
      CurrentPick = pick;
    }
    else
    {
      // On the very first click CurrentPick is still undefined, so LastPick stays undefined and
      // Status becomes OnePoint.
      LastPick = CurrentPick;
      CurrentPick = pick;
    }

    if (LastPick.IsUndefined)
    {
      Status = FreeTrackDetectionState.OnePoint;
    }
    else
    {
      // Example: LastPick (0,0,0) and pick (3,4,10) give 5.0, which is not above MaxDistance, so
      // the pair is accepted; Z is ignored.
      Distance2D = PointDistance2D(LastPick, pick);
      if (Distance2D < MinDistance)
      {
        Status = FreeTrackDetectionState.TooClose;
      }
      else if (Distance2D > MaxDistance)
      {
        Status = FreeTrackDetectionState.TooFarApart;
      }
      else
      {
        // Status is set before detection is awaited, so picks arriving during detection already
        // return early.
        Status = FreeTrackDetectionState.TwoValidPoints;
        var target = CreateTrackData(LastPick, pick);
        await DetectRailsAndSwitchCamAsync(target);
      }
    }
  }

  public void Draw(OpenGL gl, Point3D cameraOffset)
  {
    switch (Status)
    {
      case FreeTrackDetectionState.NoPoints:
      case FreeTrackDetectionState.TwoValidPoints:
        return;
    }

    var pos = CurrentPick;
    if (pos.IsUndefined)
    {
      return;
    }
    pos -= cameraOffset;
    gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);

    var color = System.Windows.SystemColors.InfoColor;
    gl.Color(color.R, color.G, color.B);

    // A cross with arms 0.05 along each axis, then a 20-segment circle of radius 1 in the
    // horizontal plane around the pick.
    gl.Begin(BeginMode.Lines);
    gl.Vertex(pos.X - 0.05, pos.Y, pos.Z);
    gl.Vertex(pos.X + 0.05, pos.Y, pos.Z);
    gl.Vertex(pos.X, pos.Y - 0.05, pos.Z);
    gl.Vertex(pos.X, pos.Y + 0.05, pos.Z);
    gl.Vertex(pos.X, pos.Y, pos.Z - 0.05);
    gl.Vertex(pos.X, pos.Y, pos.Z + 0.05);
    gl.End();
    gl.Begin(BeginMode.LineLoop);
    for (var i = 0; i < 20; i++)
    {
      var ang = i * 2 * System.Math.PI / 20;
      gl.Vertex(
        pos.X + System.Math.Sin(ang),
        pos.Y + System.Math.Cos(ang),
        pos.Z
      );
    }
    gl.End();
  }

  private static double PointDistance2D(Point3D a, Point3D b)
  {
    if (a.IsUndefined || b.IsUndefined)
    {
      // UpdateAsync only calls this after checking both points, so the NaN branch is not reached
      // from there.
      return double.NaN;
    }

    var dx = a.X - b.X;
    var dy = a.Y - b.Y;
    return System.Math.Sqrt(dx * dx + dy * dy);
  }

  private LocalTrackData CreateTrackData(Point3D a, Point3D b)
  {
    var gauge = _trackDetectorTool.Settings.ReferenceGauge;
    var cant = _trackDetectorTool.Settings.BaseCant;
    // The direction is flattened to the horizontal plane, so any height difference between the
    // picks is ignored.
    var dir = new Vector3D(a, b);
    dir = new Vector3D(dir.X, dir.Y, 0.0);
    var cs = new CoordinateSystem3D(dir);
    // The track centre lies half a gauge from the first pick along Axis1; with a gauge of 1.4 it
    // is 0.7 from a.
    var mid = a + gauge / 2 * cs.Axis1;
    return new LocalTrackData(0, cs, mid, gauge, cant);
  }
  private async Task DetectRailsAndSwitchCamAsync(LocalTrackData target)
  {
    await _trackDetectorTool.DetectRailsAsync(target, autoCamToTrack: true);
    // The front projection is applied only if detection left the camera following the track.
    if (_trackDetectorTool.PointCloud3DViewModel.CameraFollowsTrack)
    {
      _trackDetectorTool.PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.FromFront;
    }
  }

  public void NotifyPrimaryTrackHasChanged()
  {
  }
}
