/*
 * Centers the view on one point of the selected left/right point pair for one scanner device. If
 * that device hasn't completed detection for that point yet, it then tries to auto-detect a
 * checkerboard target there. The point and device arrive as a PickPointCommandContext parameter.
 * The statistics list is marked busy for the duration.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;

/// <summary>
/// Parameter for FocusOrPickPointCommand: a point number matched against the selected pair and a
/// device ID looked up in the pair's DeviceData.
/// </summary>
public readonly struct PickPointCommandContext(string ptNo, int deviceId)
{
    public readonly string PtNo = ptNo;
    public readonly int DeviceId = deviceId;
}

public class FocusOrPickPointCommand : AsyncCommandBase
{
    private readonly ImuPointSelectionDialogViewModel _dialogViewModel;
    private readonly ScannerCalibrationCheckViewModel _scannerCheck;

    public FocusOrPickPointCommand(ImuPointSelectionDialogViewModel? dialogViewModel)
    {
        _dialogViewModel = dialogViewModel ?? throw new ArgumentNullException(nameof(dialogViewModel));
        _scannerCheck = dialogViewModel.ScannerCalibrationCheck ?? throw new ArgumentException("ScannerCalibrationCheck");
    }

    public bool ViewModelIsBusy
    {
        get => _dialogViewModel.PointStatisticsList.IsBusy;
        set => _dialogViewModel.PointStatisticsList.IsBusy = value;
    }

    public override bool CanExecute(object? parameter)
    {
        return !IsBusy;
    }

    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        if (parameter is not PickPointCommandContext context)
            throw new ArgumentNullException(nameof(parameter));

        var ptNo = context.PtNo;
        var deviceId = context.DeviceId;

        var pair = _scannerCheck.SelectedPointPair;
        // Any point number other than PointL's id selects PointR, including one that matches
        // neither point.
        var isPoint1 = pair.PointL.PointId == ptNo;
        var point = isPoint1 ? pair.PointL : pair.PointR;

        // The finally block clears the busy flag on the early return and on exceptions from
        // centering or detection.
        ViewModelIsBusy = true;
        try
        {
            Logger.InfoFormat("Center camera on '{0}' at {1:F3}m for device #{2}", point.PointId, point.TrackProjection.InternalStation, deviceId);
            await _scannerCheck.CenterOnPointForDeviceAsync(point, deviceId);

            // Completion flags are per device and per side of the pair: IsComplete1 for PointL,
            // IsComplete2 for PointR. Centering has already run even when detection is then
            // skipped.
            var data = Array.Find(pair.DeviceData, f => f.DeviceId == deviceId)!;

            // abort if we detected already
            if (isPoint1 ? data.IsComplete1 : data.IsComplete2)
                return;

            Logger.InfoFormat("Trying to auto-detect checkerboard at {0}", point.LocalCoordinate);
            await _scannerCheck.TryDetectCheckerBoardAsync(pair, deviceId, isPoint1, point.LocalCoordinate, true);
        }
        finally
        {
            ViewModelIsBusy = false;
        }
    }
}
