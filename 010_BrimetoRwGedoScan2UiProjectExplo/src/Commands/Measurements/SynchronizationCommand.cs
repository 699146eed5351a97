/*
 * Starts a synchronization job for one measurement, enabled only while the license check passes,
 * no background job runs on the node and preprocessed trolley data exists. Executing picks the
 * node that holds IMU data, asking the user when this node has none, then shows the settings
 * dialog. Earlier synchronized output is removed through a modal deletion progress dialog. A new
 * SynchronizationJob is then attached to the node and queued, so the old output is gone before the
 * job is queued.
 */
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project;
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements.Copy;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements
{
    public class SynchronizationCommand : CommandBase
    {
        private readonly MeasurementNodeViewModel _measurementNode;

        public SynchronizationCommand(MeasurementNodeViewModel measurementNode)
        {
            _measurementNode = measurementNode;
            // These listeners re-evaluate CanExecute when the license state, the node's running
            // job or its preprocessed data changes.
            ListenToAppArmorChanges();
            ListenOn(measurementNode, vm => vm.BackgroundJob);
            ListenOn(measurementNode, vm => vm.PreprocessedData);
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(201) && _measurementNode.BackgroundJob == null &&
                   _measurementNode.PreprocessedData?.TrolleyData != null;
        }
        
        /// <summary>
        /// Synchronize the data of the measurement
        /// </summary>
        protected override void DoExecute(object parameter)
        {
            // When the preprocessed data lacks IMU data,
            // PreprocessingCommand.CheckExistingDataWithUser chooses the node and may return null
            // to abort; every later step acts on that chosen node, which need not be the one this
            // command was built for.
            var dataNode = _measurementNode.PreprocessedData.HasImuData
                ? _measurementNode
                : PreprocessingCommand.CheckExistingDataWithUser(_measurementNode, CommandType.Synchronization);
            if (dataNode == null)
                return;

            var syncSettings = ShowSyncSettingsDialog(dataNode);
            if (syncSettings == null)
                return;

            // Clearing old messages means a later lookup of the node's first exception only finds
            // failures from this run.
            dataNode.BackgroundJobMessages.Clear();
            // Existing synchronized results of the chosen node are deleted before the new run
            // writes its own.
            var task = new DeleteMeasurementTask(dataNode, DeletionLevel.Synchronized, true);
            new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), task, false).ShowDialog();

            var mode = syncSettings.Settings.Mode;
            var bSplineTrackSmoothing = syncSettings.TrackWithSyncPoints;
            var syncJob = new SynchronizationJob(dataNode, mode, bSplineTrackSmoothing);
            // When the chosen node is this command's node, setting BackgroundJob before queueing
            // turns CanExecute false through the listener, so a second job cannot be started on
            // it.
            dataNode.BackgroundJob = syncJob;
            JobQueues.Enqueue(syncJob);
        }


        /// <summary>
        /// Show synchronization settings dialog.
        /// <para>
        /// <see cref="SynchronizationSettingsDialog.ViewModel"/>.<see cref="SynchronizationSettingsViewModel.IsValid"/>
        /// and <see cref="SynchronizationSettingsViewModel.Settings"/> must not be <see langword="null"/>.
        /// </para>
        /// </summary>
        private static SynchronizationSettingsViewModel ShowSyncSettingsDialog(
            MeasurementNodeViewModel measurementNode)
        {
            var dialog = new SynchronizationSettingsDialog(measurementNode.PreprocessedData);
            if (dialog.ShowDialog() != true)
                return null;

            var settingsVm = dialog.ViewModel;
            // A confirmed dialog is expected to hold valid settings; this throw stops a job from
            // being queued with invalid or null settings.
            if (!settingsVm.IsValid || settingsVm.Settings == null)
                throw new InvalidOperationException("sync settings are invalid (dialog validation broken)");
            return settingsVm;
        }
    }
}
