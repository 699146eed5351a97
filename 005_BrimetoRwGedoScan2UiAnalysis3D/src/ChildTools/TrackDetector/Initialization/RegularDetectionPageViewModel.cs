/*
 * Starts detection from a shift-click near the tool's estimated track. The left or right mouse
 * button selects the side for UserClickRailPredictor.TryPredictFromEstimated. A prediction without
 * an issue is run through the tool's rail detection, and the camera stays where it is. Clicks
 * without Shift, clicks when there is no estimated track, clicks with other buttons, and failed
 * predictions do nothing.
 */
using log4net;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

public class RegularDetectionPageViewModel : ViewModelBase, ITrackDetectionPage
{
  private static readonly ILog Logger = LogManager.GetLogger("RegularDetectionPageViewModel");
  private readonly TrackDetectorTool _trackDetectorTool;

  public RegularDetectionPageViewModel(TrackDetectorTool trackDetectorTool)
  {
    _trackDetectorTool = trackDetectorTool;
  }

  private BSplineTrack EstimatedTrack => _trackDetectorTool.EstimatedTrack;

  public CommandBase ResetCommand => _trackDetectorTool.ResetCommand;

  public async Task UpdateAsync(PickingResultViewModel pickingResult)
  {
    if (pickingResult is null || !pickingResult.ModifierKeys.HasFlag(ModifierKeys.Shift))
    {
      return;
    }

    var estimatedTrack = EstimatedTrack;
    if (estimatedTrack is null)
    {
      return;
    }

    // Stays null for buttons other than left and right, and the check below then skips it.
    Brimeto.Rw.GedoScan2.Core.RailDetection.DetectionResult detectionResult = null;

    if (pickingResult.MouseButton == MouseButton.Left)
    {
      Logger.Info($"Predict Rails from LMB");
      detectionResult = UserClickRailPredictor.TryPredictFromEstimated(estimatedTrack, pickingResult.Point, Brimeto.Rw.Core.Side.Left);
    }
    else if (pickingResult.MouseButton == MouseButton.Right)
    {
      Logger.Info($"Predict Rails from RMB");
      detectionResult = UserClickRailPredictor.TryPredictFromEstimated(estimatedTrack, pickingResult.Point, Brimeto.Rw.Core.Side.Right);
    }

    // Unlike the primary-track page, a prediction with an issue is dropped without being reported
    // to the tool.
    if (detectionResult is not null && detectionResult.Issue == Brimeto.Rw.GedoScan2.Core.RailDetection.TrackDetectionIssue.None)
    {
      var track = detectionResult.LocalTrackData;
      await _trackDetectorTool.DetectRailsAsync(track, autoCamToTrack: false);
    }
  }

  public void NotifyPrimaryTrackHasChanged()
  {
  }
}
