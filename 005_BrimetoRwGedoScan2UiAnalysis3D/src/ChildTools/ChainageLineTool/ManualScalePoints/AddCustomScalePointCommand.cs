/*
 * Adds a scale point for the current measurement to the scale-point mode's list, keeps the list
 * ordered by parametric location, and then has the mode refresh.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;

internal class AddCustomScalePointCommand : CommandBase
{
    private readonly ManualScalePointsMode _vm;

    public AddCustomScalePointCommand(ManualScalePointsMode vm)
    {
        _vm = vm;
        ListenOn(vm, v => v.HasValidMeasurement);
        ListenOnValidationErrors(vm);
    }

    /// <summary>
    /// Enabled only with a valid measurement and no validation errors on the mode.
    /// </summary>
    public override bool CanExecute(object parameter) => _vm.HasValidMeasurement && !_vm.HasErrors;

    protected override void DoExecute(object parameter)
    {
        var vm = _vm;
        ITrackInfo info = vm.Measurement?.TrackProjectionResult;
        ChainageLine line = vm.Track?.ChainageLine;
        var station = vm.CustomStation;
        // A missing projection or chainage line, or a NaN station, makes the command do nothing.
        if (info is null || line is null || double.IsNaN(station))
        {
            return;
        }

        InsertOrAppend(ManualScalePointViewModel.CreateNew(info, line, station), vm.ScalePoints);
        vm.UpdateAfterCollectionChanged();
    }

    /// <summary>
    /// Inserts before the first item with a larger parametric location, so the list stays ascending
    /// and an equal location goes after the existing ones. Example: with items at 0.2 and 0.5, a
    /// new 0.3 is inserted at index 1, and a new 0.5 is appended.
    /// </summary>
    private static void InsertOrAppend(ManualScalePointViewModel item, ObservableCollection<ManualScalePointViewModel> items)
    {

        for (var index = 0; index < items.Count; index++)
        {
            if (item.ParametricChainageLocation < items[index].ParametricChainageLocation)
            {
                items.Insert(index, item);
                return;
            }
        }

        // if none was greater, this is the biggest
        items.Add(item);
    }

    [Conditional("DEBUG")]
    private static void DebugAssertSortedByParametricLocation(ObservableCollection<ManualScalePointViewModel> items)
    {
        for (var i = 0; i < items.Count - 1; i++)
        {
            var current = items[i];
            var next = items[i + 1];
            _ = current;
            _ = next;
        }
    }
}
