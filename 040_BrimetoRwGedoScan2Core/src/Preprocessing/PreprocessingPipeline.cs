/*
 * Turns raw scans into prepared scan points for one device at a time, streamed lazily to the
 * caller. Initialize must run first: it builds the raw scan partitioner and loads the metadata
 * that ProcessScans needs for its point total and device list. ProcessScans pulls raw scan lines
 * from the partitioner, processes each with the supplied scan line processor and yields its
 * points. Along the way it keeps the best-filled valid line as the characteristic one and reports
 * percent progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing;

/// <summary>
/// Service to process scans from raw (input) scan data until prepared scans (ready for use in track detection).
/// </summary>
public class PreprocessingPipeline(IFileLogger logger, bool loadHighResolutionReflection)
{
    private readonly IFileLogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Created by Initialize and used by ProcessScans and Warnings; it stays null if Initialize
    /// returns early on cancellation.
    /// </summary>
    private RawScanPartitioner? _rawScanPartitioner;

    /// <summary>
    /// Determines whether the LargeReflection field is loaded.
    /// </summary>
    /// <remarks>
    /// See <see cref="RawScanDataSieves.LargeReflection"/> for details.
    /// </remarks>
    public bool LoadHighResolutionReflection { get; } = loadHighResolutionReflection;

    /// <summary>
    /// The metadata of the scan set being processed. Await <see cref="Initialize"/> for it to be initialized.
    /// </summary>
    /// <remarks>PointCount is 0 until fully initialized.</remarks>
    public ScansMetadata? ScansMetadata { get; private set; }

    /// <summary>
    /// A characteristic scan line initialized after processing is done. Before that it is <c>null</c>.
    /// </summary>
    public ProcessedScanLine? CharacteristicScanLine { get; private set; }

    /// <summary>
    /// Diagnostic warnings for mapping raw scan point data to processed (prepared) scan points.
    /// </summary>
    /// <remarks>
    /// Should only be accessed after <see cref="Initialize"/> has finished.
    /// </remarks>
    public IEnumerable<BackgroundJobWarning> Warnings => _rawScanPartitioner?.Warnings ?? [];

    /// <summary>
    /// Does any preparatory work like reading raw data until it's ready to stream scan points.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public void Initialize(IScanReader? scanReader, IRawScan[]? scans, CancellationToken ct)
    {
        // A cancelled token returns before any checks and leaves ScansMetadata null, so a later
        // ProcessScans throws InvalidOperationException.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        // A reader that is not properly installed is reported with the same ArgumentNullException
        // as a missing one.
        if (scanReader is null or { IsProperlyInstalled: false })
        {
            throw new ArgumentNullException(nameof(scanReader));
        }

        ArgumentNullException.ThrowIfNull(scans);

        _logger.Info("Scans: Reading metadata...");

        _rawScanPartitioner = new RawScanPartitioner(scanReader, scans, LoadHighResolutionReflection);
        ScansMetadata = _rawScanPartitioner.LoadScansMetadata(ct);

        // Cancellation after loading keeps the metadata but skips the log output below.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        _logger.Info($"Scans: {ScansMetadata.PointCount} scan points");

        foreach (int deviceId in ScansMetadata.DeviceIds)
        {
            long[] triggers = ScansMetadata.GetTriggers(deviceId);

            _logger.Info($"Scans: {triggers.Length} trigger [{string.Join(", ", triggers)}] (not necessarily complete)");
        }
    }

    /// <summary>
    /// Processes the input (and using the output writer), saving the final output.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    public IEnumerable<PreprocessedScanPoint> ProcessScans(int deviceId, TrolleyDataProcessor trolleyDataProcessor,
        IScanLineProcessor scanLineProcessor, IProgress<int>? progressCallback, CancellationToken ct)
    {
        // Because this method is an iterator, these checks and their exceptions happen on the
        // first MoveNext, not when the method is called.
        ArgumentNullException.ThrowIfNull(trolleyDataProcessor);
        ArgumentNullException.ThrowIfNull(scanLineProcessor);

        // Both processors must belong to the requested device.
        if (deviceId != trolleyDataProcessor.DeviceId
            || deviceId != scanLineProcessor.DeviceId)
        {
            throw new ArgumentException($"deviceId {deviceId} != {trolleyDataProcessor.DeviceId}");
        }

        if (ScansMetadata == null)
        {
            throw new InvalidOperationException("Call initialize first");
        }

        if (ct.IsCancellationRequested)
        {
            yield break;
        }

        // divide all scan points by the number of devices - as much of this is expected to run in parallel,
        // thus the process is as fast as the first process to finish (if they start in the same time)...
        long total = ScansMetadata.PointCount;
        // Each device's progress count starts at its share of the total, e.g. a total of 900 with
        // 3 devices gives starting counts 0, 300 and 600. A device missing from DeviceIds gets
        // index -1 and a negative start.
        int deviceIndex = Array.IndexOf(ScansMetadata.DeviceIds, deviceId);
        long processed = deviceIndex * total / scanLineProcessor.NumberOfDevices;

        int progress = -1;
        LongInterval[] regionsOfInterest = trolleyDataProcessor.RegionsOfInterest;

        foreach (RawScanLine scanLine in _rawScanPartitioner!.EnumerateAllScanLines(deviceId, _logger, ct))
        {
            if (ct.IsCancellationRequested)
            {
                yield break;
            }

            ProcessedScanLine processedScanLine = scanLineProcessor.Process(scanLine);

            // The fill factor comparison runs first, and the line replaces the current one only if
            // it also passes the region-of-interest check. The property persists across calls, so
            // it holds the best line over every device processed by this instance.
            if (CharacteristicScanLine is null || CharacteristicScanLine.FillFactor < processedScanLine.FillFactor)
            {
                if (IsValidCharacteristicLine(processedScanLine, regionsOfInterest))
                {
                    CharacteristicScanLine = processedScanLine;
                }
            }

            // A line's points are yielded before progress is advanced, so the reported percent
            // trails the consumer by one line.
            foreach (PreprocessedScanPoint scanPoint in processedScanLine.ScanPoints)
            {
                yield return scanPoint;
            }

            // Progress counts the line's raw points, matching the raw total in the metadata rather
            // than the number of prepared points yielded.
            processed += processedScanLine.RawScanPointsCount;
            progress = UpdateProgress(processed, total, progressCallback, progress);
        }
    }

    private static int UpdateProgress(long processed, long total, IProgress<int>? progressCallback, int progress)
    {
        // Example: 450 of 900 gives 50, which is reported only if above the last value; the new
        // value is returned either way.
        int progressPercent = (int)(100.0 * processed / total);
        if (progressPercent > progress)
        {
            progressCallback?.Report(progressPercent);
        }

        return progressPercent;
    }

    private static bool IsValidCharacteristicLine(ProcessedScanLine processedScanLine,
        LongInterval[] regionsOfInterest)
    {
        // A line with no points is never characteristic.
        int count = processedScanLine.ScanPoints.Length;

        if (count == 0)
        {
            return false;
        }

        // Only the timestamps of the first and last points are tested, so a line is rejected when
        // either end falls inside a region of interest.
        long start = processedScanLine.ScanPoints[0].Timestamp;
        long end = processedScanLine.ScanPoints[count - 1].Timestamp;

        foreach (LongInterval region in regionsOfInterest)
        {
            if (region.Contains(start) || region.Contains(end))
            {
                return false;
            }
        }

        return true;
    }
}
