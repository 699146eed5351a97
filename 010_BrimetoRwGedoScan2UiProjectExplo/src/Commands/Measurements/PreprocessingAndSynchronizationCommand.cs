/*
 * Runs preprocessing followed by synchronization for one measurement. DoExecute first lets the
 * user decide what happens to existing data, which may abort the run or supply the node to use,
 * then shows the combined settings dialog. After confirmation it refuses while scans are in use,
 * writes pause regions, clears old results, and queues a preprocessing job that carries
 * synchronization as its follow-up. The constructor's listeners re-raise CanExecute when the
 * license, the background job or the raw data changes.
 */
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.PrepAndSync;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using System;
using System.Linq;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;

public class PreprocessingAndSynchronizationCommand : CommandBase
{
    private readonly MeasurementNodeViewModel _measurementNode;

    public PreprocessingAndSynchronizationCommand(MeasurementNodeViewModel measurementNode)
    {
        _measurementNode = measurementNode;

        // update command state when the license, background job or raw data changes
        ListenToAppArmorChanges();
        ListenOn<MeasurementNodeViewModel, IGuiBackgroundJob>(measurementNode, vm => vm.BackgroundJob);
        ListenOn<MeasurementNodeViewModel, ImportedRawData>(measurementNode, vm => vm.RawData);
    }

    public override bool CanExecute(object parameter)
    {
        return AppArmor.Check(201) && _measurementNode.BackgroundJob == null && _measurementNode.RawData != null;
    }

    protected override void DoExecute(object parameter)
    {
        // Null means the user cancelled; otherwise the returned node is the one processed.
        var measurementNode = PreprocessingCommand.CheckExistingDataWithUser(_measurementNode, Copy.CommandType.Preprocessing);
        if (measurementNode is null)
            return;

        // popup sync/prep settings window:
        ShowPrepSyncDialogAndStart(measurementNode);
    }

    private static void ShowPrepSyncDialogAndStart(MeasurementNodeViewModel measurementNode)
    {
        var prepSyncWindow = new PrepAndSyncDialog(measurementNode.RawData!);
        // ShowDialog returns a nullable bool; closing without confirming counts as false.
        if (!prepSyncWindow.ShowDialog().GetValueOrDefault())
            return;

        // This check runs after the dialog closes, so the in-use state is current when the jobs
        // start.
        var scansInUse = measurementNode.EnumerateScansInUse().FirstOrDefault();
        if (scansInUse != null)
        {
            DeleteMeasurementCommand.ShowScanInUseDialog(scansInUse);
            return;
        }

        // Write pause regions
        prepSyncWindow.PreprocessingSettings!.PauseEditor.WritePauseRegions();

        // update submeasurement state and prepare GUI / delete possibly existing data
        measurementNode.UpdateRawDataContentStatus();
        // Messages from an earlier job are cleared so the new run starts with an empty list.
        measurementNode.BackgroundJobMessages.Clear();
        // Old output is removed before queuing so the new jobs do not meet stale files.
        measurementNode.DeleteExistingPreprocessedAndSynchronizedData();

        // start jobs in background
        var prepSettings = prepSyncWindow.PreprocessingSettings;
        var syncSettings = prepSyncWindow.SynchronizationSettings;

        StartJobs(measurementNode, prepSettings, syncSettings);
    }

    private static void StartJobs(
        MeasurementNodeViewModel measurementNode,
        PreprocessingSettingsViewModel prepSettings,
        SynchronizationSettingsViewModel syncSettings)
    {
        // Invalid settings throw instead of returning quietly, so a confirmed dialog with bad
        // values surfaces as an exception.
        if (prepSettings is null || prepSettings.HasErrors)
            throw new InvalidOperationException("Invalid Preprocessing Settings");

        if (syncSettings is null || !syncSettings.IsValid)
            throw new InvalidOperationException("Invalid Synchronization Settings");

        // Copies the view-model values into the settings object the preprocessing job consumes.
        var prepSettingsProject = new PreprocessingSettings(
            prepSettings.MaxScanPointDistance,
            prepSettings.MinScanPointDistance,
            prepSettings.IgnoreTrolleyComponents,
            prepSettings.FilterInclination,
            prepSettings.ScanPointsPerFile,
            prepSettings.UseInterPointDistance,
            prepSettings.MinInterPointDistance,
            prepSettings.AcceptedPointFilterTags);

        var syncMode = syncSettings.SelectedSynchronizationMode;
        var track = syncSettings.TrackWithSyncPoints;

        // Synchronization is chained as FollowUpJob, so only the preprocessing job is enqueued and
        // synchronization depends on it.
        var preprocessingJob = new PreprocessingJob(measurementNode, prepSettingsProject)
        {
            FollowUpJob = new SynchronizationJob(measurementNode, syncMode, track)
        };

        // Setting BackgroundJob before enqueueing makes the node's listeners disable this command
        // and the calibration command while the jobs run.
        measurementNode.BackgroundJob = preprocessingJob;
        JobQueues.Enqueue(preprocessingJob);
    }

}
