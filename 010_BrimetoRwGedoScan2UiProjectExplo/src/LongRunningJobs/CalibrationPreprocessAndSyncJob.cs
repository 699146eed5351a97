/*
 * Background job that prepares every measurement of a calibration. For each measurement it reads
 * the trolley file, preprocesses the raw scans per device and transforms them to world coordinates
 * through a synchronization service. The resulting points are streamed into a freshly created SDE
 * database in the calibration's "sync" directory. Each device's scan Guid goes into an .id file,
 * and one .track file is written per measurement. Overall progress spreads the measurements evenly
 * over 0–100. OnCompleted passes the warnings back to the calibration node and refreshes it only
 * on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Messages = Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.GedoScan2.Core.Preprocessing;
using Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;

public class CalibrationPreprocessAndSyncJob : UiBackgroundJobBase
{
    private const JobQueueType JobType = JobQueueType.LongRunning;

    public const double CalibrationGtdMinPointDistance = 1.0;

    private readonly string _rootDir;
    private readonly string _dbFileName;
    private Database _db;
    /// <summary>
    /// Number of measurements. Each one gets an equal share of the 0–100 progress range.
    /// </summary>
    private readonly int _progressDivisor;
    private int _progressOffset;

    public CalibrationPreprocessAndSyncJob(CalibrationNodeViewModel calibrationNode)
        : base(JobType, "CalibrationProcessingAndSynchronizationJob")
    {
        this.CalibrationNode = calibrationNode ?? throw new ArgumentNullException(nameof(calibrationNode));
        // Needs GedoScan2Project.Current to be set when the job is constructed.
        _rootDir = Path.Combine(GedoScan2Project.Current.CalibrationDirectory, calibrationNode.CalibrationName, SyncSubDirectoryName);
        _dbFileName = Path.Combine(_rootDir, SdeDbFilename);
        _progressDivisor = this.CalibrationNode.Measurements.Count;
        this.ProgressCallbackCombined = new Progress<int>(progress =>
        {
            // Integer arithmetic. With 4 measurements, 60% of the second one reports 25 + 60 / 4 =
            // 40. With 3 measurements each share is 33, so the total reaches 99.
            var p = _progressOffset + progress / _progressDivisor;
            this.ProgressCallback.Report(p);
        });
    }

    public CalibrationNodeViewModel CalibrationNode { get; }

    public List<CalibrationMeasurementViewModel> Measurements => this.CalibrationNode.Measurements;

    public IProgress<int> ProgressCallbackCombined { get; }

    public const string SyncSubDirectoryName = "sync";
    public const string SdeDbFilename = "sde.sdb";
    public const string GuidFileExtension = ".id";
    public const string TrackFileExtension = ".track";

    public static string GuidFilenameFor(string dir, string measurementName, int deviceId)
    {
        // Device 0 gets no suffix: for "M1", device 0 gives "M1.id" and device 2 gives "M1_2.id".
        if (deviceId != 0)
            return Path.Combine(dir, $"{measurementName}_{deviceId}" + GuidFileExtension);
        return Path.Combine(dir, measurementName + GuidFileExtension);
    }

    public override JobResult RunInBackgroundThread()
    {
        Directory.CreateDirectory(_rootDir);

        // Inconsistent scan geometry is only recorded as a warning, and processing continues.
        if (this.Measurements.Any(a => a.Geometry.Validate() != 0))
        {
            this.Warnings.Add(Messages.BackgroundJobWarning.InconsistentScanGeometry);
        }

        // The database is created anew for each run at the fixed sde.sdb path.
        _db = Database.Create(_dbFileName);
        var logFileName = Path.Combine(_rootDir, "Processing.log");

        // The using block disposes the database on every exit path, but Save and Close are reached
        // only when all measurements succeed.
        using (var database = _db)
        {
            using (var logger = new FileLogger(this.GetType(), logFileName))
            {
                try
                {
                    foreach (var measurement in this.Measurements)
                    {
                        logger.Info($"=====[{measurement.MeasurementName}]".PadRight(80, '='));
                        // A false result covers a cancellation request, but also a device that
                        // produced no points or no trolley data. All of these end the job as
                        // Cancelled.
                        if (!this.Synchronize(measurement, logger))
                        {
                            logger.Warning("Job cancelled!");
                            return JobResult.Cancelled;
                        }

                        // Advances the base of the combined progress by one measurement's share,
                        // after that measurement is complete.
                        _progressOffset += 100 / _progressDivisor;
                    }

                    logger.Info("Preprocessing and synchronization complete, closing db...");
                    _db.Save();
                    _db.Close();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    // Rethrown after logging so the job framework still records the failure.
                    throw;
                }

                logger.Info("Database has been closed.");
                return JobResult.Done;
            }
        }
    }

    private bool Synchronize(CalibrationMeasurementViewModel measurement, FileLogger logger)
    {
        var geometry = measurement.Geometry;
        var trolleyDataFull = new TrolleyData(measurement.TrolleyDataFileName, utcCorrection: true);
        // Largest gauge over all trolley measurements, passed on to every ScanLineProcessor. Max
        // throws if the file contains no TrolleyMeasurement items.
        var maxGauge = trolleyDataFull.Items.OfType<TrolleyMeasurement>().Max(m => m.Gauge);

        var scans = measurement.RawScans;
        var preprocessingPipeline = this.InitializePreprocessingPipeline(logger, geometry, scans);
        var metadata = preprocessingPipeline.ScansMetadata;

        var deviceCount = geometry.NumberOfDevices;
        var trolleyProcessors = new Dictionary<int, TrolleyDataProcessor>(deviceCount);
        var trolleyDatas = new Dictionary<int, TrolleyData>(deviceCount);
        var preprocessingProcessors = new Dictionary<int, IScanLineProcessor>();

        // prepare the trolley data (according to trolley time of day of measurement time of day) 
        foreach (var device in geometry.Devices.Select(s => s.DeviceId))
        {
            var trolleyProcessor = new TrolleyDataProcessor(deviceId: device, trolleyDataFull, true);
            var trolleyData = trolleyProcessor.PrepareTrolleyData(metadata, logger);

            //info: calibration has only the first n devices set.
            var preprocessingProcessor =
                new ScanLineProcessor(device, geometry, true, AppSettings.Default.PreprocessingMinScanPointDistance, 20d, maxGauge, 0);
            preprocessingProcessor.Initialize(trolleyProcessor, trolleyData);

            trolleyProcessors[device] = trolleyProcessor;
            trolleyDatas[device] = trolleyData;
            preprocessingProcessors[device] = preprocessingProcessor;
        }

        var synchronizationService = InitializeSynchronizationPipeline(measurement, trolleyDatas, geometry);
        // One track section with updated sensor values is computed for all devices of the
        // measurement and written once after the device loop.
        var calibratedTrackSection = synchronizationService.GetRelevantTrackSectionWithUpdatedSensorValues();

        foreach (var device in geometry.Devices)
        {
            if (this.CancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var deviceId = device.DeviceId;
            var trolleyProcessor = trolleyProcessors[deviceId];
            var trolleyData = trolleyDatas[deviceId];
            var preprocessingProcessor = preprocessingProcessors[deviceId];

            logger.Info(new string('-', 80));

            var preprocessed = preprocessingPipeline.ProcessScans(deviceId, trolleyProcessor, preprocessingProcessor, this.ProgressCallbackCombined, this.CancellationToken);
            var synced = synchronizationService.TransformToWorld(preprocessed, deviceId);

            if (!TrySynchronize(synced, logger, out var sdeGuid))
                return false;

            this.Warnings.AddRange(trolleyProcessor.Warnings);
            this.Warnings.AddRange(preprocessingPipeline.Warnings);

            // A null trolleyData is caught only here, after its device's scans have already been
            // processed and stored.
            if (this.CancellationToken.IsCancellationRequested || trolleyData is null)
            {
                return false;
            }

            // Written only after the device's points are in the database, so an .id file exists
            // only for a stored scan.
            var idFileName = GuidFilenameFor(_rootDir, measurement.MeasurementName, deviceId);
            WriteDatabaseId(logger, idFileName, sdeGuid);
        }

        // so far, we only have one track section for multiple devices. when this changes, we need to store a trackSection for each deviceId
        WriteTrackSection(logger, measurement.MeasurementName, calibratedTrackSection);

        return true;
    }

    /// <summary>
    /// Points are stored relative to the first point, and that offset goes into PositionInMeter.
    /// For example, (1000.5, 2000.25, 10) is stored as (0,0,0) and (1001.5, 2000.25, 10.5) as
    /// (1,0,0.5). With no points, the result is false with Guid.Empty and the stream is disposed
    /// without Close.
    /// </summary>
    private bool TrySynchronize(IEnumerable<ScanPoint3D> syncPoints, FileLogger logger, out System.Guid sdeGuid)
    {
        using var scanStream = new ScanStream2(_db, 1024);
        var first = true;
        var x0 = 0d;
        var y0 = 0d;
        var z0 = 0d;

        foreach (var point in syncPoints)
        {
            if (first)
            {
                x0 = point.X;
                y0 = point.Y;
                z0 = point.Z;

                first = false;
            }

            scanStream.AddPoint(point.X - x0, point.Y - y0, point.Z - z0, point.Intensity);
        }

        if (scanStream.PointCount == 0)
        {
            sdeGuid = Guid.Empty;
            return false;
        }

        logger.Info("Scan processing completed, closing SDE ScanStream...");
        var scanId = scanStream.Close();
        // The offset is attached to the scan id returned by Close, so the stored relative
        // coordinates can be mapped back to their absolute position.
        scanId.PositionInMeter = new Brimeto.Sde.Ext.Point3D(x0, y0, z0);
        sdeGuid = scanId.Id;
        return true;
    }

    private PreprocessingPipeline InitializePreprocessingPipeline(IFileLogger logger, Brimeto.Rw.Core.Devices.Scanners.ScanGeometry geometry, IRawScan[] scans)
    {
        var pipeline = new PreprocessingPipeline(logger, false);

        // The scan reader is chosen by the geometry's scanner type, and the job fails if no plugin
        // supplies one.
        var reader = PluginBroker.Instance.GetScanReaderFor(geometry.ScannerType) ??
                     throw new InvalidOperationException($"IScanReader for '{geometry.ScannerType}' not found");

        pipeline.Initialize(reader, scans, this.CancellationToken);
        return pipeline;
    }

    private static SynchronizationService InitializeSynchronizationPipeline(
        CalibrationMeasurementViewModel measurement,
        IReadOnlyDictionary<int, TrolleyData> synchronizedTrolleyData,
        Brimeto.Rw.Core.Devices.Scanners.ScanGeometry geometry)
    {
        // The absolute track is built from the first device's trolley data only. First throws when
        // the geometry has no devices.
        var firstTrolley = synchronizedTrolleyData.Values.First();
        var originalTrackSection = SynchronizationTrackService.CreateAbsoluteTrack(measurement.TrackFileName, 1.0, firstTrolley, null);
        var rangeMax = AppSettings.Default.SynchronizationSweepMaxDistance;

        return new SynchronizationService(
            geometry,
            SynchronizationMode.Device,
            synchronizedTrolleyData,
            originalTrackSection,
            rangeMax,
            false);
    }

    private static void WriteDatabaseId(FileLogger logger, string idFileName, Guid sdeGuid)
    {
        logger.Info($"Write '{idFileName}'...");

        using var idStream = File.Create(idFileName);
        // The file holds just the 16 bytes from Guid.ToByteArray, with no text encoding.
        var idData = sdeGuid.ToByteArray();
        idStream.Write(idData, 0, idData.Length);
    }

    private void WriteTrackSection(FileLogger logger, string name, BSplineTrack trackSection)
    {
        var trackFileName = Path.Combine(_rootDir, name + TrackFileExtension);

        logger.Info($"Write '{trackFileName}'...");

        // File.Create overwrites any track file left by an earlier run.
        using var trackStream = File.Create(trackFileName);
        BSplineTrack.ToStream(trackSection, trackStream);
    }

    public override void OnCompleted(JobResult result)
    {
        // The node is detached from the job and receives the warnings in every outcome.
        // UpdateSynchronizedMeasurements runs only when the job was neither cancelled nor failed.
        this.CalibrationNode.BackgroundJob = null;
        this.CalibrationNode.Warnings = [..this.Warnings];

        if (result is null || result.WasCancelled)
        {
            return;
        }

        if (result.HasFailed)
        {
            return;
        }

        this.CalibrationNode.UpdateSynchronizedMeasurements();
    }
}
