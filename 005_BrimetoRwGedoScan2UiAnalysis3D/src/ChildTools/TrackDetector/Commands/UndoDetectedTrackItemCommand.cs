/*
 * Undoes the most recent track detection step by removing the last result from TrackData. If no
 * results remain, the tool is reset. Otherwise the next target point is predicted from the
 * remaining results, and rails are detected there on a background thread before the new result is
 * handed back to the tool. The command is enabled only while TrackData has items, and it re-checks
 * this whenever the count changes.
 */
using System.Collections.ObjectModel;

using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands;

public class UndoDetectedTrackItemCommand : AsyncCommandBase
{
    private readonly TrackPredictor _predictor;

    public UndoDetectedTrackItemCommand(TrackDetectorTool trackDetectorTool)
    {
        TrackDetectorTool = trackDetectorTool;
        ListenOn(trackDetectorTool.TrackData, vm => vm.Count);
        // The predictor is built once from the settings held at construction, so later changes to
        // Settings do not reach it.
        _predictor = new TrackPredictor(trackDetectorTool.Settings);
    }

    private TrackDetectorTool TrackDetectorTool { get; }

    private ObservableCollection<DetectionResult> TrackData => TrackDetectorTool.TrackData;

    private PointCloud3DViewModel PointCloud3DViewModel => TrackDetectorTool.PointCloud3DViewModel;

    public override bool CanExecute(object parameter) { return TrackData.Count > 0; }

    protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
    {
        TrackData.RemoveAt(TrackData.Count - 1);
        if (TrackData.Count == 0)
        {
            TrackDetectorTool.Reset();
        }
        else
        {
            await FindRailsAsync(ct);
        }
    }

    private async Task FindRailsAsync(CancellationToken ct)
    {
        // IsBusy stays true across the wait, the prediction and the detection. The finally block
        // clears it even if any of these throws or is cancelled.
        TrackDetectorTool.IsBusy = true;

        try
        {
            // Waits for the viewer's OpenGL rendering threads, with a limit of 2000, before
            // prediction and detection start.
            await PointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(2000);
            var target = _predictor.PredictPoint(TrackData);

            // The token only stops the background task from starting, because the detection call
            // itself is not given it.
            var result = await Task.Run(() => FindRails(target), ct);

            TrackDetectorTool.UpdateDetectionResult(result, true);
        }
        finally
        {
            TrackDetectorTool.IsBusy = false;
        }
    }

    private DetectionResult FindRails(LocalTrackData target)
    {
        // A fresh detector is taken for every detection and disposed as soon as it returns.
        using var detector = TrackDetectorTool.GetDetector();
        return detector.DetectRailsAt(target, false);
    }
}
