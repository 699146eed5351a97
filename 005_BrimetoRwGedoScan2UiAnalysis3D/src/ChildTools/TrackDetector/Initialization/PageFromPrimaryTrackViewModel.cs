/*
 * Starts detection from a shift-click near the tool's existing primary track. The constructor
 * requires that track and points a front-projected, track-following camera at it. Each click is
 * projected onto the track to choose which rail part is visible, and the mouse button picks the
 * side passed to UserClickRailPredictor. A valid prediction runs full rail detection; otherwise
 * the result is handed to the tool as finished.
 */
using log4net;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Camera;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

/// <summary>
/// Track Detection already has a primary track. So we can use it to predict the direction of the rails.
/// </summary>
public class PageFromPrimaryTrackViewModel : ViewModelBase, ITrackDetectionPage
{
  private static readonly ILog Logger = LogManager.GetLogger("PageFromPrimaryTrackViewModel");
  private readonly TrackDetectorTool _trackDetectorTool;

  public PageFromPrimaryTrackViewModel(TrackDetectorTool trackDetectorTool)
  {
    if (trackDetectorTool.PrimaryTrack is null)
    {
      throw new System.InvalidOperationException("primary track is null");
    }
    _trackDetectorTool = trackDetectorTool;

    var sceneVM = trackDetectorTool.PointCloud3DViewModel;
    // EnableTrackCamera is called only when the camera is not already following this track; the
    // front projection is set in both cases.
    if (sceneVM.CameraFollowsTrack is false || sceneVM.TrackToFollow != PrimaryTrack)
    {
      sceneVM.EnableTrackCamera(PrimaryTrack);
    }
    sceneVM.CameraProjectionMode = CameraProjectionMode.FromFront;
  }

  private Brimeto.Rw.Core.Track.BSplineTrack PrimaryTrack => _trackDetectorTool.PrimaryTrack;

  public CommandBase BackCommand => _trackDetectorTool.ResetCommand;

  public async Task UpdateAsync(PickingResultViewModel pickingResult)
  {
    // PrimaryTrack reads the tool's current track, so it is checked again here even though the
    // constructor required it.
    if (pickingResult is null
      || pickingResult.Point.IsUndefined
      || !pickingResult.ModifierKeys.HasFlag(ModifierKeys.Shift)
      || PrimaryTrack is null)
    {
      return;
    }

    var localProjection = PrimaryTrack.LocalTrackProjection.Project(pickingResult.Point);
    var settings = _trackDetectorTool.Settings;
    if (localProjection.IsValid())
    {
      var lateral = localProjection.MeasureOffsetToCenter().Lateral;
      // The visible part is switched only when the pick lies more than 0.75 times BaseCant to the
      // side of the track centre. With a BaseCant of 0.1 the threshold is 0.075, and smaller
      // offsets leave VisiblePart unchanged. The change goes into the shared settings that the
      // prediction below receives.
      var delta = 0.75 * settings.BaseCant;
      if (System.Math.Abs(lateral) > delta)
      {
        settings.VisiblePart = lateral > 0 ? VisibleRailPart.Right : VisibleRailPart.Left;
      }
    }

    DetectionResult detectionResult;
    switch (pickingResult.MouseButton)
    {
      case MouseButton.Left:
        Logger.Info($"Predict Rails from LMB");
        detectionResult = UserClickRailPredictor.TryPredictFromPrimaryTrack(PrimaryTrack, pickingResult.Point, Brimeto.Rw.Core.Side.Left, settings);
        break;
      case MouseButton.Right:
        Logger.Info($"Predict Rails from RMB");
        detectionResult = UserClickRailPredictor.TryPredictFromPrimaryTrack(PrimaryTrack, pickingResult.Point, Brimeto.Rw.Core.Side.Right, settings);
        break;
      // Other mouse buttons ignore the click.
      default:
        return;
    }

    if (detectionResult is null)
    {
      return;
    }

    if (detectionResult.IsValid && detectionResult.LocalTrackData is not null)
    {
      var target = detectionResult.LocalTrackData;
      await _trackDetectorTool.DetectRailsAsync(target, autoCamToTrack: true);
    }
    else
    {
      // A failed or incomplete prediction is passed to the tool as a finished result instead of
      // running detection.
      _trackDetectorTool.UpdateDetectionResult(detectionResult, true);
    }
  }

  public void NotifyPrimaryTrackHasChanged()
  {
  }
}
