/*
 * Converts the raw trolley log of one device into scanner time and derives the time regions later
 * processing relies on. `PrepareTrolleyData` works on a copy (optionally with inclination
 * filtered), pairs the trolley's go/stop trigger items with the scanner triggers of `DeviceId` to
 * get a time offset, and shifts every item's timestamp by it. It then records start and end times
 * and the scanner-off, reverse-drive, low-velocity, evacuation-pause and region-of-interest
 * intervals. Finally it removes unsynchronized and duplicate synchronization points and
 * reverse-drive measurements. All result properties stay unset until `PrepareTrolleyData` runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.Utils;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing;

public class TrolleyDataProcessor
{
    /// <summary>
    /// Passed as the threshold to `EnumerateLowVelocityIntervals`.
    /// </summary>
    public const double MinVelocityMeterPerSecond = 0.001;

    private readonly TrolleyData _originalData;
    private readonly bool _filterInclination;
    /// <summary>
    /// May be null when the caller supplies none; it is passed unchanged to
    /// `RemoveUnsynchronousSynchronizationPoints`.
    /// </summary>
    private readonly string[] _imuSynchronizationPoints;

    public TrolleyDataProcessor(int deviceId, TrolleyData originalData, bool filterInclination, string[] imuSynchronizationPoints = null)
    {
        DeviceId = deviceId;
        _originalData = originalData ?? throw new ArgumentNullException(nameof(originalData));
        _filterInclination = filterInclination;
        Warnings = new List<BackgroundJobWarning>();
        _imuSynchronizationPoints = imuSynchronizationPoints;
    }

    public int DeviceId { get; }
    public long TrolleyFileStart { get; private set; }
    public long TrolleyFileEnd { get; private set; }
    /// <summary>
    /// These arrays are null until `PrepareTrolleyData` has run and are replaced on every call.
    /// </summary>
    public LongInterval[] ScannerOffRegions { get; private set; }
    public LongInterval[] ReverseDriveRegions { get; private set; }
    public LongInterval[] LowVelocityRegions { get; private set; }
    public LongInterval[] EvacPauseRegions { get; private set; }
    public LongInterval[] RegionsOfInterest { get; private set; }
    public List<BackgroundJobWarning> Warnings { get; }

    public TrolleyData PrepareTrolleyData(ScansMetadata scansMetadata, IFileLogger logger)
    {
        if (scansMetadata == null) throw new ArgumentNullException(nameof(scansMetadata));
        if (logger == null) throw new ArgumentNullException(nameof(logger));
        TrolleyData trolleyData;
        // Working on a clone leaves `_originalData` untouched, so the method can be called again
        // from the same source data. `Warnings` still accumulates across calls.
        if (_filterInclination)
        {
            logger.Info($"Trolley: Filtering Inclination Sensor Values");
            trolleyData = _originalData.CloneAndFilterInclination();
        }
        else
        {
            trolleyData = _originalData.Clone();
        }

        var trolleyTriggers = GetTrolleyTriggers(trolleyData, logger);
        // Trigger-count, mismatch and offset problems only add warnings; processing continues and
        // the computed offset is applied regardless.
        if (trolleyTriggers.Length < 4)
        {
            logger.Warning("Trolley data corrupted: Less than four triggers!");
            Warnings.Add(BackgroundJobWarning.LessThanFourTrolleyTriggers);
        }
        var scannerTriggers = scansMetadata.GetTriggers(DeviceId);
        if (scannerTriggers.Length < 4)
        {
            logger.Warning("Scans metadata corrupted: Less than four triggers!");
            Warnings.Add(BackgroundJobWarning.LessThanFourScannerTriggers);
        }

        var offset = ScannerSyncService.ComputeTrolleyOffset(trolleyTriggers, scannerTriggers);
        // A fit is accepted only when at least four signals were matched and the RMS error is at
        // most 10.0; otherwise it is flagged as a mismatch.
        if (offset.MatchingNumberOfSignals < 4 || offset.RootMeanSquaredError > 10.0)
        {
            logger.Warning($"Triggers don't match");
            Warnings.Add(BackgroundJobWarning.TriggerMismatch);
        }

        logger.Info($"Trolley: Synchronize with scanner time, apply offset {offset} to {trolleyData.Count} entries");

        // Rewrites timestamps in place on the clone, so every interval below is in scanner time.
        foreach (var trolleyItem in trolleyData.Items)
        {
            var newTimeStamp = offset.TrolleyTime2ScannerTime(trolleyItem.TimeStamp);
            trolleyItem.TimeStamp = newTimeStamp;
        }

        // Taken from the first and last items in list order; `First()` throws if the data has no
        // items.
        TrolleyFileStart = trolleyData.Items.First().TimeStamp;
        TrolleyFileEnd = trolleyData.Items.Last().TimeStamp;

        // Single-point intervals are discarded. All regions are read before the removal steps
        // below, so they still see the reverse-drive measurements that are removed afterwards.
        ScannerOffRegions = trolleyData.EnumerateScannerOffIntervals().Where(w => !w.IsSinglePoint).ToArray();
        LogIntervals($"Trolley: scanner off  ", ScannerOffRegions, logger);

        ReverseDriveRegions = trolleyData.EnumerateReverseDriveIntervals().Where(w => !w.IsSinglePoint).ToArray();
        LogIntervals($"Trolley: reverse drive", ReverseDriveRegions, logger);

        LowVelocityRegions = trolleyData.EnumerateLowVelocityIntervals(MinVelocityMeterPerSecond).Where(w=>!w.IsSinglePoint).ToArray();
        LogIntervals($"Trolley: low velocity ", LowVelocityRegions, logger);

        EvacPauseRegions = trolleyData.EnumerateEvacPauseIntervals().Where(w => !w.IsSinglePoint).ToArray();
        LogIntervals($"Evacuation Pauses     ", EvacPauseRegions, logger);

        RegionsOfInterest = trolleyData.RegionsOfInterest.ToArray();
        LogIntervals($"Regions of Interest   ", RegionsOfInterest, logger);

        var numberOfRemovedSynchronizationPoints = trolleyData.RemoveUnsynchronousSynchronizationPoints(_imuSynchronizationPoints);
        // Both removal counts are summed into one number for the log message.
        numberOfRemovedSynchronizationPoints += trolleyData.RemoveDuplicateSynchronizationItems();
        if (numberOfRemovedSynchronizationPoints > 0)
        {
            logger.Info($"Trolley: Removed {numberOfRemovedSynchronizationPoints} duplicated synchronization points / chainage entries");
        }

        var numberOfReverseDriveMeasurements = trolleyData.RemoveReverseDriveMeasurements();
        if (numberOfReverseDriveMeasurements > 0)
        {
            logger.Info($"Trolley: Removed {numberOfReverseDriveMeasurements} measurements from reverse drive");
        }
        return trolleyData;
    }

    private static TrolleyTriggerSignal[] GetTrolleyTriggers(TrolleyData trolleyData, IFileLogger logger)
    {
        var trolleyTriggers = EnumerateTrolleyTriggerSignals(trolleyData).ToArray();
        var trolleyTriggerCount = trolleyTriggers.Length;
        logger.Info($"Trolley: {trolleyTriggerCount} trigger [{string.Join(", ", trolleyTriggers)}]");
        return trolleyTriggers;
    }
    /// <summary>
    /// Preserves item order. `StopTrigger` yields a signal flagged true, `GoTrigger` yields one
    /// flagged false, and all other item types are skipped.
    /// </summary>
    private static IEnumerable<TrolleyTriggerSignal> EnumerateTrolleyTriggerSignals(TrolleyData data)
    {
        foreach (var trolleyItem in data.Items)
        {
            switch (trolleyItem.Type)
            {
                case TrolleyDataItemType.StopTrigger:
                    yield return new TrolleyTriggerSignal(trolleyItem.TimeStamp, true);
                    break;
                case TrolleyDataItemType.GoTrigger:
                    yield return new TrolleyTriggerSignal(trolleyItem.TimeStamp, false);
                    break;
            }
        }
    }

    /// <summary>
    /// An empty array is logged as "N/A"; otherwise the intervals are joined and labelled as µs.
    /// </summary>
    private static void LogIntervals(string prefix, LongInterval[] intervals, IFileLogger logger)
    {
        if (intervals.Length == 0)
        {
            logger.Info($"{prefix} N/A");
            return;
        }

        var decoded = string.Join(", ", intervals);
        logger.Info($"{prefix}(µs) {decoded}");
    }
}
