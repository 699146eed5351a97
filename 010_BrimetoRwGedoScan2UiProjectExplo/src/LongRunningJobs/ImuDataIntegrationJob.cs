/*
 * Builds a preview trajectory from a measurement's IMU data, synchronises it with the trolley data
 * from preprocessing, and replaces the measurement node with a parent node that holds one new
 * child. RunInBackgroundThread computes the track, or keeps one passed to the constructor, and
 * stores it in _resultingTrack for OnCompleted to read. OnCompleted rebuilds that part of the
 * project explorer tree, saves the project and enqueues a SynchronizationJob that receives the
 * track.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs
{
    public class ImuDataIntegrationJob : UiBackgroundJobBase
    {
        /// <summary>
        /// Written in the measurement's preprocessing directory, and only when the track is
        /// computed here.
        /// </summary>
        public const string PreprocessingLogFile = "preprocessing-IMU.log";
        public const string LocalNodeName = "Local";

        private readonly MeasurementNodeViewModel _measurementNode;

        /// <summary>
        /// Set either by the constructor or by the background computation; OnCompleted relies on it
        /// being non-null after a successful run.
        /// </summary>
        private BSplineTrackWithSyncPoints? _resultingTrack = null;

        public ImuDataIntegrationJob(MeasurementNodeViewModel measurementNode, BSplineTrackWithSyncPoints? track = null)
            : base(JobQueueType.Ui, "ImuDataIntegrationJob")
        {
            _measurementNode = measurementNode ?? throw new NullReferenceException("Measurement not cannot be null");
            _resultingTrack = track;
        }

        public IMUMeasurementMetaData IMUData => _measurementNode.RawData!.IMUData!;

        public SynchronizationJob? FollowUpJob { get; set; } = null;


        public override JobResult RunInBackgroundThread()
        {
            // Only the first trolley dataset is used. Trolley data is required even when a track
            // was supplied, because this check runs before that shortcut.
            var trolleyData = _measurementNode.PreprocessedData?.TrolleyData.Values.First();

            if (trolleyData == null || trolleyData.Count == 0)
                throw new InvalidOperationException("no trolley data from preprocessing found");

            // The log path is resolved even for a supplied track, but a supplied track then skips
            // both the computation and the log file.
            string logFile = Path.Combine(SafeGetPreprocessingDirectory(), PreprocessingLogFile);

            // track already given
            if (_resultingTrack is not null)
            {
                return JobResult.Done;
            }

            using var fileLogger = new FileLogger(typeof(ImuDataIntegrationJob), logFile);

            try
            {
                fileLogger.Info(System.FormattableString.Invariant($"IMU Data Integration for '{_measurementNode.Header}' at {DateTimeOffset.Now:F}"));
                fileLogger.Info($"{Appdata.ApplicationDisplayName} (Version {Utilities.GetPublishedVersion()})");
                fileLogger.Info($"Calculating Preview Trajectory");
                fileLogger.Info($"  Job '{IMUData.JobID}' LineID={IMUData.LineId}");

                // This sets a static value, so the minimum IMU track point spacing from settings
                // becomes shared state that every later IMU processing run also sees.
                IMUDataProcessor.IMUTrackPointMinDistance = AppSettings.Default.TrackMinDistanceIms;

                var imuData = _measurementNode.RawData!.IMUData!;
                var dataProcessor = IMUDataProcessor.PreviewTrajectory(imuData.ImuData, imuData.MLine, imuData.ReferenceGauge, imuData.BaseCant);

                // The preview track's chainage starts at the chainage recorded in the IMU
                // metadata.
                dataProcessor.IMUTrack.ChainageLine.SetStartChainage(imuData.Chainage);

                BSplineTrackWithSyncPoints synchronizedTrack = ImuSynchronizationUtilities.ConstructPrimitiveTrackWithSyncPoints(
                    dataProcessor.IMUTrack, trolleyData);

                _resultingTrack = synchronizedTrack;

                return JobResult.Done;
            }
            catch (OperationCanceledException)
            {
                // Cancellation and errors are returned as results rather than thrown; errors are
                // written to the log file before it is disposed.
                return JobResult.Cancelled;
            }
            catch (Exception ex)
            {
                fileLogger.Error(ex);
                return new JobResult(ex);
            }
        }

        public override void OnCompleted(JobResult result)
        {
            _measurementNode.BackgroundJob = null;

            if (result.WasCancelled)
            {
                return;
            }

            // Job warnings reach the node on success and on failure but not on cancellation; a
            // failure is stored as a node message instead of being thrown.
            Warnings.ForEach(_measurementNode.BackgroundJobMessages.Add);
            if (result.HasFailed)
            {
                BackgroundJobException exception = new BackgroundJobException(BackgroundJobType.PreprocessedScanDataImport, result.Exception!);
                _measurementNode.BackgroundJobMessages.Add(exception);
                return;
            }

            // On success the original node is replaced by a parent with the same header that holds
            // one child. The child is named Synchronized_0 when synchronisation and unused
            // reference points total more than two (for example 2 + 1 = 3) and Local otherwise
            // (for example 1 + 1 = 2).
            _measurementNode.UpdatePreprocessedDataContentStatus();

            // remove scan node from scan data import
            ProjectExplorerTool.Instance.MeasurementsRootNode.Remove(_measurementNode);

            // create parent measurement node
            var parentNode = new ParentMeasurementNodeViewModel(_measurementNode.Header);
            // create new measurement node
            var prepNode = _resultingTrack!.SynchronizationReferencePoints.Count + _resultingTrack.UnusedReferencePoints.Count > 2
                ? new MeasurementNodeViewModel(GedoScan2Project.Current.Database, "Synchronized_0", null)
                : new MeasurementNodeViewModel(GedoScan2Project.Current.Database, LocalNodeName, null);
            // Messages on the original node, including the warnings added above, are carried over
            // to the new child.
            foreach (IBackgroundJobMessage message in _measurementNode.BackgroundJobMessages)
            {
                prepNode.BackgroundJobMessages.Add(message);
            }
            parentNode.Add(prepNode);
            prepNode.MotherNode = parentNode;

            ProjectExplorerTool.Instance.MeasurementsRootNode.Add(parentNode);

            // sync nodes to project explorer/job
            ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();

            // save
            GedoScan2Project.Current.Save();

            // The follow-up job is created after the save and set as BackgroundJob on both the new
            // child and the original node before it is enqueued with the resulting track.
            FollowUpJob = new SynchronizationJob(prepNode, parentNode.PreprocessedData!, SynchronizationMode.IncludeOriginalCoordinates, _resultingTrack);
            prepNode.BackgroundJob = FollowUpJob;
            if (FollowUpJob is not null)
            {
                _measurementNode.BackgroundJob = FollowUpJob;
                JobQueues.Enqueue(FollowUpJob);
            }
        }

        /// <summary>
        /// Dereferences PreprocessedData, so the measurement must have preprocessed data before the
        /// job runs.
        /// </summary>
        private string SafeGetPreprocessingDirectory()
        {
            return Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, _measurementNode.PreprocessedData!.Name);
        }

    }
}
