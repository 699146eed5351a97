/*
 * Reads scan files through the shared `IScanReader` to build `ScansMetadata` (scan count, trigger
 * times and point count), and streams each device's scans as `RawScanLine` groups.
 * `LoadScansMetadata` picks a strategy by scanner type: load every scan, load every scan using a
 * per-line point count, or open only the first and last scans and extrapolate. Every path loads a
 * scan, queries the reader while that scan is open, and disposes it before moving on, so the
 * reader's queries only apply to the scan currently loaded. Failures in individual scans become
 * `CorruptedScanFile` entries in `Warnings` rather than exceptions. Scan-line IDs come from one
 * counter that is shared by all scans and devices this instance reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Plugins.Utils;
using log4net;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal
{
    internal class RawScanPartitioner
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RawScanPartitioner));

        private readonly IScanReader _scanReader;
        private readonly IRawScan[] _scans;
        /// <summary>
        /// Incremented for every emitted scan line and never reset, so IDs keep rising across
        /// scans, devices and repeated enumerations on the same instance.
        /// </summary>
        private int _uniqueScanLineId;

        public RawScanPartitioner(IScanReader scanReader, IRawScan[] scans, bool loadHighResolutionReflection)
        {
            _scanReader = scanReader;
            _scans = scans;
            LoadHighResolutionReflection = loadHighResolutionReflection;
            Warnings = new List<BackgroundJobWarning>();
        }

        public bool LoadHighResolutionReflection { get; }
        /// <summary>
        /// Filled by every method here and never cleared; each failing scan or step adds its own
        /// entry, so the same warning can appear several times.
        /// </summary>
        public List<BackgroundJobWarning> Warnings { get; }

        /// <summary>
        /// Three scanner types read every scan in full, four are routed to the first/last-scan
        /// estimate, and any other type falls back to the full generic read.
        /// </summary>
        public ScansMetadata LoadScansMetadata(CancellationToken ct)
        {
            switch (_scanReader.Type)
            {
                case ScannerType.BrimetoTX8:
                    return ReadTx8ScansMetadata(ct);
                case ScannerType.Brimeto5DX:
                    return ReadGenericMetadata(ct);
                case ScannerType.BrimetoX7:
                    return ReadGenericMetadata(ct);
                case ScannerType.LeicaP50:
                    return EstimateVelnonorScansMetadata(ct);
                case ScannerType.LeicaP40:
                    return EstimateVelnonorScansMetadata(ct);
                case ScannerType.VelnonorS:
                    return EstimateVelnonorScansMetadata(ct);
                case ScannerType.VelnonorPlus:
                    return EstimateVelnonorScansMetadata(ct);
                default:
                    return ReadGenericMetadata(ct);
            }
        }
        /// <summary>
        /// Opens every scan and sums the exact point counts. Triggers are grouped by `DeviceId`. A
        /// scan that fails to load adds no points or triggers, only a warning. Cancellation stops
        /// the loop but still returns the partial result, with the scan count taken from
        /// `_scans.Length`.
        /// </summary>
        private ScansMetadata ReadGenericMetadata(CancellationToken ct)
        {
            var pointCount = 0L;
            var triggerMap = new Dictionary<int, List<long>>();
            foreach (var rawScan in _scans)
            {
                if (ct.IsCancellationRequested) break;
                try
                {
                    using (_scanReader.LoadScan(rawScan, LoadHighResolutionReflection))
                    {
                        pointCount += _scanReader.GetNumberScanPoints();
                        CollectTriggers(triggerMap, rawScan);
                    }
                }
                catch (Exception e)
                {
                    Warnings.Add(BackgroundJobWarning.CorruptedScanFile);
                    Logger.Error(e.ToString());
                }
            }
            return new ScansMetadata(_scans.Length, triggerMap, pointCount);
        }
        /// <summary>
        /// Appends in scan order without sorting, so the order of each device's triggers follows
        /// the order of `_scans`.
        /// </summary>
        private void CollectTriggers(Dictionary<int, List<long>> triggerMap, IRawScan scan)
        {
            if (!triggerMap.TryGetValue(scan.DeviceId, out var triggers))
            {
                triggers = new List<long>();
                triggerMap.Add(scan.DeviceId, triggers);
            }
            triggers.AddRange(_scanReader.GetTriggerTimes());
        }
        /// <summary>
        /// Takes the points-per-line value from the first scan that loads and reuses it for all
        /// later scans, counting each as perLine × lines. For example, 2000 points per line and 500
        /// lines gives 1,000,000. Triggers go into one flat list with no device grouping.
        /// </summary>
        private ScansMetadata ReadTx8ScansMetadata(CancellationToken ct)
        {
            var triggers = new List<long>();
            var numberOfScanPointsPerLine = 0;
            long total = 0;
            foreach (var rawScan in _scans)
            {
                if (ct.IsCancellationRequested) break;
                try
                {
                    using (_scanReader.LoadScan(rawScan, LoadHighResolutionReflection))
                    {
                        if (numberOfScanPointsPerLine == 0)
                            numberOfScanPointsPerLine = _scanReader.GetNumberScanPointsPerLine();
                        total += numberOfScanPointsPerLine * _scanReader.GetNumberScanLines();
                        var timeStamps = _scanReader.GetTriggerTimes();
                        triggers.AddRange(timeStamps);
                    }
                }
                catch (Exception e)
                {
                    Warnings.Add(BackgroundJobWarning.CorruptedScanFile);
                    Logger.Error(e.ToString());
                }
            }
            return new ScansMetadata(_scans.Length, triggers, total);
        }

        /// <summary>
        /// Opens only the first and last scans and assumes every scan before the last holds as many
        /// points as the first. For example, 5 scans with 1,000,000 points in the first and 400,000
        /// in the last give 1,000,000 × 4 + 400,000 = 4,400,000. If the last scan fails, the
        /// estimate stays at first × (n − 1).
        /// </summary>
        private ScansMetadata EstimateVelnonorScansMetadata(CancellationToken ct)
        {
            var numberOfScans = _scans.Length;
            if (numberOfScans == 0 || ct.IsCancellationRequested) return new ScansMetadata(0, Array.Empty<long>(), 0);
            var triggers = new List<long>();

            // This load is outside any try block, so a failure on the first scan propagates to the
            // caller instead of becoming a warning.
            var numberOfScanPoints = LoadSingleScanMetadata(_scans[0], triggers);
            if(numberOfScans == 1) return new ScansMetadata(numberOfScans, triggers, numberOfScanPoints);
            numberOfScanPoints *= numberOfScans - 1;
            if (!ct.IsCancellationRequested)
            {
                var lastScan = _scans[numberOfScans - 1];
                try { numberOfScanPoints += LoadSingleScanMetadata(lastScan, triggers); }
                catch (Exception e)
                {
                    Warnings.Add(BackgroundJobWarning.CorruptedScanFile);
                    Logger.Error("Failed to load final VELNONOR triggers for '" + lastScan.FileName + "'", e);
                }
            }

            // Synchronization needs at least four triggers. When the first and last scans yield
            // fewer, the intermediate scans are opened too. Their triggers are appended after the
            // last scan's triggers, so the list is sorted to restore time order.
            if (triggers.Count < 4)
            {
                Warnings.Add(BackgroundJobWarning.LessThanFourScannerTriggers);
                for (var i = 1; i < numberOfScans - 1; i++)
                {
                    if (ct.IsCancellationRequested) break;
                    var scan = _scans[i];
                    try
                    {
                        using (_scanReader.LoadScan(scan, LoadHighResolutionReflection))
                        {
                            triggers.AddRange(_scanReader.GetTriggerTimes());
                        }
                    }
                    catch(Exception e)
                    {
                        Warnings.Add(BackgroundJobWarning.CorruptedScanFile);

                        Logger.Error("Failed to load intermediate VELNONOR triggers for '" + scan.FileName + "'", e);
                    }
                }
                triggers.Sort();
            }
            return new ScansMetadata(numberOfScans, triggers, numberOfScanPoints);
        }
        private long LoadSingleScanMetadata(IRawScan scan, List<long> triggers)
        {
            using (_scanReader.LoadScan(scan, LoadHighResolutionReflection))
            {
                var timeStamps = _scanReader.GetTriggerTimes();
                triggers.AddRange(timeStamps);
                return _scanReader.GetNumberScanPoints();
            }
        }
        /// <summary>
        /// Lazy: scans are opened only as the consumer iterates, and only scans whose `DeviceId`
        /// matches are read. Cancellation is checked before each line. The closing "Reading done"
        /// message is logged only when the loop completes without cancellation.
        /// </summary>
        public IEnumerable<RawScanLine> EnumerateAllScanLines(int deviceId, IFileLogger logger, CancellationToken ct)
        {
            var count = 0L;
            foreach (var rawScan in _scans.Where(w => w.DeviceId == deviceId))
            {
                var sizeString = FileUtils.SizeInBytesString(rawScan.SizeInBytes, CultureInfo.InvariantCulture);
                logger.Info($"Reading scan '{rawScan.Name}' #{rawScan.DeviceId} ({sizeString})...");

                foreach (var scanLine in SafeEnumerateScanLines(logger, rawScan))
                {
                    if (ct.IsCancellationRequested)
                    {
                        logger.Warning($"Cancellation requested after {count} scan lines.");
                        yield break;
                    }
                    yield return scanLine;
                    ++count;
                }
            }
            logger.Info($"Reading done ({count} scan lines)");
        }

        /// <summary>
        /// C# forbids `yield return` inside a try block that has a catch clause. Loading, starting
        /// the grouping and each `MoveNext` are therefore wrapped separately, and each yield
        /// happens outside them. Any failure logs the error, adds a warning and ends only this
        /// scan; lines already yielded stay valid. The scan and iterator are disposed when
        /// iteration ends or the consumer disposes the enumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<RawScanLine> SafeEnumerateScanLines(IFileLogger logger, IRawScan rawScan)
        {
            IDisposable scan;
            try
            {
                scan = _scanReader.LoadScan(rawScan, LoadHighResolutionReflection);
            }
            catch (Exception e)
            {
                logger.Error(e);
                Warnings.Add(BackgroundJobWarning.CorruptedScanFile);
                yield break;
            }
            using (scan)
            {
                IEnumerator<RawScanLine> iterator;
                try
                {
                    var scanPoints = _scanReader.EnumerateScanPoints();
                    iterator = GroupIntoScanLines(scanPoints, rawScan.DeviceId).GetEnumerator();
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    Warnings.Add(BackgroundJobWarning.CorruptedScanFile);
                    yield break;
                }
                using (iterator)
                {
                    RawScanLine line;
                    do
                    {
                        try
                        {
                            if (!iterator.MoveNext()) yield break;
                            line = iterator.Current;
                        }
                        catch (Exception e)
                        {
                            logger.Error(e);
                            Warnings.Add(BackgroundJobWarning.CorruptedScanFile);
                            yield break;
                        }
                        // A null line also ends the loop, just like exhausting the iterator.
                        if (line != null) yield return line;
                    } while (line != null);
                }
            }
        }

        /// <summary>
        /// Starts a new group whenever `ScanLine` changes between consecutive points, so points
        /// must arrive ordered by line. The ID is the shared counter ORed with the device's bit
        /// mask; with the counter at 7, the line gets 7 | mask and the counter moves to 8.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<RawScanLine> GroupIntoScanLines(IEnumerable<RawScanPoint> scanPoints, int deviceId)
        {
            int lastLine = -1;
            var bitMask = PreprocessedScanPoint.GetDeviceIdBitMask(deviceId);
            var rawScanLine = new List<RawScanPoint>();
            foreach (var rawScanPoint in scanPoints)
            {
                if (rawScanPoint.ScanLine != lastLine)
                {
                    // Any non-empty group is emitted and cleared, so each line keeps its own points.
                    if (rawScanLine.Count > 0)
                    {
                        yield return new RawScanLine(_uniqueScanLineId++ | bitMask, rawScanLine);
                        rawScanLine.Clear();
                    }

                    lastLine = rawScanPoint.ScanLine;
                }

                rawScanLine.Add(rawScanPoint);
            }

            // Emits the trailing group, which the loop above never reaches because no further line
            // change follows it.
            if (rawScanLine.Count > 0)
            {
                yield return new RawScanLine(
                    _uniqueScanLineId++ | bitMask,
                    rawScanLine
                );
            }
        }
    }
}
