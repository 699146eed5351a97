/*
 * Copies one scanner recording, its trolley CSV file and a set of raw scans into a per-measurement
 * folder under the project's scan data directory, then writes IMU and GNSS metadata files for that
 * measurement. The constructor claims the target node by setting its BackgroundJob and takes
 * everything it needs from the import view model. RunInBackgroundThread only copies files and
 * checks for cancellation between each step. OnCompleted releases the node and, on success,
 * refreshes its raw data status and writes whichever metadata objects were supplied.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.IO.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Plugins.ScannerPlugins;
using log4net;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs
{
    public class ImportRawDataJob : UiBackgroundJobBase
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger("ImportRawDataJob");

        private readonly string _scannerFilename;
        private readonly string _trolleyCsvFilename;
        private readonly IRawScan[] _rawScans;
        private readonly MeasurementNodeViewModel _targetMeasurementNode;
        private readonly string _uniqueName;
        /// <summary>
        /// Folder that receives every copied file, built from the node header; the metadata writers
        /// below instead build their folder from RawData.Name.
        /// </summary>
        private readonly string _targetPath;
        /// <summary>
        /// Either metadata object may be null; OnCompleted writes only the ones that are present.
        /// </summary>
        private readonly IMUMeasurementMetaData _imuData;
        private readonly GnssMetaData _gnssMetaData;

        #endregion

        #region Ctor

        public ImportRawDataJob(MeasurementNodeViewModel targetMeasurementNode, RawDataImportEntryViewModel importVm)
            : base(JobQueueType.Ui, "ImportRawDataJob")
        {
            // The node is checked for null and for an existing job, and importVm is checked,
            // before the node is claimed, so a rejected call leaves the node unchanged.
            ArgumentNullException.ThrowIfNull(targetMeasurementNode, nameof(targetMeasurementNode));

            if (targetMeasurementNode.BackgroundJob != null)
                throw new ArgumentException("node " + targetMeasurementNode.Header + " has an active background job already");

            ArgumentNullException.ThrowIfNull(importVm, nameof(importVm));

            targetMeasurementNode.BackgroundJob = this;

            _scannerFilename = importVm.Measurement.ScannerFilename;
            _trolleyCsvFilename = importVm.Measurement.TrolleyDataFilename;
            // ToArray takes a snapshot, so later changes to the view model's scan collection do
            // not reach this job.
            _rawScans = importVm.RawScans.ToArray();
            _imuData = importVm.ImuData;
            _gnssMetaData = importVm.GnssData;

            _targetMeasurementNode = targetMeasurementNode;
            _uniqueName = targetMeasurementNode.Header;

            _targetPath = Path.Combine(GedoScan2Project.Current.ScanDataDirectory, _uniqueName);
        }

        #endregion

        public override JobResult RunInBackgroundThread()
        {
            // Cancellation is checked before any work and again after each copy step; files
            // already copied stay on disk, and OnCompleted removes the node only if it is still
            // empty.
            if (CancellationToken.IsCancellationRequested)
                return JobResult.Cancelled;

            Logger.InfoFormat("Import '{0}'", _uniqueName);

            var targetDir = new DirectoryInfo(_targetPath);

            if (!targetDir.Exists)
                targetDir.Create();

            var fileInfo = new FileInfo(_scannerFilename);

            Logger.InfoFormat("       '{0}': {1}", _uniqueName, _scannerFilename);

            // The recording is always stored as scan.geo, whatever its source name; the extension
            // test ignores case, so SCAN.GEO is accepted, and any other extension throws after the
            // target folder already exists.
            string targetFilename = Path.Combine(_targetPath, "scan.geo");

            // GEO scanner files
            if (fileInfo.Extension.ToLowerInvariant() == ".geo")
                File.Copy(_scannerFilename, targetFilename, true);
            else
                throw new NotSupportedException("Extension not supported: " + fileInfo.Extension);

            if (CancellationToken.IsCancellationRequested)
                return JobResult.Cancelled;

            Logger.InfoFormat("       '{0}': {1}", _uniqueName, _trolleyCsvFilename);

            // The trolley file keeps its original name; Path.GetFileName returns null only for a
            // null path, which becomes an exception here. All copies overwrite, so a repeated
            // import replaces earlier files.
            string trolleyCsvFilename = Path.GetFileName(_trolleyCsvFilename) ?? throw new InvalidOperationException(_trolleyCsvFilename);
            string targetTrolleyCsvFilename = Path.Combine(_targetPath, trolleyCsvFilename);

            File.Copy(_trolleyCsvFilename, targetTrolleyCsvFilename, true);

            if (CancellationToken.IsCancellationRequested)
                return JobResult.Cancelled;

            Logger.InfoFormat("       '{0}': {1} scans", _uniqueName, _rawScans.Length);

            // The cancellation token and progress callback are passed on, and the check below
            // reports Cancelled if the token was set during the bulk copy.
            ScanCopyService.BulkCopy(_rawScans, _targetPath, ProgressCallback, CancellationToken);

            if (CancellationToken.IsCancellationRequested)
                return JobResult.Cancelled;

            return JobResult.Done;
        }

        public override void OnCompleted(JobResult result)
        {
            ArgumentNullException.ThrowIfNull(result, nameof(result));
            // The node is released before any result is examined, so every outcome, including
            // failure, frees it for a new job.
            _targetMeasurementNode.BackgroundJob = null;

            if (result.WasCancelled)
            {
                Logger.InfoFormat("       '{0}': cancelled", _uniqueName);

                MeasurementsService.RemoveIfEmpty(_targetMeasurementNode);
                return;
            }

            if (result.HasFailed)
            {
                Logger.Error("       '" + _uniqueName + "': FAILED", result.Exception);

                var ex = result.Exception!;

                // A failure is logged and then rethrown, wrapped with the job name and the
                // original exception.
                throw new InvalidOperationException(Name + " failed: " + ex.Message, ex);
            }

            // Raw data status is refreshed before the metadata writes, because the writers
            // dereference RawData with a null-forgiving operator. It is refreshed again
            // afterwards, once the metadata files have been written.
            _targetMeasurementNode.UpdateRawDataContentStatus();

            // storing IMU meta data
            if (_imuData != null)
                StoreIMUMetaData();

            // storing GNSS meta data
            if (_gnssMetaData != null)
                StoreGnssData();

            _targetMeasurementNode.UpdateRawDataContentStatus();

            Logger.InfoFormat("       '{0}': done", _uniqueName);
        }

        private void StoreIMUMetaData()
        {
            string metaData = Path.Combine(SafeGetScanDataDirectory(), _targetMeasurementNode.RawData!.IMUMetaDataFilename);
            Logger.Info($"create metadata \"{metaData}\"");
            _imuData!.WriteMetaData(metaData);
        }

        private void StoreGnssData()
        {
            string meFile = Path.Combine(SafeGetScanDataDirectory(), _targetMeasurementNode.RawData!.GnssMetaDataFilename);
            Logger.Info($"create metadata \"{meFile}\"");
            _gnssMetaData!.WriteMetaData(meFile);
        }

        private string SafeGetScanDataDirectory()
        {
            return Path.Combine(GedoScan2Project.Current.ScanDataDirectory, _targetMeasurementNode.RawData!.Name);
        }

        public override string ToString()
        {
            return "ImportRawDataJob(" + _uniqueName + ")";
        }
    }
}
