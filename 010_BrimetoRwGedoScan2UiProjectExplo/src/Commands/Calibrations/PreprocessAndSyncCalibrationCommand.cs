/*
 * Restarts calibration preprocessing and synchronization for one calibration node. After the user
 * confirms the loss of existing sync data (asked only when synchronized scans exist), it deletes
 * the node's exported geometry files and clears its "sync" folder, refreshes the node's result and
 * measurement state from disk, and queues a background job. The job is assigned to the node before
 * it is queued, which disables the command until the node's BackgroundJob is cleared again.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations
{
    /// <summary>
    /// The command for a Pre-Calibration process of a calibration node.
    /// </summary>
    public class PreprocessAndSyncCalibrationCommand : CommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreprocessAndSyncCalibrationCommand"/> class.
        /// </summary>
        /// <param name="calibrationNode">The calibration node.</param>
        public PreprocessAndSyncCalibrationCommand(CalibrationNodeViewModel calibrationNode)
        {
            CalibrationNode = calibrationNode;

            // CanExecute depends on BackgroundJob, so the command listens on it and becomes
            // available again when the job is cleared.
            ListenOn<CalibrationNodeViewModel, IGuiBackgroundJob>(calibrationNode, vm => vm.BackgroundJob);
            ListenToAppArmorChanges();
        }

        /// <summary>
        /// Gets the currently selected calibration node.
        /// </summary>
        /// <value>The calibration node.</value>
        public CalibrationNodeViewModel CalibrationNode { get; }
        
        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            // Requires AppArmor.Check(201u) and no job running on this node, so two runs can never
            // overlap on the same calibration.
            return(AppArmor.Check(201u) && CalibrationNode.BackgroundJob == null);
        }

        /// <inheritdoc />
        protected override void DoExecute(object parameter)
        {
            // Ask user if sync data will be deleted
            if (CalibrationNode.HasSynchronizedScans)
            {
                string title = Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedTitle");
                string message = Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedMessage");

                // Anything but OK, including closing the box, cancels before any file is deleted.
                if (Dialogs.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) !=
                    MessageBoxResult.OK)
                {
                    return;
                }
            }

            // Deleting happens before the refresh calls, so the node reloads from a folder that no
            // longer holds old results or sync data.
            DeleteCalibrationResults();
            DeleteSyncDir();
            CalibrationNode.UpdateCalibrationResult();

            CalibrationNode.UpdateSynchronizedMeasurements();

            CalibrationPreprocessAndSyncJob job = new CalibrationPreprocessAndSyncJob(CalibrationNode);
            CalibrationNode.BackgroundJob = job;

            GedoScan2.Core.LongRunningJobs.JobQueues.Enqueue(job);
        }

        private void DeleteSyncDir()
        {
            // The sync folder sits inside the calibration's own folder:
            // <CalibrationDirectory>/<CalibrationName>/sync.
            string syncDir = Path.Combine(GedoScan2Project.Current.CalibrationDirectory, CalibrationNode.CalibrationName, CalibrationPreprocessAndSyncJob.SyncSubDirectoryName);
            ClearDirectoryTask clearDirTask = new ClearDirectoryTask(syncDir);
            ProgressDialog progressDlg = 
                new ProgressDialog(Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedTitle"), 
                    clearDirTask, false);
            // Shown modally, so the following steps wait until the dialog closes.
            progressDlg.ShowDialog();
        }

        private void DeleteCalibrationResults()
        {
            string dir = Path.Combine(GedoScan2Project.Current.CalibrationDirectory, CalibrationNode.CalibrationName);
            DirectoryInfo dirInfo = new DirectoryInfo(dir);

            // A missing folder means there are no results to delete, so it is not an error.
            if (dirInfo.Exists)
            {
                // Only files ending in .geo directly in this folder are removed; subfolders such
                // as "sync" are not searched.
                foreach (FileInfo file in dirInfo.EnumerateFiles("*.geo"))
                {
                    file.Delete();
                }
            }
        }
    }
}
