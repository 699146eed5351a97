/*
 * Computes a dynamic clearance envelope from vehicle parameters for the tool's current track and
 * selected static profile, then stores it as the tool's selected dynamic profile. The command
 * stays disabled without the licence feature, a parameter of the right type, a track, or a
 * non-empty profile, and it re-checks whenever the track or the profile changes. Execution logs
 * the point selection strategy for every profile point. It then runs the calculation between the
 * started and completed events, so the completed event fires on success, cancellation or error
 * alike.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Commands;

public class LoadNorraviaDynamicClearanceCommand : AsyncCommandBase
{
    private readonly ClearanceProfileSelectionViewModel _tool;

    public LoadNorraviaDynamicClearanceCommand(ClearanceProfileSelectionViewModel tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));
        // The chained listeners make CanExecute run again whenever either property changes.
        this.ListenOn(tool, vm => vm.CurrentTrack)
            .ListenOn(tool, vm => vm.SelectedClearanceProfile);
    }

    public IClearanceProfileSelectionContext Context => _tool.Context;

    public override bool CanExecute(object parameter)
    {
        if (!AppArmor.Check(207u)) return false;
        return parameter is NorraviaDynamicClearanceParameters && _tool.CurrentTrack != null &&
               _tool.SelectedClearanceProfile != null && !(_tool.SelectedClearanceProfile is EmptyClearanceProfile);
    }

    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        var dynamicParameters = (NorraviaDynamicClearanceParameters)parameter;

        var track = _tool.CurrentTrack;
        var clearance = _tool.SelectedClearanceProfile;

        // These are checked again here because the track or the selection may have changed since
        // CanExecute ran.
        if (dynamicParameters == null || track == null || clearance == null || 
                    clearance is EmptyClearanceProfile) return;

        IPointSelectionStrategyFactory selectionFactory =
                   NorraviaDynamicClearanceProfile2.GetPointSelectionStrategyFactory(clearance);

        
        // One strategy is created per profile point, used only to log its type name.
        for (int i = 0; i < clearance.Points.Length; i++)
        {
            IPointSelectionStrategy strategy = selectionFactory.Create(i);
            Logger.InfoFormat(" selection strategy[{0}] = {1}", i, strategy.GetType().Name);
        }

        _tool.RaiseDynamicClearanceCalculationStarted(this);
        try
        {
            var dynamicClearance = await Context.CreateNorraviaDynamicClearanceAsync(
                                               dynamicParameters, clearance, track, ct);
            // If the token was cancelled by the time the calculation returns, the result is
            // dropped and the selected dynamic profile stays as it was.
            if (ct.IsCancellationRequested) return;

            _tool.SelectedDynamicClearanceProfile = dynamicClearance;
        }
        catch (OperationCanceledException) { }
        finally
        {
            _tool.RaiseDynamicClearanceCalculationCompleted(this);
        }
    }
}
