/*
 * Closes the point-selection dialog with a positive result once the statistics list is acceptable.
 * If any active point has a Helmert block value beyond its threshold, it asks for confirmation
 * first.
 */
using System.Windows;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;

public sealed class StartImuSynchronizationCommand : CommandBase
{
    private readonly ImuPointSelectionDialogViewModel _vm;

    public StartImuSynchronizationCommand(ImuPointSelectionDialogViewModel? vm)
    {
        _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        ListenOn(vm.PointStatisticsList, l => l.IsAcceptable);
    }

    private IEnumerable<PointStatistics> Points => _vm.PointStatisticsList.StatisticsList;

    public override bool CanExecute(object? parameter)
    {
        return _vm.PointStatisticsList.IsAcceptable;
    }

    protected override void DoExecute(object? parameter)
    {
        // A Window is required because the result is returned by setting its DialogResult.
        if (parameter is not Window window)
            throw new ApplicationException(parameter?.ToString());

        var badPoints = Points.Where(BadPointsFilter).ToArray();
        if (badPoints.Any())
        {
            var title = Localizer.Get("Common", "Warning");
            var warning = Localizer.Get("ImuPointSynchronizationDialog", "IgnoreWarningsOnSyncPointsQuestion");
            // Any answer other than Yes leaves the dialog open with no result set.
            if (Dialogs.Show(warning, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
        }

        window.DialogResult = true;
    }

    /// <summary>
    /// Inactive points and points without HelmertBlockInfo never count as bad.
    /// </summary>
    private static bool BadPointsFilter(PointStatistics p)
    {
        return p.IsActivated &&
               p.HelmertBlockInfo is { AnyBeyondThreshold: true };
    }
}
