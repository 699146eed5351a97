/*
 * Handles the command that processes a measurement's inertial sensor data directly, without a
 * separate synchronization step. CanExecute decides whether the command is available, and
 * DoExecute checks the preconditions, picks or creates the target node and shows the settings
 * dialog. It then hands over to StartJobAddNew, which adds a new sibling node and queues a
 * synchronization job, or to StartJob, which removes the old result and queues preprocessing and
 * IMU integration jobs. While a job runs it stays on the node's BackgroundJob, which keeps the
 * command unavailable.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements.Copy;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements {
    public class ImuDirectProcessingCommand : CommandBase {
        private readonly MeasurementNodeViewModel _measurementNode;
        /// <summary>
        /// Read once from the node at construction, so CanExecute and the dialog always use this
        /// snapshot rather than the node's current property.
        /// </summary>
        private readonly ImportedRawData _rawData;
        /// <summary>
        /// Only the parent-node constructor can set this to true; when set, the result goes to a
        /// new sibling node instead of replacing the existing one.
        /// </summary>
        private readonly bool _addNew;

        public ImuDirectProcessingCommand(MeasurementNodeViewModel node) {
            _measurementNode = node ?? throw new ArgumentNullException(nameof(node));
            // This constructor does not subscribe to fix point changes, so availability is not
            // re-evaluated when fix points finish loading.
            _rawData = node.RawData;
            _addNew = false;
        }

        public ImuDirectProcessingCommand(ParentMeasurementNodeViewModel node, bool addNew = false) {
            ArgumentNullException.ThrowIfNull(node);
            // The target node is resolved from the parent through the service, while the raw data
            // is taken from the parent itself.
            _measurementNode = MeasurementsService.GetLocalMeasurementNode(node);
            _rawData = node.RawData;
            _addNew = addNew;

            // Check for fix point nodes loading completion
            CollectionChangedEventManager.AddHandler(
                ProjectExplorerTool.Instance.FixPointsRootNode.FixPointFiles,
                OnFixPointsRootNodeCollectionChanged);
        }

        /// <summary>
        /// Changes that add no fix point nodes (removals, resets, other item types) return early.
        /// Otherwise the handler blocks the raising thread until every added node's content has
        /// loaded, then raises CanExecuteChanged so the command re-checks its availability.
        /// </summary>
        private void OnFixPointsRootNodeCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            var addedNodes = args.NewItems?.OfType<FixPointsNodeViewModel>().ToArray();
            if (addedNodes == null || !addedNodes.Any()) {
                // There are no added nodes
                return;
            }

            int numTasksToWaitFor = addedNodes.Length;
            Logger.WarnFormat("WAITING FOR {0} fix point nodes", numTasksToWaitFor);
            // WaitAll blocks synchronously; if any load faults, it throws an AggregateException
            // and RaiseCanExecuteChanged is never reached.
            Task.WaitAll(addedNodes.Select(s => s.WaitForContentAsync()).ToArray());
            Logger.Debug("waiting end");

            // Reevaluate availability if we have loaded FixPoints. 
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns false when the raw data is null or has no IMU data, when a job is already
        /// attached to the node, or when the licensed function check fails.
        /// </summary>
        public override bool CanExecute(object parameter)
            => _rawData is {
                   HasImuData: true
               }
               && _measurementNode.BackgroundJob == null
               && AppArmor.Check(GecoFunctions.ImuDirectProcessing);

        protected override void DoExecute(object parameter) {
            Logger.Info($"Starting direct Processing of measurement:{_measurementNode.Header}");

            // Confirm that we have fix points
            if (ProjectExplorerTool.Instance.FixPointsRootNode.Nodes.Any() == false) {
                Logger.Info("No Fix points found. Abort");
                Dialogs.Show(
                    Localizer.Get("NoImportedFixPointsErrorMessage/Message"),
                    Localizer.Get("NoImportedFixPointsErrorMessage/Title"),
                    MessageBoxImage.Error);
                return;
            }

            // The in-use check covers every sibling under the mother node, not only this one; the
            // first scan found in use aborts the whole command. A node without a mother skips the
            // check.
            if (_measurementNode.MotherNode != null) {
                foreach (var measurement in _measurementNode.MotherNode.Nodes) {
                    var inUseScan = measurement.EnumerateScansInUse().FirstOrDefault();
                    if (inUseScan != null) {
                        Logger.Warn($"Scan {inUseScan.Name} is still in use");
                        DeleteMeasurementCommand.ShowScanInUseDialog(inUseScan);
                        return;
                    }
                }
            }

            MeasurementNodeViewModel tempNode;
            if (_addNew) {
                // Adding a sibling needs a mother node, so this case throws instead of quietly
                // returning.
                if (_measurementNode.MotherNode == null) {
                    Logger.Error("Cannot add another synchronization if current node is free");
                    throw new InvalidOperationException(
                        "Cannot add another synchronization if current node is free");
                }

                // The new node gets the next free name based on "Synchronized" under the mother
                // node, but it is only attached to the tree later in StartJobAddNew.
                tempNode = new MeasurementNodeViewModel(
                        _measurementNode.Database,
                        MeasurementsService.GenerateNextNodeName(
                            "Synchronized",
                            _measurementNode.MotherNode),
                        null)
                    ;
            }
            else {
                // May return null when the user declines to overwrite existing data; that null
                // ends the command below.
                tempNode = PreprocessingCommand.CheckExistingDataWithUser(
                    _measurementNode,
                    CommandType.Preprocessing);
            }

            if (tempNode == null) {
                return;
            }

            // The second argument is the inverse of _addNew.
            var viewModel = new ImuDirectProcessingViewModel(
                _rawData,
                !_addNew);
            var dlg = new ImuDirectProcessingDialog { DataContext = viewModel };

            // ShowDialog returns a nullable bool, so both false and null count as cancelled.
            if (dlg.ShowDialog() != true) {
                return;
            }

            // Point IDs are written back into the shared raw data before either path starts,
            // whichever job follows.
            viewModel.UpdatePointIdsInRawData();
            Logger.Info("Starting Direct processing job");
            if (_addNew) {
                StartJobAddNew(tempNode, viewModel);
            }
            else {
                StartJob(tempNode, viewModel);
            }
        }

        /// <summary>
        /// Steps run in order: link the node to its mother in both directions, save the track,
        /// refresh the tree, save the project, then queue a synchronization job. That job reuses
        /// the mother's preprocessed data in ImuAlreadyIntegrated mode with the same track object.
        /// </summary>
        private void StartJobAddNew(MeasurementNodeViewModel measurement, ImuDirectProcessingViewModel directProcessing) {
            Logger.Info("Adding new Synchronized node");
            // add to mother node
            var mother = _measurementNode.MotherNode;
            mother.Add(measurement);
            measurement.MotherNode = mother;

            // save track
            var track = directProcessing.GetBSplineTrackWithSyncPoints();
            TrackService.SaveTrackWithMeasurement(track.Track, measurement);

            ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();
            GedoScan2Project.Current.Save();

            var job = new SynchronizationJob(
                measurement,
                _measurementNode.MotherNode.PreprocessedData,
                SynchronizationMode.ImuAlreadyIntegrated,
                track);

            // Attaching the job to the node makes CanExecute return false until the job is
            // cleared.
            measurement.BackgroundJob = job;
            JobQueues.Enqueue(job);

        }

        private void StartJob(
            MeasurementNodeViewModel measurement,
            ImuDirectProcessingViewModel directProcessing) {

            // A mother node means an earlier synchronized result exists, and it is deleted at
            // Synchronized level behind a modal progress dialog.
            if (measurement.MotherNode != null) {
                // We want to add the measurement. If measurement already has been processed before we delete the measurement. 
                Logger.Info("removing old measurement");
                // The header is captured before deletion because the node is looked up again
                // afterwards among the root nodes. For example, with header "Run 3", a root node
                // named "Run 3" must exist and be a MeasurementNodeViewModel, otherwise
                // InvalidDataException is thrown.
                var currentHeader = _measurementNode.MotherNode.Header;
                var motherNode = measurement.MotherNode;

                var progressDialog = new ProgressDialog(
                    Localizer.Get(@"ProjectExplorer/DeletingMeasurement"),
                    new DeleteIMUMeasurementTask(motherNode, DeletionLevel.Synchronized));
                progressDialog.ShowDialog();

                measurement = ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.FirstOrDefault(n => n.Header == currentHeader) as MeasurementNodeViewModel;
                if (measurement == null) {
                    throw new InvalidDataException("Unable to find measurement node");
                }

                ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();
                GedoScan2Project.Current.Save();
            }

            // An unsuitable measurement ends here without any job being queued.
            if (PreprocessingCommand.CheckForSuitability(measurement) == false) {
                return;
            }

            measurement.UpdateRawDataContentStatus();

            // These settings are built from the dialog values and compared with the stored
            // settings to decide whether preprocessing must run again.
            var currentSettings = new PreprocessingSettings(
                directProcessing.Preprocessing.MaxScanPointDistance,
                directProcessing.Preprocessing.MinScanPointDistance,
                directProcessing.Preprocessing.IgnoreTrolleyComponents,
                directProcessing.Preprocessing.FilterInclination,
                directProcessing.Preprocessing.ScanPointsPerFile,
                directProcessing.Preprocessing.UseInterPointDistance,
                directProcessing.Preprocessing.MinInterPointDistance,
                directProcessing.Preprocessing.AcceptedPointFilterTags
            );

            // Check if preprocessing can be reused
            if (measurement.PreprocessedData == null || measurement.PreprocessedData.Settings != currentSettings) {
                // Preprocessing is missing or outdated: run it before integrating the IMU data.
                Logger.Info(
                    "Preprocessing settings have changed. Complete reprocessing");
                // Only the preprocessing job is queued and attached to the node; the IMU
                // integration job runs as its follow-up. The track is built now, when the jobs are
                // created.
                var preProcessingJob = new PreprocessingJob(measurement, currentSettings);
                measurement.BackgroundJob = preProcessingJob;
                preProcessingJob.FollowUpJob = new ImuDataIntegrationJob(measurement, directProcessing.GetBSplineTrackWithSyncPoints());
                JobQueues.Enqueue(preProcessingJob);
            }
            else {
                // Preprocessing can be reused: only integrate the IMU data.
                Logger.Info("Preprocessing settings are the same. Reusing old preprocessing");
                // When the stored settings match, only the IMU integration job runs, on top of the
                // existing preprocessing.
                var job = new ImuDataIntegrationJob(measurement, directProcessing.GetBSplineTrackWithSyncPoints());
                measurement.BackgroundJob = job;
                JobQueues.Enqueue(job);
            }
        }
    }
}
