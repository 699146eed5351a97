/*
 * Handles a parent measurement with IMU data and its children. One command deletes the parent
 * together with all children, and the other creates a new GNSS-based synchronized child. Deletion
 * refuses when any child has a scan in use, asks for confirmation and removes the parent's
 * preprocessed folder. It then runs DeleteIMUMeasurementTask in a modal progress dialog, which
 * deletes every child, replaces the parent in the root tree with a fresh node of the same header,
 * deletes that node's data at the given level and saves. The GNSS command stores the track from a
 * GNSS dialog with a new child and queues its synchronization job.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.Commands;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using System;
using System.Data;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.Wpf.Core.Windows;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using static Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements.DeleteMeasurementCommand;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using System.Threading;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.IO.BinaryStreams.Scans;


namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements
{
    /// <summary>
    /// Deletes an imu measurement. CommandParameter must be the ScanNodeViewModel of the measurement to be deleted.
    /// </summary>
    public class DeleteImuMeasurementCommand : CommandBase
    {
        private readonly ParentMeasurementNodeViewModel _imuNode;

        public DeleteImuMeasurementCommand(ParentMeasurementNodeViewModel imuNode)
        {
            _imuNode = imuNode;
            ListenToAppArmorChanges();
            // This listener refreshes CanExecute when children become busy or idle, and deletion
            // stays blocked while any child is busy.
            ListenOn(_imuNode, vm => vm.HasBusyChildren);
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202) && AppArmor.Check(201) && !_imuNode.HasBusyChildren;
        }

        protected override void DoExecute(object parameter)
        {

            var project = GedoScan2Project.Current;

            // Every child is checked before anything is asked or deleted, so one scan in use stops
            // the whole operation, with a dialog for the first scan found.
            foreach (MeasurementNodeViewModel node in _imuNode.Nodes)
            {
                var scanInUse = node.EnumerateScansInUse().FirstOrDefault();
                if (scanInUse != null)
                {
                    DeleteMeasurementCommand.ShowScanInUseDialog(scanInUse);
                    return;
                }
            }

            var result = ShowConfirmationDialog();
            // Only a No answer aborts.
            if (result == MessageBoxResult.No)
                return;
            
            // The folder named after the parent header is removed recursively before the progress
            // dialog opens; when the folder is absent, this step is skipped.
            var scanDirectory = Path.Combine(project.PreprocessedDirectory, _imuNode.Header);
            if (Directory.Exists(scanDirectory))
            {
                Directory.Delete(scanDirectory, true);
            }
            // DeletionLevel.All makes the task reserve two extra progress steps for deleting the
            // rebuilt parent.
            var window = new ProgressDialog(
                Localizer.Get("ProjectExplorer/DeletingMeasurement"),
                new DeleteIMUMeasurementTask(_imuNode, DeletionLevel.All), false);
            window.ShowDialog();

        }

        private static MessageBoxResult ShowConfirmationDialog()
        {
            var caption = Localizer.Get("ConfirmDeleteMeasurementDialog/Title");
            var message = Localizer.Get("ConfirmDeleteMeasurementDialog/Message");
            return Dialogs.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }

    public class DeleteIMUMeasurementTask : IProgressTask
    {
        private readonly ParentMeasurementNodeViewModel _measurement;
        /// <summary>
        /// This level applies only to the rebuilt parent node, because the children are always
        /// deleted at DeletionLevel.All.
        /// </summary>
        private readonly DeletionLevel _level;

        public DeleteIMUMeasurementTask(ParentMeasurementNodeViewModel measurement, DeletionLevel level)
        {
            _measurement = measurement;
            _level = level;
        }
        public void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
        {
            // There is one progress step per child plus extra steps by level; for example, three
            // children with DeletionLevel.All give five steps of 20 percent each.
            var nNodes = _measurement.Nodes.Count;
            //extra progress for filesystem deletion for later stages
            if (_level == DeletionLevel.All)
                nNodes += 2;
            else if (_level == DeletionLevel.PreProcessedAndSynchronized)
                nNodes += 1;

            var progress = 0;
            //dispose of kon-nodes first, cause sub konnodes can't be deleted, if mothernode is deleted first
            while (_measurement.Nodes.Count != 0)
            {
                // The loop always takes the first child and ends only when Nodes is empty, so each
                // DeleteMeasurementTask run must remove its node from the parent's Nodes.
                var deleteTask = new DeleteMeasurementTask(_measurement.Nodes[0], DeletionLevel.All, false); 
                deleteTask.Run(new WrappedProgessCallBack(progress, 1.0 / nNodes, progressCallback), ct);
                // The step is rounded, so with three steps each adds 33 and the offset reaches 99
                // before the final report of 100.
                progress += (int)Math.Round(100.0 / nNodes);
                progressCallback.Report(new ProgressInfo(progress));
            }

            //create imu measurement with updated imu data
            var measurementNode = new MeasurementNodeViewModel(GedoScan2Project.Current.Database, _measurement.Header);
            // Invoke runs on the UI thread and blocks until done, so the tree swap and the new
            // node's deletion finish before Synchronize and Save run below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.Remove(_measurement);
                ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.Add(measurementNode);
                var deleteTask = new DeleteMeasurementTask(measurementNode, _level, false);
                deleteTask.Run(new WrappedProgessCallBack(progress, 1.0 / nNodes, progressCallback), ct);

            });

            // Synchronizing the root node and then saving the project persists the changed tree.
            ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();
            GedoScan2Project.Current.Save();
            progressCallback.Report(new ProgressInfo(100));
        }
    }

    /// <summary>
    /// Creates a new synchronized measurement from the GNSS data of the parent measurement.
    /// </summary>
    public class GnssAddSynchronizationCommand : CommandBase
    {
        private readonly ParentMeasurementNodeViewModel _parentNode;


        public GnssAddSynchronizationCommand(ParentMeasurementNodeViewModel parentNode)
        {
            _parentNode = parentNode;
            // The listeners on HasBusyChildren and the license state keep the enabled state
            // current.
            ListenOn(parentNode, vm => vm.HasBusyChildren);
            ListenToAppArmorChanges();
        }
        //This command must the PreprocessedData of a preprocessed Data with IMU data, but we need the rawData (with GNSS)
        //to enter GnssStatisticsDialog
        public override bool CanExecute(object parameter)
        {
            // The command is enabled only when the raw data carries GNSS data, because the dialog
            // works on the raw data while the job later uses the parent's preprocessed data.
            return AppArmor.Check(201) && AppArmor.Check(202) && !_parentNode.HasBusyChildren && _parentNode.RawData != null && _parentNode.RawData.HasGnssData;
        }

        protected override void DoExecute(object parameter)
        {
            //We need the rawdata for processing Gnss Data
            if (_parentNode?.RawData == null)
                throw new InvalidOperationException("Parent node is undefined. Cannot create new synchronization");
            if (!_parentNode.RawData.HasGnssData)
                throw new InvalidDataException("Did not find any Gnss data for the given Measurement");

            //create dialog and viewModel
            GnssPreprocessingDialogView dialog = new GnssPreprocessingDialogView();
            GnssPreprocessingDialogViewModel dialogViewModel = new GnssPreprocessingDialogViewModel(_parentNode.RawData);
            dialog.DataContext = dialogViewModel;
            dialogViewModel.CanPreprocess = false;


            //open GnssStatisticsDialog
            var success = dialog.ShowDialog().GetValueOrDefault();
            if (!success)
                return;
            //Get BsplineTrackWithSyncPoints from dialoges output
            var bSplineTrackWithSyncPoints = dialogViewModel.GnssStatistics.GetBSplineTrackWithSyncPoints()
                ?? throw new NoNullAllowedException("Something went wrong with imu processing");
            //generate node data
            string preprocessedMeasurementName = MeasurementsService.GenerateNextNodeName("Synchronized", _parentNode);
            var newMeasurement = new MeasurementNodeViewModel(GedoScan2Project.Current.Database, preprocessedMeasurementName)
            {
                MotherNode = _parentNode

            };
            // The child is added and its track saved before the tree is synchronized and the
            // project saved, so the job queued afterwards works on a saved node.
            _parentNode.Add(newMeasurement);
            //Save Track with smoothing data
            TrackService.SaveTrackWithMeasurement(bSplineTrackWithSyncPoints.Track, newMeasurement);

            ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();
            GedoScan2Project.Current.Save();

            //Finally run the syncjob
            var syncJob = new SynchronizationJob(newMeasurement, _parentNode.PreprocessedData, SynchronizationMode.Gnss, bSplineTrackWithSyncPoints);
            newMeasurement.BackgroundJob = syncJob;
            JobQueues.Enqueue(syncJob);

        }
    }






}
