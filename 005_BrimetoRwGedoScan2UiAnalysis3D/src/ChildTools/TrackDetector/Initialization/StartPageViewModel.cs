/*
 * Start page that only exposes the tool's start command; picks in the viewer have no effect on it.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System.Threading.Tasks;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

public class StartPageViewModel : ViewModelBase, ITrackDetectionPage
{
  public StartPageViewModel(TrackDetectorTool trackDetectorTool)
  {
    StartDetectionCommand = trackDetectorTool.StartDetectionCommand;
  }

  public CommandBase StartDetectionCommand { get; }

  /// <summary>
  /// Returns an already completed task, so callers that await picks continue at once.
  /// </summary>
  public Task UpdateAsync(PickingResultViewModel pickingResult) => Task.CompletedTask;

  public void NotifyPrimaryTrackHasChanged()
  {
  }
}
