/*
 * Preprocesses one measurement's raw data as a background job and writes the results into a
 * per-measurement folder under the project's preprocessed directory. RunInBackgroundThread opens a
 * log file in that folder, clears older outputs and calls RunJob. RunJob checks the trolley data
 * and scans, sets up the scan reader's point filter and the blocked point numbers, and initializes
 * one PreprocessingPipeline. It then runs every scanner device through a TrolleyDataProcessor and
 * a ScanLineProcessor, writing chunked point files and a synchronized trolley CSV for each device.
 * Warnings collect in the base class's Warnings list, and OnCompleted on the UI side either cleans
 * up, or saves the settings and queues FollowUpJob.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using JalneLin;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Utilities = Brimeto.Rw.Wpf.Core.Utilities;
using Localizer = Brimeto.Rw.Wpf.Core.Localization.Localizer;
using Brimeto.Rw.GedoScan2.Core.Preprocessing;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;

public class PreprocessingJob : UiBackgroundJobBase
{
    /// <summary>
    /// Name of the log file inside the preprocessing folder; DeleteAllButLogFiles keeps every
    /// ".log" file, so this log survives the cleanups before and after a run.
    /// </summary>
    public const string PreprocessingLogFile = "preprocessing.log";
    private readonly MeasurementNodeViewModel _measurementNode;
    private readonly PreprocessingSettings _preprocessingSettings;
    /// <summary>
    /// Taken from the node header when the job is built; it names the preprocessing folder and is
    /// passed to the chunk writer.
    /// </summary>
    private readonly string _uniqueName;

    /// <summary>
    /// Throws if the node has no raw data, so RunJob can count on it being there. Clearing the
    /// node's messages here stops warnings from an earlier run from mixing with this one's.
    /// </summary>
    public PreprocessingJob(MeasurementNodeViewModel measurementNode, PreprocessingSettings preprocessingSettings)
        : base(JobQueueType.Import, nameof(PreprocessingJob))
    {
        ArgumentNullException.ThrowIfNull(measurementNode, nameof(measurementNode));
        if (measurementNode.RawData is null)
        {
            throw new ArgumentException("measurement has no raw data (null)");
        }

        _measurementNode = measurementNode;
        _preprocessingSettings = preprocessingSettings;
        _uniqueName = measurementNode.Header;
        _measurementNode.BackgroundJobMessages.Clear();
    }


    /// <summary>
    /// When set, OnCompleted enqueues this job only after a successful run; cancelled or failed
    /// runs never start it.
    /// </summary>
    public UiBackgroundJobBase? FollowUpJob { get; set; }

    /// <summary>
    /// The logger is opened inside the folder that is about to be cleared, so the cleanup must
    /// spare log files. A cancellation becomes JobResult.Cancelled without an error entry, and any
    /// other exception is logged and wrapped in a failed result. Every status except Done clears
    /// the outputs again, so a half-written folder is not left behind.
    /// </summary>
    public override JobResult RunInBackgroundThread()
    {
        var preprocessingDir = SafeGetPreprocessingDirectory();
        var filename = Path.Combine(preprocessingDir.FullName, PreprocessingLogFile);

        JobResult result;
        using (var logger = new FileLogger(typeof(PreprocessingJob), filename))
        {
            logger.Info(FormattableString.Invariant($"Preprocessing '{_uniqueName}' at {DateTimeOffset.Now:F}"));
            logger.Info($"{Appdata.ApplicationDisplayName} (Version {Utilities.GetPublishedVersion()})");
            ProgressCallback.Report(0);
            try
            {
                DeleteAllButLogFiles(preprocessingDir, logger);
                result = RunJob(preprocessingDir, logger);
            }
            catch (OperationCanceledException)
            {
                result = JobResult.Cancelled;
            }
            catch (Exception e)
            {
                logger.Error(e);
                result = new JobResult(e);
            }

            if (result.Status == JobResult.JobStatus.Done)
            {
                logger.Info("Preprocessing completed.");
            }
            else
            {
                logger.Warning($"Preprocessing {result.Status}");
                DeleteAllButLogFiles(preprocessingDir, logger);
            }
        }

        return result;
    }

    /// <summary>
    /// Both the background run and OnCompleted call this, so the log, the outputs and the saved
    /// settings all land in the same folder, which is created when it is missing.
    /// </summary>
    private DirectoryInfo SafeGetPreprocessingDirectory()
    {
        var targetDir = Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, _uniqueName);
        var targetDirectory = new DirectoryInfo(targetDir);
        if (!targetDirectory.Exists)
        {
            targetDirectory.Create();
            targetDirectory = new DirectoryInfo(targetDir);
        }

        return targetDirectory;
    }

    /// <summary>
    /// Returns Cancelled as soon as cancellation is seen, either after pipeline setup or after a
    /// device finishes. Exceptions thrown here are turned into a failed result by the caller.
    /// </summary>
    private JobResult RunJob(DirectoryInfo targetDirectory, FileLogger logger)
    {
        var rawData = _measurementNode.RawData ?? throw new InvalidOperationException("No raw data found!");

        // Print settings
        LogSettings(logger, rawData, _preprocessingSettings);

        // First() throws on an empty dictionary, so only the first trolley data set is ever used;
        // the check below rejects a null or empty set.
        var trolleyData = rawData.TrolleyData.Values.First();
        if (trolleyData is null || trolleyData.Count <= 0)
        {
            throw new InvalidOperationException("no trolley data found!");
        }

        // Get all the raw scans and check them
        var scanReader = rawData.GetScanReader();
        if (scanReader is null || !scanReader.IsProperlyInstalled)
        {
            throw new InvalidOperationException($"Scan reader plugin '{scanReader}' is not properly installed.");
        }

        logger.Info($"Scan reader plugin: '{scanReader}', version '{scanReader.InstalledVersion}'");

        var scans = rawData.EnumerateRawScans().ToArray();
        CheckMissingFiles(scans, logger);

        // The accepted-tag filter is handed over only when the reader supports point filtering and
        // the settings produce an expression; otherwise the reader keeps its own filter.
        if (scanReader is IScanPointFilterSettings settings)
        {
            var filterExpression = _preprocessingSettings.CreateOptimizedFilterExpressionForAcceptedPointFilterTags();
            if (filterExpression is not null)
            {
                settings.Filter = filterExpression;
            }
        }

        var loadHiResReflection = ShouldWeLoadHiResReflection(rawData);
        // Initialize the scan reader and check the metadata of the scan files
        var scannerData = rawData.Scanner;
        var filterInclination = _preprocessingSettings.FilterInclination;
        var ignoreTrolleyComponents = _preprocessingSettings.IgnoreTrolleyComponents;
        var minScanPointDist = _preprocessingSettings.MinScanPointDistance;
        var maxScanPointDist = _preprocessingSettings.MaxScanPointDistance;
        // A distance of 0 is passed when the inter-point filter is switched off.
        var minInterPointDist = _preprocessingSettings.FilterMinInterPointDistance
            ? _preprocessingSettings.MinInterPointDistance
            : 0;

        var maxGauge = trolleyData.Items.OfType<TrolleyMeasurement>().Max(m => m.Gauge);

        var blockedIds = Array.Empty<string>();
        // Control points and calibration locations are blocked first. Disturbing and station
        // points are used only when that first query yields nothing, for example when the
        // measurement line holds no control points.
        if (rawData.IMUData is { MLine.Points: var measurementLinePoints })
        {
            blockedIds = measurementLinePoints.Where(p =>
                p.Type is MeasurementPointType.ControlPoint or MeasurementPointType.CalibrationLocation)
                .Select(p => p.PointNo)
                .ToArray();
        }

        if (blockedIds.Length == 0)
        {
            if (rawData.IMUData is { MLine.Points: var mLinePoints })
            {
                blockedIds = mLinePoints.Where(p =>
                    p.Type is MeasurementPointType.DisturbingPoint
                        or MeasurementPointType.StationPoint).Select(p => p.PointNo).ToArray();
            }
        }

        // The pipeline is initialized once for all devices; its ScansMetadata decides below which
        // devices have usable triggers.
        var pipeline = new PreprocessingPipeline(logger, loadHiResReflection);
        pipeline.Initialize(scanReader, scans, CancellationToken);
        if (CancellationToken.IsCancellationRequested)
        {
            return JobResult.Cancelled;
        }

        long totalProcessedPoints = 0;
        foreach (var scannerGeometry in scannerData.Devices)
        {
            logger.Info(new string('-', 80));
            int deviceId = scannerGeometry.DeviceId;
            // A device from the scanner geometry is skipped with a warning when it has no scan
            // files or when the metadata lists no trigger for it; the other devices are still
            // processed.
            if (scans.All(a => a.DeviceId != deviceId))
            {
                logger.Warning($"Skip device #{deviceId} - no scans found?");
                Warnings.Add(BackgroundJobWarning.MissingScanFile);
                continue;
            }
            if (!pipeline.ScansMetadata.DeviceIds.Contains(deviceId))
            {
                logger.Warning($"Skip device #{deviceId} - no trigger found?");
                Warnings.Add(BackgroundJobWarning.LessThanFourScannerTriggers);
                continue;
            }

            var trolleyDataProcessor = new TrolleyDataProcessor(deviceId, trolleyData, filterInclination, blockedIds);

            // Calculate data based on trolley data
            var synchronizedTrolleyData = trolleyDataProcessor.PrepareTrolleyData(pipeline.ScansMetadata, logger);
            var scanLineProcessor = new ScanLineProcessor(
                deviceId,
                scannerData,
                ignoreTrolleyComponents,
                minScanPointDist,
                maxScanPointDist,
                maxGauge,
                minInterPointDist);
            scanLineProcessor.Initialize(trolleyDataProcessor, synchronizedTrolleyData);

            // Each device gets its own trolley processor, scan line processor and writer, so
            // counters and warnings are gathered per device.
            var scanPointsPerFile = _preprocessingSettings.ScanPointsPerFile;
            long deviceOutputPoints = ProcessDeviceScans(
                pipeline,
                trolleyDataProcessor,
                scanLineProcessor,
                scanPointsPerFile,
                targetDirectory,
                logger);
            totalProcessedPoints += deviceOutputPoints;
            Warnings.AddRange(trolleyDataProcessor.Warnings);
            Warnings.AddRange(pipeline.Warnings);

            // Cancellation is checked after each device, so the trolley CSV of a device is not
            // saved once a cancel is requested.
            if (CancellationToken.IsCancellationRequested || synchronizedTrolleyData is null)
            {
                return JobResult.Cancelled;
            }

            logger.Info(new string('-', 80));
            long totalInputPoints = scanLineProcessor.TotalProcessedPoints;
            long totalOutputPoints = totalInputPoints - deviceOutputPoints;
            double percentKept = (double)totalOutputPoints / totalInputPoints;
            logger.Info($"Processing (#{deviceId}) done. {totalOutputPoints}/{totalInputPoints} removed ({percentKept:P})");
            // Each removal reason is reported as a share of the points the scan line processor
            // read for this device.
            LogRemovedPointsPercentage(logger, scanLineProcessor.SkippedInitialPoints, totalInputPoints, "points on initial scan lines");
            LogRemovedPointsPercentage(logger, scanLineProcessor.InvalidPoints, totalInputPoints, "invalid points and proximity filter");
            LogRemovedPointsPercentage(logger, scanLineProcessor.PointsOutOfRange, totalInputPoints, "points out of range");
            LogRemovedPointsPercentage(logger, scanLineProcessor.TimestampWithinInvalidRegion, totalInputPoints, "points from reverse drive or low velocity regions");
            LogRemovedPointsPercentage(logger, scanLineProcessor.PointsOnTrolleyComponents, totalInputPoints, "scan points of the trolley");

            logger.Info("Save synchronized trolley data...");
            // The CSV file name comes from the device ID, so several scanners write separate
            // trolley files.
            var filename = Path.Combine(targetDirectory.FullName, PreprocessedData.TrolleyCsvFilename(deviceId));
            synchronizedTrolleyData.Save(filename);
        }

        logger.Info("Copy scanner geometry...");
        // File.Copy without overwrite would throw if the target existed; the cleanup at the start
        // of the run removed every non-log file from the folder.
        var sourcePath = new FileInfo(rawData.ScanGeoFilename);
        string scannerGeoTargetPath = Path.Combine(targetDirectory.FullName, sourcePath.Name);
        File.Copy(sourcePath.FullName, scannerGeoTargetPath);

        logger.Info("Save characteristic scan line...");
        // A false result only adds a warning; the job still ends as Done.
        if (!StoreCharacteristicScanLine(targetDirectory, logger, scannerData, pipeline))
        {
            Warnings.Add(BackgroundJobWarning.BadScanOrientation);
        }

        return JobResult.Done;
    }

    /// <summary>
    /// Without IMU data the application setting decides. With IMU data, the Leica SLS Cyclone 3D,
    /// XFS LX80 and XFS LX50 scanner types always load high-resolution reflections, and all other
    /// types fall back to the setting.
    /// </summary>
    private bool ShouldWeLoadHiResReflection(ImportedRawData rawData)
    {
        if (!_measurementNode.RawData!.HasImuData)
        {
            return AppSettings.Default.LoadHighResolutionReflections;
        }

        if (rawData.ScannerType is ScannerType.LeicaSlsCyclone3D or ScannerType.XfsLx80 or ScannerType.XfsLx50)
        {
            return true;
        }

        return AppSettings.Default.LoadHighResolutionReflections;
    }

    /// <summary>
    /// Returns the number of items the pipeline yielded and the writer received, counting one per
    /// item. Progress and cancellation are handed to the pipeline, and the using block disposes the
    /// writer even when enumeration throws.
    /// </summary>
    private long ProcessDeviceScans(
        PreprocessingPipeline pipeline,
        TrolleyDataProcessor trolleyDataProcessor,
        IScanLineProcessor scanLineProcessor,
        int scanPointsPerFile,
        DirectoryInfo targetDirectory,
        IFileLogger logger)
    {
        var scanDeviceId = trolleyDataProcessor.DeviceId;

        long totalRemovedPoints = 0;
        // Device IDs go into the file names as soon as any device ID is nonzero, which matches the
        // single-scanner ID of 0.
        var writer = new PreprocessingChunkOutputWriter(targetDirectory, _uniqueName, logger, scanPointsPerFile, scanDeviceId)
        {
            EncodeDeviceIdInFilenames = pipeline.ScansMetadata.DeviceIds.Any(a => a != 0)
        };
        using (writer)
        {
            foreach (var scan in pipeline.ProcessScans(
                         scanDeviceId,
                         trolleyDataProcessor,
                         scanLineProcessor,
                         ProgressCallback,
                         CancellationToken))
            {
                writer.Write(scan);
                totalRemovedPoints += 1;
            }
        }

        return totalRemovedPoints;
    }

    /// <summary>
    /// Every device is expected to have scan indices 0 through the highest index found across all
    /// devices. For example, if device 0 has {0, 1, 3} and the maximum is 3, "Scan002 is missing!"
    /// is logged. An empty scan array makes Max throw, which the caller records as a failed job.
    /// </summary>
    private void CheckMissingFiles(IRawScan[] scans, FileLogger logger)
    {
        var scannerIds = scans.Select(s => s.DeviceId).Distinct().OrderBy(o => o).ToArray();
        var maxScanFileIndex = scans.Max(s => s.ScanFileIndex);
        var totalFileLength = FileUtils.SizeInBytesString(scans.Sum(s => s.SizeInBytes));
        logger.Info($"Found {scans.Length} scans from {scannerIds.Length} device(s) ({totalFileLength})");
        var scannerToScans = scannerIds.ToDictionary(id => id, id => new HashSet<int>(
            scans.Where(w => w.DeviceId == id).Select(s => s.ScanFileIndex)));

        // Scans have device ID appended to their name to distinguish. If we have a single scanner, device ID is 0-
        bool hasMultipleScanners = scannerIds.Max() > 0;
        foreach (var scannerId in scannerIds)
        {
            var scannerScans = scannerToScans[scannerId];
            for (int i = 0; i <= maxScanFileIndex; i++)
            {
                if (!scannerScans.Contains(i))
                {
                    logger.Warning(hasMultipleScanners ? $"Scan{i:000}#{scannerId} is missing!" : $"Scan{i:000} is missing!");
                    Warnings.Add(BackgroundJobWarning.MissingScanFile);
                }
            }
        }
    }

    [SuppressMessage("Brimeto.RwDotNetUsage", "RWSTY006:CA1720IdentifierContainsTypeName")]
    private static bool StoreCharacteristicScanLine(
        DirectoryInfo targetDirectory,
        FileLogger logger,
        ScanGeometry scannerGeometry,
        PreprocessingPipeline pipeline)
    {
        if (pipeline.CharacteristicScanLine == null)
        {
            return true; // no orientation available
        }

        var characteristicScanLineFilename = Path.Combine(targetDirectory.FullName, "preprocessing.csl");
        var characteristicScanLine = pipeline.CharacteristicScanLine;
        characteristicScanLine.SaveCharacteristicScanLine(characteristicScanLineFilename, scannerGeometry);

        // You can't just scu single scans, because they are not spiral scans, but people often scan so
        var lineQuartilesDeg = characteristicScanLine.ScannerOrientationQuartilesDegree();
        // The calibration Z term is added only when it is a number; a NaN calibration leaves the
        // intrinsic angle alone.
        var cz = double.IsNaN(scannerGeometry.ScannerIntrinsicCalibrationZ)
            ? scannerGeometry.ScannerIntrinsicAngleZ
            : scannerGeometry.ScannerIntrinsicAngleZ + scannerGeometry.ScannerIntrinsicCalibrationZ;
        // The expected angle is 90 degrees minus the angle in degrees. For example, cz = 0 rad
        // gives czDeg = 90; quartiles Q1 = 87 and Q3 = 96 fail because |96 - 90| = 6 > 5.
        var czDeg = 90 - Angle.FromRad(cz).Deg;
        if (Math.Abs(lineQuartilesDeg.Q1 - czDeg) > 5.0 ||
            Math.Abs(lineQuartilesDeg.Q3 - czDeg) > 5.0)
        {
            logger.Warning($"Scanner orientation should be {czDeg:F1}° for helical scans, but a charateristic scan line indicates:" +
                           $" min={lineQuartilesDeg.Min:F}° median={lineQuartilesDeg.Median:F}° max={lineQuartilesDeg.Max:F}°");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only top-level files are deleted, and subfolders stay. The extension test is an exact
    /// ordinal match, so ".log" files are kept and ".LOG" files are not.
    /// </summary>
    private static void DeleteAllButLogFiles(DirectoryInfo targetDirectory, FileLogger logger)
    {
        if (!targetDirectory.Exists)
        {
            return;
        }

        foreach (var file in targetDirectory.EnumerateFiles())
        {
            if (file.Extension != ".log")
            {
                logger.Info("Delete '" + file.Name + "'");
                file.Delete();
            }
        }
    }

    /// <summary>
    /// Runs after the background work. The node's job is cleared first and is later replaced only
    /// by the follow-up job. On a cancellation the collected warnings are not shown, and the partly
    /// written preprocessed and synchronized data is deleted behind a progress dialog.
    /// </summary>
    public override void OnCompleted(JobResult result)
    {
        ArgumentNullException.ThrowIfNull(result, nameof(result));
        _measurementNode.BackgroundJob = null;
        if (result.WasCancelled)
        {
            var task = new DeleteMeasurementTask(_measurementNode, DeletionLevel.PreProcessedAndSynchronized, true);
            var dialog = new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), task);
            dialog.ShowDialog();
            return;
        }

        Warnings.ForEach(_measurementNode.BackgroundJobMessages.Add);
        // A failure keeps the warnings plus an exception message on the node before the data is
        // deleted, so the user can still see why the job failed.
        if (result.HasFailed)
        {
            var message = new BackgroundJobException(BackgroundJobType.Preprocessing, result.Exception!);
            _measurementNode.BackgroundJobMessages.Add(message);
            var task = new DeleteMeasurementTask(_measurementNode, DeletionLevel.PreProcessedAndSynchronized, true);
            var dialog = new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), task);
            dialog.ShowDialog();
            return;
        }

        var preprocessingDir = SafeGetPreprocessingDirectory();
        // The settings are written only after success, into the folder the run used.
        _preprocessingSettings.WriteSettings(Path.Combine(preprocessingDir.FullName, "PreprocessingSettings.js"));
        _measurementNode.UpdatePreprocessedDataContentStatus();

        var followUpJob = FollowUpJob;
        if (followUpJob is not null)
        {
            _measurementNode.BackgroundJob = followUpJob;
            JobQueues.Enqueue(followUpJob);
        }
    }

    /// <summary>
    /// Numbers are formatted with the invariant culture, so the log reads the same on every system
    /// locale. The trolley entry count again comes from the first trolley data set, matching
    /// RunJob.
    /// </summary>
    private static void LogSettings(FileLogger logger, ImportedRawData rawData, PreprocessingSettings settings)
    {
        var scannerGeometry = rawData.Scanner;
        var scannerConfigurationLastModified = rawData.GetScannerFileLastWriteTime();
        foreach (var scanner in scannerGeometry.Devices)
        {
            logger.Info(string.Format(
                CultureInfo.InvariantCulture,
                "Scanner geometry: position [ScannerDq={0}, ScannerDh={1}, ScannerDs={2}], orientation [ScannerCalibrationZ={3}, ScannerCalibrationY={4}, ScannerCalibrationX={5}] file from {6:f}",
                scanner.ScannerDq,
                scanner.ScannerDh,
                scanner.ScannerDs,
                scanner.ScannerCalibrationZ,
                scanner.ScannerCalibrationY,
                scanner.ScannerCalibrationX,
                scannerConfigurationLastModified));
        }

        var scanPointsPerFile = settings.ScanPointsPerFile;
        logger.Info("Filter inclination       : " + settings.FilterInclination.ToString());
        logger.Info("Filter trolley components: " + settings.IgnoreTrolleyComponents.ToString());
        logger.Info(string.Format(CultureInfo.InvariantCulture, "Filter min/max distance  : {0} <= d <= {1}", settings.MinScanPointDistance, settings.MaxScanPointDistance));
        logger.Info(string.Format(CultureInfo.InvariantCulture, "Filter min point distance: {0}", settings.FilterMinInterPointDistance ? settings.MinInterPointDistance.ToString(CultureInfo.InvariantCulture) : "false"));
        var trolley = rawData.TrolleyData.Values.First();
        logger.Info("Scan points per file     : " + scanPointsPerFile);
        logger.Info($"Trolley data has {trolley.Count} entries.");
    }

    /// <summary>
    /// Skips the line when the total is 0, which also avoids dividing by zero. For example, 1500 of
    /// 60000 points logs "Removed      1500 (2.50 %) reason", with the count padded to 9
    /// characters.
    /// </summary>
    private static void LogRemovedPointsPercentage(FileLogger logger, long removed, long total, string reason)
    {
        if (total > 0)
        {
            double percentRemoved = (double)removed / total;
            string log = string.Format(CultureInfo.InvariantCulture, "Removed {0,9} ({1,7:P}) {2}", removed, percentRemoved, reason);
            logger.Info(log);
        }
    }
}
