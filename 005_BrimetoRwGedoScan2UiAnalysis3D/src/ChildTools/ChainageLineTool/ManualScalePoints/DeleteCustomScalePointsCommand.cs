/*
 * Removes the selected scale points from the mode's list and then has the mode refresh.
 */
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;

internal class DeleteCustomScalePointsCommand : CommandBase
{
    private readonly ManualScalePointsMode _vm;

    public DeleteCustomScalePointsCommand(ManualScalePointsMode vm)
    {
        _vm = vm;
        ListenOn(vm, v => v.SelectedScalePoints);
    }

    /// <summary>
    /// Enabled only when at least one scale point is selected; null counts as none.
    /// </summary>
    public override bool CanExecute(object parameter)
    {
        var scalePoints = _vm.SelectedScalePoints;
        return scalePoints is { Length: > 0 };
    }

    protected override void DoExecute(object parameter)
    {
        var items = _vm.ScalePoints;
        var points = _vm.SelectedScalePoints;
        if (points is null)
        {
            return;
        }
        foreach (var point in points)
        {
            items.Remove(point);
        }

        // Runs once after all removals, so the mode recomputes from the final list.
        _vm.UpdateAfterCollectionChanged();
    }
}
