/*
 * Moves the point-selection dialog between its stages. The target is either a stage given as the
 * command parameter or one step forward or back from the current stage, in the direction fixed at
 * construction. CanExecute gates each target: point picking is always reachable, the
 * reference-point check and confirmation need at least two statistics rows, and the scanner
 * calibration check asks its own view model. ExecuteAsync prepares the target stage and tidies the
 * scanner calibration view when that is the stage being left. Only then does it write the stage
 * property.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;

public class ChangeStageCommand : AsyncCommandBase
{
    private readonly PointStatisticsListViewModel _viewModel;
    private readonly bool _advance;

    public ChangeStageCommand(PointStatisticsListViewModel? viewModel, bool advance)
    {
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        _advance = advance;
        // Both values read by CanExecute are listened on, so availability follows stage changes
        // and the number of statistics rows.
        ListenOn(viewModel, vm => vm.UserInterfaceStage);
        ListenOn(viewModel.StatisticsList, collection => collection.Count);
    }

    private ImuPointSelectionStage Stage
    {
        get => _viewModel.UserInterfaceStage;
        set => _viewModel.UserInterfaceStage = value;
    }

    private IReadOnlyList<PointStatistics> Points => _viewModel.StatisticsList;

    public override bool CanExecute(object? parameter)
    {
        var targetStage = GetTargetStage(parameter);
        var enoughPoints = Points.Count >= 2;

        // Any target outside the four named stages yields false. For example, Stage + 1 past the
        // last enum value lands here.
        return targetStage switch
        {
            ImuPointSelectionStage.PointPicking => true,
            ImuPointSelectionStage.RefPointCheck => enoughPoints,
            ImuPointSelectionStage.ConfirmSynchronization => enoughPoints,
            ImuPointSelectionStage.ScannerCalibrationCheck => _viewModel.ScannerCalibrationCheck.CanExecute(),
            _ => false
        };
    }

    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        var targetStage = GetTargetStage(parameter);
        switch (targetStage)
        {
            case ImuPointSelectionStage.RefPointCheck:
            case ImuPointSelectionStage.PointPicking:
                // no need to prepare anything
                break;
            case ImuPointSelectionStage.ConfirmSynchronization:
                await PrepareFinalStageAsync();
                break;
            case ImuPointSelectionStage.ScannerCalibrationCheck:
                await _viewModel.ScannerCalibrationCheck.InitializeFromPrimaryDevicePointSelectionAsync();
                break;
            default:
                throw new NotSupportedException(targetStage.ToString());
        }

        // Prepare previous view
        if (Stage == ImuPointSelectionStage.ScannerCalibrationCheck)
            _viewModel.ScannerCalibrationCheck.PrepareForOtherStage();

        // Change stage
        Stage = targetStage;
    }

    /// <summary>
    /// The parameter wins over direction. Only when no stage can be parsed from it do the current
    /// stage and _advance decide. From ScannerCalibrationCheck both directions jump instead of
    /// stepping by one.
    /// </summary>
    private ImuPointSelectionStage GetTargetStage(object? parameter)
    {
        // first by param
        if (TryParseParameter(parameter, out var stage))
            return stage;

        // If the current stage is ScannerCalibrationCheck, we need to return to RefPointCheck or advance to ConfirmSynchronization
        if (Stage == ImuPointSelectionStage.ScannerCalibrationCheck)
            return _advance ? ImuPointSelectionStage.ConfirmSynchronization : ImuPointSelectionStage.RefPointCheck;

        // else by target direction
        return _advance ? Stage + 1 : Stage - 1;
    }

    /// <summary>
    /// Accepts the enum value itself or any object whose ToString parses as a stage name, ignoring
    /// case. Enum.TryParse also accepts numeric text. A null parameter yields false.
    /// </summary>
    private static bool TryParseParameter(object? parameter, out ImuPointSelectionStage stage)
    {
        if (parameter is not ImuPointSelectionStage ips)
            return Enum.TryParse(parameter?.ToString(), ignoreCase: true, out stage);

        stage = ips;
        return true;
    }

    /// <summary>
    /// Turns off activated points that aren't enabled for the Helmert check, then reactivates a
    /// Helmert-valid substitute in each affected station group. validPoints is captured before
    /// deactivation, so it reflects the flags at entry. When nothing needs disabling, neither the
    /// points nor the statistics are touched.
    /// </summary>
    private async ValueTask PrepareFinalStageAsync()
    {
        // Points to be validated
        var validPoints = Points.Where(w => w.IsActivatedForHelmertCheck).ToArray();

        // deselect invalid points
        var toDisable = Points.Where(w => !w.IsActivatedForHelmertCheck && w.IsActivated).ToArray();
        if (toDisable.Length != 0)
        {
            Logger.Info("=====Prepare final stage=====");
            await _viewModel.DeactivatePointsAsync(toDisable);
            await EnableBestAlternativesAsync(toDisable, validPoints);

            // Update Statistics before moving to the next stage
            _viewModel.UpdateStatistics();
        }
    }

    /// <summary>
    /// Handles each station group that lost a point, in ascending index order. Within a group it
    /// tries Helmert-valid points from the smallest absolute lateral distance up and stops at the
    /// first one for which ActivatePointAsync returns true. Example: valid points at lateral -1.2
    /// and 0.8 are tried 0.8 first. A group without valid points gets no replacement.
    /// </summary>
    private async ValueTask EnableBestAlternativesAsync(IEnumerable<PointStatistics> disabledPoints, PointStatistics[] validPoints)
    {
        var stationGroupIndices = disabledPoints
            .Select(s => s.InternalStationGroupIndex)
            .Distinct()
            .OrderBy(o => o)
            .ToArray();

        foreach (var stationGroupIndex in stationGroupIndices)
        {
            var points = validPoints
                .Where(w => w.InternalStationGroupIndex == stationGroupIndex)
                .OrderBy(o => Math.Abs(o.TrackMeasuredLateral));

            foreach (var point in points)
                if (await _viewModel.ActivatePointAsync(point))
                    break;
        }
    }
}
