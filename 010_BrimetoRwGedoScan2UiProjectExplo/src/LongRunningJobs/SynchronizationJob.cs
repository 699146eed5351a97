/*
 * Runs a background job that turns preprocessed laser-scan files of one measurement into
 * world-coordinate point clouds along a measured track, then updates the project once the job
 * ends. On the background thread, the job builds a synchronization service from the preprocessed
 * data and the track, and counts all scan points so progress can span every file. It then streams
 * each file's transformed points into a new database scan, saves the database, stores the relevant
 * track section and re-transforms any related camera images. OnCompleted then applies the packed
 * result to the measurement node, the project tree and the project metadata, or rolls back on
 * cancellation or failure.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Sde;
using Brimeto.Sde.Ext;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.Wpf.Core;
using System.Windows;
using Brimeto.Rw.OxyPlotExtensions;

// ReSharper disable StringLiteralTypo

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;

/// <summary>
/// Must be constructed while a project is open, because the database and the preprocessed directory
/// are taken from the current project in the constructor and the log file is written into that
/// directory.
/// </summary>
public class SynchronizationJob : UiBackgroundJobBase
{
    /// <summary>
    /// Written into the measurement's own preprocessed directory, so each measurement keeps a
    /// separate synchronization log.
    /// </summary>
    public const string SynchronizationLogFile = "synchronization.log";

    private readonly string _uniqueName;
    private readonly SynchronizationMode _mode;
    private readonly BSplineTrackWithSyncPoints _track;
    private readonly Database _database;
    /// <summary>
    /// Created on demand by SafeGetPreprocessingDirectory, so the log file path is always valid
    /// even for a measurement without preprocessed output yet.
    /// </summary>
    private readonly DirectoryInfo _preprocessedDataDirectory;

    private PreprocessedData? _preprocessedData;
    /// <summary>
    /// Point total and running count are shared by all files of one run, so progress runs once from
    /// 0 to 100 across the whole measurement rather than per file.
    /// </summary>
    private long _totalPoints;
    private long _synchronizedPoints;
    /// <summary>
    /// Starts at -1 so the first computed percentage, even 0, is reported.
    /// </summary>
    private int _progress;

    /// <summary>
    /// Passes measurementNode?.PreprocessedData so a null node still reaches the ThrowIfNull check
    /// of the other constructor instead of failing here.
    /// </summary>
    public SynchronizationJob(MeasurementNodeViewModel measurementNode, SynchronizationMode mode, BSplineTrackWithSyncPoints track)
        : this(measurementNode, measurementNode?.PreprocessedData, mode, track)
    { }

    public SynchronizationJob(MeasurementNodeViewModel measurementNode, PreprocessedData? preprocessedData, SynchronizationMode mode, BSplineTrackWithSyncPoints track)
        : base(JobQueueType.SynchronizeTrajectory, nameof(SynchronizationJob))
    {
        ArgumentNullException.ThrowIfNull(measurementNode);
        var currentProject = GedoScan2Project.Current ?? throw new InvalidOperationException("no project open");
        _uniqueName = measurementNode.UniqueName;
        _mode = mode;
        _track = track ?? throw new ArgumentNullException(nameof(track));
        _database = currentProject.Database;
        _preprocessedDataDirectory = SafeGetPreprocessingDirectory();
        TargetMeasurementNode = measurementNode;
        _preprocessedData = preprocessedData;
        // In TrackRecalcRegenerate mode the node's earlier messages are kept; every other mode
        // starts with an empty message list.
        if (mode != SynchronizationMode.TrackRecalcRegenerate)
            TargetMeasurementNode.BackgroundJobMessages.Clear();
    }

    public MeasurementNodeViewModel TargetMeasurementNode { get; }
    /// <summary>
    /// The parent node is used to find the related images and to detach the measurement node after
    /// a cancelled first synchronization.
    /// </summary>
    public ParentMeasurementNodeViewModel? ImuParentNode => TargetMeasurementNode.MotherNode;

    public override JobResult RunInBackgroundThread()
    {
        // Data attached to the node at run time takes precedence over the value given to the
        // constructor, which stays in use only when the node has none.
        if (TargetMeasurementNode.PreprocessedData is not null)
            _preprocessedData = TargetMeasurementNode.PreprocessedData;
        var syncLogFile = Path.Combine(_preprocessedDataDirectory.FullName, SynchronizationLogFile);
        using var logger = new FileLogger(typeof(SynchronizationJob), syncLogFile);
        logger.Info(FormattableString.Invariant($"Synchronization '{_uniqueName}' at {DateTimeOffset.Now:F}"));
        logger.Info($"{Appdata.ApplicationDisplayName} (Version {Wpf.Core.Utilities.GetPublishedVersion()})");
        // Created before the scan files are gathered, so a measurement without preprocessed data
        // fails here with InvalidOperationException before any work is done.
        var synchronizationService = CreateSynchronizationService(logger);

        logger.Info("Create relevant track section with updated sensor values");
        var relevantTrackSection = synchronizationService.GetRelevantTrackSectionWithUpdatedSensorValues();
        // The logged length is end station minus begin station, e.g. 1250.000 - 812.500 gives
        // "437.500m".
        logger.Info(FormattableString.Invariant($"Relevant section is {relevantTrackSection.LocalEndStation - relevantTrackSection.LocalBeginStation:F3}m"));

        logger.Info("Gather preprocessed scan files...");
        var scpFiles = GetScpFiles();
        // Every file is opened once just to read its point count, so the progress percentage has a
        // fixed denominator before synchronizing starts.
        _totalPoints = ReadTotalNumberOfScanPoints(scpFiles);
        _synchronizedPoints = 0;
        _progress = -1;
        var totalFileSize = scpFiles.Sum(s => s.Length);
        logger.Info($"Found {scpFiles.Length} files with {_totalPoints} scan points ({FileUtils.SizeInBytesString(totalFileSize)})");
        logger.Info(new string('-', 80));
        var importedScanMetaData = new List<SdeScanMetaData>();
        foreach (var scpFile in scpFiles)
        {
            // Cancellation only stops between files here; SynchronizeScan and its point loop check
            // the token again so a file in progress is abandoned and not added to the imported
            // list.
            if (CancellationToken.IsCancellationRequested)
                break;

            logger.Info($"Synchronizing '{scpFile.Name}' ({FileUtils.SizeInBytesString(scpFile.Length)})...");
            try
            {
                var metadata = SynchronizeScan(synchronizationService, scpFile, logger, CancellationToken);
                if (metadata is not null)
                    importedScanMetaData.Add(metadata);
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Rethrown after logging so the job ends with this exception and the failure is
                // also recorded in the synchronization log.
                throw;
            }
        }

        logger.Info("Save SDE database...");
        // Saved before the cancellation check, so scans already written are in the saved database
        // and must be removed explicitly below.
        _database.Save((ProgressionDelegate?)null, IntPtr.Zero);
        logger.Info(new string('-', 80));

        if (CancellationToken.IsCancellationRequested)
        {
            logger.Warning("Job cancelled");
            // Only scans that finished completely were added to importedScanMetaData, so these are
            // exactly the scans this run created; the database is saved again afterwards to
            // persist the removal.
            foreach (var metadata in importedScanMetaData)
            {
                var scan = _database.GetScan(metadata.ScanId);
                logger.Info($"Remove scan '{metadata.Name}' (ID {metadata.ScanId})");
                Database.RemoveId(scan);
            }
            _database.Save((ProgressionDelegate?)null, IntPtr.Zero);
            return JobResult.Cancelled;
        }

        var storedTrackPath = StoreTrackToDisk(relevantTrackSection, logger);
        // Runs only after a successful point import; a missing or failing image transform yields
        // null and does not fail the job.
        var newImagesNode = FindAndProcessRelatedImages(relevantTrackSection, synchronizationService.ScanGeometry, logger);

        var result = new SynchronizationJobResult(importedScanMetaData, synchronizationService.ScanGeometry, storedTrackPath, newImagesNode);
        logger.Info("Synchronization completed.");

        return new JobResult(result);
    }

    private DirectoryInfo SafeGetPreprocessingDirectory()
    {
        // The directory is named after the measurement's unique name below the project's
        // preprocessed directory.
        var directoryPath = Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, _uniqueName);
        var dir = new DirectoryInfo(directoryPath);
        if (!dir.Exists)
        {
            dir.Create();
            // A new DirectoryInfo is taken after Create because an existing instance can keep
            // reporting its earlier, cached state.
            dir = new DirectoryInfo(directoryPath);
        }
        return dir;
    }

    private static long ReadTotalNumberOfScanPoints(IEnumerable<FileInfo> scpFiles)
    {
        long sum = 0;
        foreach (var scpFile in scpFiles)
        {
            using var stream = scpFile.OpenRead();
            using var reader = new PreprocessedScanPointReader(stream);
            sum += reader.Count;
        }
        return sum;
    }

    private FileInfo[] GetScpFiles()
        => _preprocessedData?.EnumeratePreprocessedScans().ToArray() ?? Array.Empty<FileInfo>();

    private SynchronizationService CreateSynchronizationService(FileLogger logger)
    {
        // Gather required settings
        var preprocessedData = _preprocessedData ?? throw new InvalidOperationException($"Cannot synchronize '{_uniqueName}', no preprocessed data found");
        var scanGeometry = preprocessedData.Scanner;
        // The write time of the scanner file is logged with the geometry so the log shows which
        // calibration was in force.
        var geometryChangedUtc = preprocessedData.GetScannerFileLastWriteTime();
        foreach (var device in scanGeometry.Devices)
            logger.Info(string.Format(
                CultureInfo.InvariantCulture,
                "Scanner geometry: position [ScannerDq={0}, ScannerDh={1}, ScannerDs={2}], " +
                "orientation [ScannerCalibrationZ={3}, ScannerCalibrationY={4}, ScannerCalibrationX={5}] " +
                "file from {6:f}",
                device.ScannerDq, device.ScannerDh, device.ScannerDs,
                device.ScannerCalibrationZ, device.ScannerCalibrationY, device.ScannerCalibrationX,
                geometryChangedUtc));

        // An invalid geometry only adds a warning; synchronization still goes on with it.
        if (scanGeometry.Validate() != ScanGeometryState.Valid)
            Warnings.Add(BackgroundJobWarning.InconsistentScanGeometry);

        var trolleyData = preprocessedData.TrolleyData;
        var sweepScansMaxDistance = AppSettings.Default.SynchronizationSweepMaxDistance;
        // Pause regions are filled only when the full-360-degree sweep setting is off.
        var fillPauseRegions = !AppSettings.Default.SynchronizationSweepFull360Degree;
        logger.Info($"Mode: {_mode}");
        logger.Info(string.Format(NumberFormatInfo.InvariantInfo, "Sweep scans max. distance {0:0.###}m fillPauseRegions={1}", sweepScansMaxDistance, fillPauseRegions));
        var synchronizationService = new SynchronizationService(scanGeometry, _mode, trolleyData, _track, sweepScansMaxDistance, fillPauseRegions);

        logger.Info("Synchronization points are reversed along track? " + synchronizationService.IsTrackReversed);

        var correction = synchronizationService.OdometerCorrection;
        var linearCorrectionFactors = correction.LinearCorrectionFactors.ToArray();
        // Trolley odometer values, spline distances and synchronization points share one index;
        // the correction factor for point i is read at i - 1, so the first point has no scale and
        // is logged without one.
        for (var i = 0; i < synchronizationService.SynchronizationPoints.Length; i++)
        {
            var synchPoint = synchronizationService.SynchronizationPoints[i];
            var trolleyOdometer = correction.TrolleyOdometers[i];
            var splineTravelDistance = correction.SplineTravelDistances[i];

            var text = FormattableString.Invariant($"  {synchPoint}: odo is {trolleyOdometer:F3}m, spline length (odometer rail) is {splineTravelDistance:F3}m");
            if (i == 0)
            {
                logger.Info(text);
            }
            else
            {
                var scaleFactorAbs = Math.Abs(linearCorrectionFactors[i - 1]);
                logger.Info(text + FormattableString.Invariant($" (scale {scaleFactorAbs:P})"));
                // A scale that is off from 1 by more than 5 percent is flagged, e.g. 1.07 (107.00
                // %) warns while 0.96 (96.00 %) does not; the absolute value is compared, so the
                // sign of the factor does not matter.
                if (Math.Abs(scaleFactorAbs - 1.0) > 0.05)
                {
                    logger.Warning("Excessive odometer correction (odometer sensor value does not match traveled length of the rail)!");
                    var excessiveCorrection = BackgroundJobWarning.ExcessiveOdometerCorrection;
                    // The warning is added only once per job, however many sections exceed the
                    // limit.
                    if (!Warnings.Contains(excessiveCorrection))
                        Warnings.Add(excessiveCorrection);
                }
            }
        }
        return synchronizationService;
    }

    /// <summary>
    /// Returns null when cancelled or when the file gave no point, so the caller adds no metadata
    /// for it and the cancel branch has nothing to remove for it.
    /// </summary>
    private SdeScanMetaData? SynchronizeScan(SynchronizationService sync, FileInfo scpFile, FileLogger logger, CancellationToken ct)
    {
        if (ct.IsCancellationRequested)
            return null;

        using var fs = scpFile.OpenRead();
        using var reader = new PreprocessedScanPointReader(fs);
        // One scan stream, and so one database scan, is created per preprocessed file.
        using var scanStream = new ScanStream2(_database, 1024);
        var sw = Stopwatch.StartNew();
        var scanId = SynchronizeScanPoints(reader, sync, scanStream, ct);
        sw.Stop();
        if (ct.IsCancellationRequested || scanId is null)
            return null;

        var count = scanId.PointCount;
        var seconds = sw.Elapsed.TotalSeconds;
        // Throughput is points divided by elapsed seconds, e.g. 2,000,000 points in 4 s is logged
        // as "500 k pts/s".
        var pointsPerSecond = count / seconds;
        logger.Info($"  {count} points in {seconds:f3} s ({pointsPerSecond / 1000d:F0} k pts/s)");

        // ignore any device ID and take only name of preprocessed file
        var name = Path.GetFileNameWithoutExtension(scpFile.Name);
        // The scan is tagged with the database scan ID, the measurement's unique name and the file
        // name without its extension.
        return new SdeScanMetaData(scanId.Id, _uniqueName, name);
    }

    private ScanId? SynchronizeScanPoints(PreprocessedScanPointReader reader, SynchronizationService sync, ScanStream2 scanStream, CancellationToken ct)
    {
        var isFirst = true;
        var ox = 0.0;
        var oy = 0.0;
        var oz = 0.0;

        Action<ScanStream2, ScanPoint3D, double, double, double> storePoint;
        // Colour from the reflection value is written only when the scanner is not of the generic
        // horizontal type and high-resolution reflections are enabled; otherwise only intensity is
        // stored.
        if (sync.ScanGeometry.ScannerType != ScannerType.ScannerGenericHorizontal &&
            AppSettings.Default.LoadHighResolutionReflections)
        {
            storePoint = StorePointWithColor;
        }
        else
        {
            storePoint = StorePointWithIntensity;
        }
        
        // synchronize all points
        var deviceId = reader.DeviceId;
        var pointsIn = reader.ReadAll();
        // Each point is turned into world coordinates for the device recorded in the file, using
        // the track and odometer correction held by the service.
        var pointsOut = sync.TransformToWorld(pointsIn, deviceId);
        foreach (var pointOut in pointsOut)
        {
            if (ct.IsCancellationRequested)
                return null;

            // To reduce precision errors a global shift is applied (separate center for each scan). The position of the synchronized point
            // on track is used as a center to compute a shifted point cloud.
            // Furthermore the shifted center is stored with each scan because the importer (CSF)
            // can apply the offset center on top (for each scan group).
            if (isFirst)
            {
                // The offset is fixed by the first transformed point and then used for every point
                // of this scan, so all points of one scan share one centre.
                GetScanOffset(pointOut, out ox, out oy, out oz);
                isFirst = false;
            }

            // write shifted position but unchanged intensity to new scan (fused from all single ones or added below
            // to a global scan stream if the hardware is fixed)
            storePoint(scanStream, pointOut, ox, oy, oz);
            // The post-increment tests the count before adding, so progress is checked at the 1st,
            // 1001st, 2001st point and so on; with 50,000 points in total, the point at count 1000
            // gives (int)(100 * 1001 / 50000) = 2.
            if (_synchronizedPoints++ % 1000 == 0)
            {
                var currentProgress = (int)(100.0 * _synchronizedPoints / _totalPoints);
                // Only a rising percentage is reported, so the callback sees each whole value at
                // most once across all files.
                if (currentProgress > _progress)
                {
                    _progress = currentProgress;
                    ProgressCallback.Report(currentProgress);
                }
            }
        }

        if (isFirst)
            // flag it as invalid if no synch point has been written to the scans
            return null;

        var scan = scanStream.Close();
        // The shift subtracted from every point is stored as the scan position, so adding it back
        // gives the world coordinates again.
        scan.PositionInMeter = new Point3D(ox, oy, oz);
        return scan;

        static void StorePointWithIntensity(ScanStream2 stream, ScanPoint3D p, double ox, double oy, double oz)
        {
            stream.AddPoint(p.X - ox, p.Y - oy, p.Z - oz, p.Intensity);
        }

        static void StorePointWithColor(ScanStream2 stream, ScanPoint3D p, double ox, double oy, double oz)
        {
            IntensityColorMap.Default.ReflectionToRgb(p.Reflection, out var r, out var g, out var b);
            stream.AddPoint(p.X - ox, p.Y - oy, p.Z - oz, p.Intensity, r, g, b);
        }
    }

    /// <summary>
    /// Projects the point onto the track and uses the track centre at that station as offset; if
    /// the projection fails the point itself becomes the offset, e.g. a world point (5000123.4,
    /// 600010.2, 250.0) with centre (5000120.0, 600010.0, 249.5) is stored as (3.4, 0.2, 0.5).
    /// </summary>
    private void GetScanOffset(ScanPoint3D scanPoint, out double dx, out double dy, out double dz)
    {
        if (_track.Track.TryProject(true, scanPoint.Point, true, out var projection))
        {
            var point = projection.TrackCenter;
            dx = point.X;
            dy = point.Y;
            dz = point.Z;
        }
        else
        {
            dx = scanPoint.X;
            dy = scanPoint.Y;
            dz = scanPoint.Z;
        }
    }

    private string StoreTrackToDisk(BSplineTrack relevantTrackSection, FileLogger logger)
    {
        logger.Info("Store relevant track section");
        string trackPath;
        // RecalcOnly and TrackRecalcRegenerate save the relevant section with null as the third
        // argument; every other mode also passes the full track.
        switch (_mode)
        {
            case SynchronizationMode.RecalcOnly:
            case SynchronizationMode.TrackRecalcRegenerate:
                trackPath = TrackService.SaveTrackWithMeasurement(relevantTrackSection, TargetMeasurementNode, null);
                break;
            default:
            {
                var plSectionToImport = _track.Track;
                trackPath = TrackService.SaveTrackWithMeasurement(relevantTrackSection, TargetMeasurementNode, plSectionToImport);
                break;
            }
        }
        logger.Info($"Track section saved at '{trackPath}'");
        return trackPath;
    }

    /// <summary>
    /// Each missing step (no parent, no images root, no node created from the parent, no camera
    /// metadata, failed transform) ends with null, and only the last two are logged as a warning.
    /// </summary>
    private ImageCollectionNodeViewModel? FindAndProcessRelatedImages(BSplineTrack relevantTrackSection, ScanGeometry scanGeo, FileLogger logger)
    {
        var parentNode = ImuParentNode;
        var imagesRootNode = ProjectExplorerTool.Instance.ImagesRootNode;
        if (parentNode is null || imagesRootNode is null)
            return null;

        var relatedImagesNode = imagesRootNode.FirstOrDefault(f => f.WasCreatedFrom(parentNode));
        if (relatedImagesNode is null)
            return null;

        if (relatedImagesNode.ImsCameraMeasurementMetadata is null || !relatedImagesNode.TryTransform(relevantTrackSection, scanGeo, out var images))
        {
            var warning = $"Found related images node '{relatedImagesNode.Name}', but re-processing failed?";
            logger.Warning(warning);
            return null;
        }

        logger.Info("Transform related GEDO images...");
        var imagesUniqueName = _uniqueName;
        // The new images directory is named after the measurement, so a repeated synchronization
        // writes into the same folder and replaces its data.
        var imagesPath = Path.Combine(GedoScan2Project.Current.ImagesDirectory, imagesUniqueName);
        if (Directory.Exists(imagesPath))
            logger.Warning($"Images directory '{imagesPath}' already exists! Data will be replaced.");
        else
            Directory.CreateDirectory(imagesPath);

        // make new images transform node
        var metadata = relatedImagesNode.ImsCameraMeasurementMetadata;
        var newImagesNode = new ImageCollectionNodeViewModel(imagesUniqueName, images, metadata);
        // store data for synchronized images
        ImagesImport.SaveMetadata(images, imagesPath);
        // Metadata is written twice into the same folder: once for the transformed images and once
        // for the measurement together with the camera geometry.
        ImagesImport.SaveMetadata(TargetMeasurementNode, metadata.CameraGeometry, imagesPath);
        logger.Info($"New image node stored as '{imagesUniqueName}'");

        return newImagesNode;
    }

    /// <summary>
    /// Runs after the background work; the order matters because warnings are copied only when the
    /// job was not cancelled, and project updates happen only when it neither was cancelled nor
    /// failed.
    /// </summary>
    public override void OnCompleted(JobResult result)
    {
        if (result is null)
            throw new ApplicationException("job result is null");

        // 1) update of the measurement node: set fresh metadata that includes the sde info and point group metadata. Also discard any pending changes in there (e.g. removed point groups)
        // 2) update project metadata
        TargetMeasurementNode.BackgroundJob = null;
        if (result.WasCancelled)
        {
            // A node with a fix point selection but no preprocessed data is taken to be in its
            // first synchronization; after cancelling it has no usable content, so it is detached
            // from its parent and deleted without a dialog.
            if (TargetMeasurementNode.PreprocessedData is null && TargetMeasurementNode.FixPointSelection is not null)
            {
                // remove node from project explorer since it is in an invalid state
                ImuParentNode?.Nodes.Remove(TargetMeasurementNode);
                TargetMeasurementNode.DeleteSelfCommand.Execute("NoDialog");
            }

            TargetMeasurementNode.Metadata = null;
            return;
        }

        Warnings.ForEach(TargetMeasurementNode.BackgroundJobMessages.Add);

        if (result.HasFailed)
        {
            var error = new BackgroundJobException(BackgroundJobType.Synchronization, result.Exception);
            TargetMeasurementNode.BackgroundJobMessages.Add(error);
            // Clearing the metadata on failure leaves the node without synchronization results,
            // just as after a cancel.
            TargetMeasurementNode.Metadata = null;
            return;
        }

        UpdateScanOfficeProject(result);
    }

    private void UpdateScanOfficeProject(JobResult result)
    {
        var project = GedoScan2Project.Current;
        if (project is null)
            return;

        // The cast is safe only on this path, because RunInBackgroundThread builds a
        // SynchronizationJobResult for every successful run.
        var jobResult = (SynchronizationJobResult)result.Result!;

        // 1) update of the measurement node: set fresh metadata that includes the sde info and point group metadata.
        //    Also discard any pending changes in there (e.g. removed point groups)

        // set point selection metadata if synchronization was called first time
        PointSelectionMetaData? selectionMetaData = null;
        // Same first-synchronization test as in OnCompleted; only then are the local coordinates,
        // target offsets and header of the fix point selection kept in the metadata.
        if (TargetMeasurementNode.PreprocessedData is null && TargetMeasurementNode.FixPointSelection is not null)
        {
            selectionMetaData = new PointSelectionMetaData(
                TargetMeasurementNode.FixPointSelection.LocalCoordinates.ToDictionary(p => p.Key, p => p.Value.Coordinate),
                TargetMeasurementNode.FixPointSelection.LocalCoordinates.ToDictionary(p => p.Key, p => p.Value.TargetOffset),
                TargetMeasurementNode.FixPointSelection.Header);
        }

        // refresh imu node metadata
        var measurementMetaData = new MeasurementMetadata(TargetMeasurementNode.Header, _mode, _track, jobResult.Scanner, selectionMetaData);
        TargetMeasurementNode.Metadata = measurementMetaData;
        // The track node points to the file written by StoreTrackToDisk during the background run.
        TargetMeasurementNode.TrackNode = new TrackNodeViewModel(jobResult.TrackFile, false);

        // add scan point groups to scan office
        foreach (var scanMetadata in jobResult.ImportedScans)
        {
            // Point count and bounds are read back from the saved database scan, so the node shows
            // what was actually stored.
            var scan = _database.GetScan(scanMetadata.ScanId);
            var pointCount = scan.PointCount;
            var bounds = scan.BoundingBox;
            var scanNode = new ScanNodeViewModel(measurementMetaData, scanMetadata, pointCount, bounds);
            TargetMeasurementNode.Add(scanNode);

            project.SdeMetaDataDictionary.Add(scanMetadata.ScanId, scanMetadata);
        }

        // when converting a relevant section, add node for images
        var projExplorerTool = ProjectExplorerTool.Instance;
        if (projExplorerTool?.ImagesRootNode is not null && jobResult.NewImagesNode is not null)
            projExplorerTool.ImagesRootNode.Add(jobResult.NewImagesNode);

        // update the node use for the registration into Scan Office
        projExplorerTool?.Analysis3DRootNode?.Synchronize();

        // Saved last, after metadata, scan nodes, image node and analysis node are all updated, so
        // the saved project reflects the complete result.
        project.Save();
    }

    /// <summary>
    /// Carries the background results to OnCompleted; ToArray copies the imported scan list so
    /// later changes to the source list do not affect the result.
    /// </summary>
    private readonly struct SynchronizationJobResult
    {
        public SynchronizationJobResult(IEnumerable<SdeScanMetaData> importedScans, ScanGeometry scanner, string trackFile, ImageCollectionNodeViewModel? newImagesNode)
        {
            ImportedScans = importedScans.ToArray();
            Scanner = scanner;
            TrackFile = trackFile;
            NewImagesNode = newImagesNode;
        }

        public SdeScanMetaData[] ImportedScans { get; }
        public ScanGeometry Scanner { get; }
        public string TrackFile { get; }
        public ImageCollectionNodeViewModel? NewImagesNode { get; }
    }
}
