/*
 * Runs the clearance collision test between the reference track and the compared track over the
 * selected station range. Results replace the tool's collision list and are announced to listeners
 * with the configured display colour. `CanExecute` is re-evaluated when either profile selection,
 * the polygon error flag, the reference track or the station range validation changes. Status and
 * progress are written back to the tool while the test runs. They are always reset when the run
 * ends, even on failure or cancellation.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool.Commands;

using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using Rw.Core.ClearanceProfiles;
using Rw.Core.ClearanceProfiles.Dynamic;
using GedoScan2.Core;
using GedoScan2.Core.TrainCollisionTest;
using Ui.Core;
using Ui.Core.License;
using Ui.Core.Settings;
using Wpf.Core.Commands;
using Wpf.Core.Localization;

/// <summary>
/// Main calculation command
/// </summary>
internal class RunTrainCollisionTestCommand : AsyncCommandBase
{
    private readonly TrainCollisionTestTool _tool;

    /// <summary>
    /// Sampling step between the start and end stations, passed unchanged to `TrainCollisionTest`.
    /// </summary>
    private const double StepSize = 0.2;

    public RunTrainCollisionTestCommand(TrainCollisionTestTool tool)
    {
        _tool = tool;
        ListenOn(tool.ReferenceTrackClearanceSelection, vm => vm.SelectedClearanceProfile);
        ListenOn(tool.ComparedTrackClearanceSelection, vm => vm.SelectedClearanceProfile);
        ListenOn(tool, vm => vm.PolygonError);
        ListenOn(tool, vm => vm.ReferenceTrack);
        ListenOn(tool, vm => vm.ComparedTrack);
        ListenOnValidationErrors(tool.StationRange);
    }

    private int Progress
    {
        set => _tool.Progress = value;
    }

    private CollisionStatus Status
    {
        set => _tool.Status = value;
    }

    private IClearanceProfile? FirstClearanceProfile =>
        _tool.ReferenceTrackClearanceSelection.SelectedClearanceProfile;

    private IClearanceProfile? SecondClearanceProfile =>
        _tool.ComparedTrackClearanceSelection.SelectedClearanceProfile;

    private IDynamicClearanceProfile? FirstDynamicClearanceProfile =>
        _tool.ReferenceTrackClearanceSelection.SelectedDynamicClearanceProfile;

    private IDynamicClearanceProfile? SecondDynamicClearanceProfile =>
        _tool.ComparedTrackClearanceSelection.SelectedDynamicClearanceProfile;

    private ObservableCollection<GedoScan2.Core.TrainCollisionTest.TrainCollisionTestResultItem> TrainCollisions =>
        _tool.TrainCollisions;

    public override bool CanExecute(object parameter)
    {
        if (!AppArmor.Check(202u) || _tool.StationRange.HasErrors)
            return false;
        // Both tracks and both static profile selections must be set, the station range must be
        // valid and the polygon must have no error. The dynamic profiles are optional.
        return FirstClearanceProfile != null && SecondClearanceProfile != null &&
               _tool.ReferenceTrack != null && _tool.ComparedTrack != null &&
               _tool.StationRange.IsValid && !_tool.PolygonError;
    }

    protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();
        Status = CollisionStatus.Processing;
        Progress = 0;
        try
        {
            await RunCollisionTestAsync(sw, ct);
            sw.Stop();
        }
        finally
        {
            // This runs even when the test throws. It logs the elapsed time, sets status back to
            // `Waiting` and sets progress to -1.
            Logger.InfoFormat("Collision Test Done after {0}", sw.Elapsed);
            Status = CollisionStatus.Waiting;
            Progress = -1;
        }
    }

    private async Task RunCollisionTestAsync(Stopwatch sw, CancellationToken ct)
    {
        Logger.Info("Start collision test...");
        // Clearing first means a new run replaces earlier results. A cancelled run leaves the list
        // empty.
        TrainCollisions.Clear();
        var start = _tool.StationRange.StartInfo.InternalStation;
        var end = _tool.StationRange.EndInfo.InternalStation;

        Status = CollisionStatus.Working;

        // `Progress<int>` posts each report to the synchronization context captured when it is
        // built. The tool's `Progress` property is therefore updated on that context rather than
        // on the worker.
        IProgress<int> progress = new Progress<int>(i => Progress = i);
        // When a dynamic profile is selected it takes precedence over the static one for that
        // track.
        var firstProfile = FirstDynamicClearanceProfile ?? (IClearanceProfile?)FirstClearanceProfile;
        var secondProfile = SecondDynamicClearanceProfile ?? (IClearanceProfile?)SecondClearanceProfile;

        var collisionTest = new TrainCollisionTest(_tool.ReferenceTrack!,
            _tool.ComparedTrack!.Track, start, end, StepSize, firstProfile!, secondProfile!);
        var results = await collisionTest.RunCollisionTestAsync(progress, ct);

        // On cancellation the results are discarded. No event is raised and no items are added.
        if (ct.IsCancellationRequested)
        {
            Logger.WarnFormat("Cancellation Requested after {0}", sw.Elapsed);
            return;
        }

        var newCollisionCheckDisplayColor =
            BaseSettings<ColorSettings>.Instance.Analysis3DTrainCollisionColor;
        // The colour setting is converted to a WPF media colour, keeping its alpha.
        var argb =
            System.Windows.Media.Color.FromArgb(newCollisionCheckDisplayColor.A, newCollisionCheckDisplayColor.R,
                newCollisionCheckDisplayColor.G, newCollisionCheckDisplayColor.B);
        var changedEventArgs = TrainCollisionsChangedEventArgs.SetSingle(string.Empty, argb, results);
        // Listeners are told about the new collisions before the observable list is filled.
        _tool.RaiseTrainCollisionsChanged(changedEventArgs);
        Logger.Info($"Found [{results.Length}] collisions");

        foreach (var collisionTestResult in results)
            TrainCollisions.Add(collisionTestResult);
    }
}
