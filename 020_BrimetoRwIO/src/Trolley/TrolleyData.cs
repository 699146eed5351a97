/*
 * The trolley log (*Trolley.csv) as a list of items in file order. It is read with
 * TrolleyDataReader and written with TrolleyDataWriter. Every synchronization item is checked for
 * duplicates whenever the list is built or changed, so IsDuplicate can be read on each of them.
 * The time intervals (scanner off, reverse drive, low velocity, evacuation pauses, regions of
 * interest) are microsecond timestamps of the items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.IO.Exceptions;
using Brimeto.Rw.IO.Trolley.Filter;
using Brimeto.Rw.IO.Trolley.IO;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley
{
    public class TrolleyData
    {
        /// <summary>
        /// One day in microseconds; a timestamp that falls back by more than half of it is taken as
        /// the next day when reading with the UTC correction.
        /// </summary>
        private const long MicrosecondsPerDay = 86400L * 1000000L;

        private readonly List<ITrolleyItem> _items;

        /// <summary>
        /// Reads a trolley log. In strict mode every timestamp must be above zero and none may be
        /// earlier than the one before it. With the UTC correction a clock that passes midnight
        /// keeps counting on from one day.
        /// </summary>
        public TrolleyData(string filename, bool strictMode = false, bool utcCorrection = false)
        {
            List<ITrolleyItem> items;
            using (var reader = new TrolleyDataReader(filename))
            {
                items = reader.ReadCsvItems().ToList();
            }
            if (utcCorrection)
            {
                CorrectDayChange(items);
            }
            if (strictMode)
            {
                CheckTimestamps(items);
            }
            _items = items;
            CheckDuplication();
        }

        public TrolleyData(IEnumerable<ITrolleyItem> items, bool isSynchronized = false)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            _items = items.ToList();
            IsSynchronized = isSynchronized;
            CheckDuplication();
        }

        /// <summary>
        /// True when the timestamps were already brought to scanner time by the creator.
        /// </summary>
        public bool IsSynchronized { get; }

        public IReadOnlyList<ITrolleyItem> Items => _items;

        public int Count => _items.Count;

        public IEnumerable<ITrolleySynchronizationItem> SynchronizationItems => _items.OfType<ITrolleySynchronizationItem>();

        /// <summary>
        /// Follows from the synchronization items: none gives Local, synchronization points give
        /// Absolute, and chainage items alone give the relative modes.
        /// </summary>
        public ScanningMode ScanningMode
        {
            get
            {
                var syncItems = SynchronizationItems.ToArray();
                if (syncItems.Length == 0)
                {
                    return ScanningMode.Local;
                }
                if (syncItems.Any(a => a is TrolleySynchronizationPoint))
                {
                    return ScanningMode.Absolute;
                }
                var hasPointNumbers = syncItems.Any(a => a is TrolleyChainagePointNumber);
                var hasValues = syncItems.Any(a => a is TrolleyChainageValue);
                if (hasPointNumbers && hasValues)
                {
                    return ScanningMode.RelativeMixed;
                }
                return hasPointNumbers ? ScanningMode.RelativeWithPointNumbersOnly : ScanningMode.RelativeWithChainageValuesOnly;
            }
        }

        /// <summary>
        /// Each begin trigger up to the next end trigger; a region left open ends at the last item.
        /// </summary>
        public IEnumerable<LongInterval> RegionsOfInterest =>
            EnumeratePairs(TrolleyDataItemType.RegionOfInterestBegin, TrolleyDataItemType.RegionOfInterestEnd);

        public void Save(string filename)
        {
            using (var writer = new TrolleyDataWriter(filename))
            {
                foreach (var item in _items)
                {
                    writer.WriteCsvItem(item);
                }
            }
        }

        public TrolleyData Clone()
        {
            return new TrolleyData(_items.Select(s => s.Clone()), IsSynchronized);
        }

        /// <summary>
        /// A copy whose measurements carry the Gaussian-filtered inclination.
        /// </summary>
        public TrolleyData CloneAndFilterInclination()
        {
            var measurements = _items.OfType<TrolleyMeasurement>().ToList();
            var filtered = new TrolleyDataFilter().FilterItems(measurements);
            var byTime = new Queue<TrolleyMeasurement>(filtered);
            // The filter returns its items in time order; they replace the measurements in that
            // order, so a log with measurements in time order keeps its order.
            var replacement = new Dictionary<TrolleyMeasurement, TrolleyMeasurement>();
            foreach (var m in measurements.OrderBy(o => o.TimeStamp))
            {
                replacement[m] = byTime.Dequeue();
            }
            var items = _items.Select(s => s is TrolleyMeasurement m ? replacement[m] : s.Clone());
            return new TrolleyData(items, IsSynchronized);
        }

        /// <summary>
        /// Removes the scanner start and stop triggers and returns how many were removed.
        /// </summary>
        public int RemoveTriggers()
        {
            return RemoveAll(i => i.Type == TrolleyDataItemType.ScannerStartTrigger || i.Type == TrolleyDataItemType.ScannerStopTrigger);
        }

        public int RemoveDuplicateSynchronizationItems()
        {
            return RemoveAll(i => i is ITrolleySynchronizationItem s && s.IsDuplicate);
        }

        /// <summary>
        /// Keeps only the synchronization points whose number is in the given list; null or an
        /// empty list keeps all of them.
        /// </summary>
        public int RemoveUnsynchronousSynchronizationPoints(string[] synchronousPointNumbers)
        {
            if (synchronousPointNumbers == null || synchronousPointNumbers.Length == 0)
            {
                return 0;
            }
            var keep = new HashSet<string>(synchronousPointNumbers);
            return RemoveAll(i => i is TrolleySynchronizationPoint p && !keep.Contains(p.PointNumber));
        }

        /// <summary>
        /// Removes the measurements taken while driving against the main direction (after the
        /// beginning of a reverse drive interval up to its end).
        /// </summary>
        public int RemoveReverseDriveMeasurements()
        {
            var intervals = EnumerateReverseDriveIntervals().ToArray();
            return RemoveAll(i => i is TrolleyMeasurement m && intervals.Any(a => a.Low < m.TimeStamp && m.TimeStamp <= a.High));
        }

        /// <summary>
        /// From each scanner stop trigger to the next start trigger; before the first start and
        /// after a last stop the scanner is off up to the first or the last item.
        /// </summary>
        public IEnumerable<LongInterval> EnumerateScannerOffIntervals()
        {
            if (_items.Count == 0)
            {
                yield break;
            }
            long? offSince = _items[0].TimeStamp;
            foreach (var item in _items)
            {
                if (item.Type == TrolleyDataItemType.ScannerStartTrigger && offSince.HasValue)
                {
                    yield return new LongInterval(offSince.Value, item.TimeStamp);
                    offSince = null;
                }
                else if (item.Type == TrolleyDataItemType.ScannerStopTrigger && !offSince.HasValue)
                {
                    offSince = item.TimeStamp;
                }
            }
            if (offSince.HasValue)
            {
                yield return new LongInterval(offSince.Value, _items[_items.Count - 1].TimeStamp);
            }
        }

        /// <summary>
        /// Spans of consecutive measurements whose odometer runs against the overall direction of
        /// the log (last minus first measurement odometer).
        /// </summary>
        public IEnumerable<LongInterval> EnumerateReverseDriveIntervals()
        {
            var measurements = _items.OfType<TrolleyMeasurement>().ToArray();
            if (measurements.Length < 2)
            {
                return Enumerable.Empty<LongInterval>();
            }
            var sign = measurements[measurements.Length - 1].Odometer < measurements[0].Odometer ? -1.0 : 1.0;
            return EnumerateMeasurementSpans(measurements, (a, b) => (b.Odometer - a.Odometer) * sign < 0);
        }

        /// <summary>
        /// Spans of consecutive measurements whose speed is below the given value [meter/second].
        /// </summary>
        public IEnumerable<LongInterval> EnumerateLowVelocityIntervals(double minVelocity)
        {
            var measurements = _items.OfType<TrolleyMeasurement>().ToArray();
            return EnumerateMeasurementSpans(measurements, (a, b) => Math.Abs(b.ComputeVelocity(a)) < minVelocity);
        }

        public IEnumerable<LongInterval> EnumerateEvacPauseIntervals()
        {
            return EnumeratePairs(TrolleyDataItemType.EvacPauseBegin, TrolleyDataItemType.EvacPauseEnd);
        }

        private static IEnumerable<LongInterval> EnumerateMeasurementSpans(TrolleyMeasurement[] measurements,
            Func<TrolleyMeasurement, TrolleyMeasurement, bool> predicate)
        {
            long? low = null;
            long high = 0;
            for (int i = 1; i < measurements.Length; i++)
            {
                var a = measurements[i - 1];
                var b = measurements[i];
                if (predicate(a, b))
                {
                    if (!low.HasValue)
                    {
                        low = a.TimeStamp;
                    }
                    high = b.TimeStamp;
                }
                else if (low.HasValue)
                {
                    yield return new LongInterval(low.Value, high);
                    low = null;
                }
            }
            if (low.HasValue)
            {
                yield return new LongInterval(low.Value, high);
            }
        }

        private IEnumerable<LongInterval> EnumeratePairs(TrolleyDataItemType begin, TrolleyDataItemType end)
        {
            long? start = null;
            foreach (var item in _items)
            {
                if (item.Type == begin && !start.HasValue)
                {
                    start = item.TimeStamp;
                }
                else if (item.Type == end && start.HasValue)
                {
                    yield return new LongInterval(start.Value, item.TimeStamp);
                    start = null;
                }
            }
            if (start.HasValue)
            {
                yield return new LongInterval(start.Value, _items[_items.Count - 1].TimeStamp);
            }
        }

        private int RemoveAll(Predicate<ITrolleyItem> predicate)
        {
            var removed = _items.RemoveAll(predicate);
            if (removed > 0)
            {
                CheckDuplication();
            }
            return removed;
        }

        private void CheckDuplication()
        {
            var syncItems = _items.OfType<TrolleySynchronizationItemBase>().ToArray();
            foreach (var item in syncItems)
            {
                item.CheckDuplication(syncItems);
            }
        }

        private static void CheckTimestamps(List<ITrolleyItem> items)
        {
            long last = 0;
            foreach (var item in items)
            {
                if (item.TimeStamp <= 0)
                {
                    throw new InvalidTrolleyTimestampException(item.TimeStamp);
                }
                if (item.TimeStamp < last)
                {
                    throw new InvalidTrolleyTimestampException(item.TimeStamp, "It is earlier than the one before.");
                }
                last = item.TimeStamp;
            }
        }

        private static void CorrectDayChange(List<ITrolleyItem> items)
        {
            long days = 0;
            long last = long.MinValue;
            foreach (var item in items)
            {
                var raw = item.TimeStamp;
                if (last != long.MinValue && raw < last - MicrosecondsPerDay / 2)
                {
                    days++;
                }
                last = raw;
                item.TimeStamp = raw + days * MicrosecondsPerDay;
            }
        }
    }
}
