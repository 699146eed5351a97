/*
 * Deletes one or more measurement nodes after license, background-job and scan-in-use checks and a
 * user confirmation. The command takes the tree selection, or its own measurement when nothing is
 * selected, and hands that array to DeleteMeasurementTask, which runs inside a progress dialog.
 * For each measurement the task removes the synchronized scans, then, depending on the level, the
 * preprocessed directory and then the raw and track directories. It then refreshes the node's
 * status on the UI thread. After the loop it synchronizes the tree once and saves the current
 * project once. Each measurement's stage progress is scaled into one overall percentage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using log4net;
using Brimeto.Rw.Core.Utils.Progress;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements
{
    public class DeleteMeasurementCommand : CommandBase
    {
        private readonly MeasurementNodeViewModel _measurement;

        public DeleteMeasurementCommand(MeasurementNodeViewModel measurement)
        {
            _measurement = measurement;
            // Subscribes to license changes and to the measurement's BackgroundJob property, the
            // two inputs CanExecute reads.
            ListenToAppArmorChanges();
            ListenOn<MeasurementNodeViewModel, GedoScan2.Ui.Core.LongRunningJobs.IGuiBackgroundJob>(measurement,
                vm => vm.BackgroundJob);
        }

        private MeasurementNodeViewModel[] GetSelectedItems()
        {
            var selectedMeasurements =
                ProjectExplorerTool.Instance.SelectedItems.OfType<MeasurementNodeViewModel>().ToArray();
            // Falls back to the node this command was built for, so the result always has at least
            // one element.
            return selectedMeasurements.Length == 0 ? new[] {_measurement} : selectedMeasurements;
        }

        public override bool CanExecute(object parameter)
        {
            // Refuses unless at least one of the two license checks passes.
            if (!AppArmor.Check(201u) && !AppArmor.Check(202u))
            {
                return false;
            }

            var selectedMeasurements = GetSelectedItems();
            // A single failing measurement disables the command for the whole selection.
            foreach (var measurement in selectedMeasurements)
            {
                if (measurement.BackgroundJob != null)
                {
                    return false;
                }
                
                if (measurement.MotherNode != null && measurement.MotherNode.Nodes.Count == 0)
                {
                    return false;
                }
                
                if (measurement.IsLocalImuNode)
                {
                    return false;
                }
                
            }
            return true;
        }

        protected override void DoExecute(object parameter)
        {
            var selectedMeasurements = GetSelectedItems();
            
            
            // Only the first in-use scan across all selected measurements is reported, and nothing
            // is deleted. This check runs before the confirmation prompt.
            var scanInUse = selectedMeasurements.SelectMany(s => s.EnumerateScansInUse()).FirstOrDefault();
            if (scanInUse != null)
            {
                ShowScanInUseDialog(scanInUse);
                return;
            }
            
            // The string "NoDialog" skips the prompt; any other parameter, including null, asks
            // first.
            if ((parameter as string) != "NoDialog")
            {
                if (ShowConfirmationDialog() != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // DeletionLevel.All makes Run execute all three stages per measurement.
            var deletionTask = new DeleteMeasurementTask(selectedMeasurements, DeletionLevel.All);
            var progressDlg = new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), deletionTask);
            progressDlg.ShowDialog();
        }
        
        public static void ShowScanInUseDialog(ScanNodeViewModel scan)
        {
            var title = Localizer.Get("CannotDeleteMeasurementDialog/Title");
            Dialogs.Show(string.Format(Localizer.Get("CannotDeleteMeasurementDialog/FormattedMessage"), scan.Name), title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        
        private static MessageBoxResult ShowConfirmationDialog()
        {
            var title = Localizer.Get("ConfirmDeleteMeasurementDialog/Title");
            return Dialogs.Show(Localizer.Get("ConfirmDeleteMeasurementDialog/Message"), title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }

    public class DeleteMeasurementTask : IProgressTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(DeleteMeasurementTask));
        private readonly MeasurementNodeViewModel[] _measurements;
        private readonly DeletionLevel _level;
        private readonly bool _reportProgress;

        public DeleteMeasurementTask(MeasurementNodeViewModel measurement, DeletionLevel level, bool reportProgress = true)
        {
            _measurements = new [] { measurement };
            _level = level;
            _reportProgress = reportProgress;
        }

        public DeleteMeasurementTask(MeasurementNodeViewModel[] measurements, DeletionLevel level, bool reportProgress = true)
        {
            // An empty array runs no deletions, but the tree is still synchronized and the project
            // saved.
            _measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
            _level = level;
            _reportProgress = reportProgress;
        }

        public void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
        {
            
            for (int j = _measurements.Length, i = 0; i < j; i++)
            {
                var measurement = _measurements[i];
                
                Logger.InfoFormat("Attempting to delete {0} data from measurement '{1}'", _level, measurement.UniqueName);
                // With reporting off, a handler that discards its reports stands in, so the stage
                // calls below work unchanged.
                var scale = _reportProgress ? CreatePartialProgressHandler(i, j, measurement.UniqueName, progressCallback, _level) : new(_ => { }, 99);
                
                
                DeleteSynchronizedData(measurement, scale);

                // This relies on DeletionLevel ordering: the comparison must hold for
                // PreProcessedAndSynchronized and All, and fail for Synchronized.
                if (_level <= DeletionLevel.PreProcessedAndSynchronized)
                {
                    // Each BeginNextStage moves the following 0–100 reports into the next slice of
                    // this measurement's share.
                    scale.BeginNextStage();
                    DeletePreprocessedData(measurement, scale);
                }

                if (_level == DeletionLevel.All)
                {
                    scale.BeginNextStage();
                    DeleteRawDataFiles(measurement, scale);
                }

                // The status updates and RemoveIfEmpty touch view models, so they run on the UI
                // thread. Invoke is synchronous, so the next measurement starts only afterwards.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    measurement.UpdateSynchronizedDataContentStatus();
                    measurement.UpdatePreprocessedDataContentStatus();
                    measurement.UpdateRawDataContentStatus();
                    MeasurementsService.RemoveIfEmpty(measurement);
                });
            }

            // Synchronize the tree
            ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();

            // Save the project file after manipulating all
            var project = GedoScan2.IO.Project.GedoScan2Project.Current;
            // The save happens once, after every measurement; without a current project nothing is
            // saved.
            project?.Save();

            if (_reportProgress)
            {
                // This forces the bar to exactly 100, since per-measurement rounding may stop
                // short of it.
                progressCallback.Report(new ProgressInfo(100));
            }
        }

        private static void DeleteSynchronizedData(MeasurementNodeViewModel measurement, IProgress<int> progressCallback)
        {
            Logger.InfoFormat("Deleting synchronized scans from measurement '{0}'", measurement.UniqueName);
            progressCallback.Report(0);

            // clone the list of scans since the original will be updated during removal from the measurement
            var scans = new List<ScanNodeViewModel>(measurement.Scans);

            //
            // Delete scan container nodes vm from view, this will also close all scans
            // so they are locked shortly for removal
            //
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Removal edits the measurement's scan collection, which is why the loop walks the
                // copy made above.
                foreach (var scanNodeVm in scans)
                {
                    measurement.Remove(scanNodeVm);
                }

                // The track node is deleted too, and the reference is cleared so later status
                // updates no longer see it.
                measurement.TrackNode?.DeleteSelf();
                measurement.TrackNode = null;
            });

            var sdeMetaDataDictionary = GedoScan2.IO.Project.GedoScan2Project.Current.SdeMetaDataDictionary;
            // delete all scans from db and sde db
            for (int j = scans.Count, i = 0; i < j; i++)
            {
                // Reports start at 10 and spread the rest over the scans. For 4 scans, the
                // truncated values are 10, 32, 55 and 77, followed by 100 after the loop.
                progressCallback.Report((int)(10 + 90.0 * i / j));
                var scanVm = scans[i];
                // If a preview handler vetoes, the method returns at once. This and later scans
                // stay in the databases, and 100 is not reported, while Run still goes on to the
                // later stages.
                if (!Core.Messaging.MessageBus.RaisePreviewScanDeleted(scanVm))
                {
                    return;
                }

                var scanGuid = scanVm.ScanId;
                // The metadata entry is dropped first; the database record is removed only if
                // GetScan still finds it.
                sdeMetaDataDictionary.Remove(scanGuid);
                var scan = measurement.Database.GetScan(scanGuid);
                if (scan != null)
                {
                    Brimeto.Sde.Database.RemoveId(scan);
                }
            }

            progressCallback.Report(100);
        }

        private static void DeletePreprocessedData(MeasurementNodeViewModel measurement, IProgress<int> progressCallback)
        {
            var scanPreProcessDir = Path.Combine(IO.Project.GedoScan2Project.Current.PreprocessedDirectory, measurement.UniqueName);
            Logger.InfoFormat("Deleting preprocessed data directory '{0}'", scanPreProcessDir);
            progressCallback.Report(0);

            // A missing directory is skipped; an existing one is removed with all its contents.
            if (Directory.Exists(scanPreProcessDir))
            {
                Directory.Delete(scanPreProcessDir, true);
            }
            progressCallback.Report(100);
        }

        private static void DeleteRawDataFiles(MeasurementNodeViewModel measurement, IProgress<int> progressCallback)
        {
            var project = IO.Project.GedoScan2Project.Current;
            var measurementName = measurement.UniqueName;

            var measurementDir = Path.Combine(project.ScanDataDirectory, measurementName);
            var tracksDir = Path.Combine(project.TracksDirectory, measurementName);
            Logger.InfoFormat("Deleting raw data directory '{0}'", measurementDir);
            progressCallback.Report(0);

            if (Directory.Exists(measurementDir))
            {
                Directory.Delete(measurementDir, true);
            }

            // The scan data directory counts as 90% of this stage; the tracks directory accounts
            // for the rest.
            progressCallback.Report(90);

            if (Directory.Exists(tracksDir))
            {
                Directory.Delete(tracksDir, true);
            }
            progressCallback.Report(100);
        }

        /// <summary>
        /// The stage count matches how many stages Run executes for the level. Any other level
        /// throws.
        /// </summary>
        private static MultiStageProgress CreatePartialProgressHandler(int i, int n, string msg,
            IProgress<ProgressInfo> outerCallback, DeletionLevel level)
        {
            // there is always at least one stage
            var stages = level switch
            {
                DeletionLevel.Synchronized => 1,
                DeletionLevel.PreProcessedAndSynchronized => 2,
                DeletionLevel.All => 3,
                _ => throw new ArgumentOutOfRangeException(nameof(level))
            };

            return new MultiStageProgress(
                innerProgress => outerCallback.Report(CreatePartialProgress(i, n, msg, innerProgress)), stages);
        }

        private static ProgressInfo CreatePartialProgress(int i, int n, string msg, int innerProgress)
        {
            // Each measurement owns 100/n percent, and innerProgress (0–100) fills its slice. For
            // i=1, n=4 and inner 50: 25 + 12.5 = 37.5, which Math.Round's default to-even rounding
            // makes 38.
            var progress = (int)Math.Round(100.0 * i / n + innerProgress / (double)n);
            return new ProgressInfo(msg, progress);
        }
    }
}
