/*
 * Answers odometer, clockwise inclination and gauge at any timestamp from trolley measurements.
 * The constructor sorts the measurements by timestamp and keeps only one per timestamp. It holds
 * them in two parallel arrays, so a binary search on the times gives the matching item index.
 * Interpolate returns an exact match directly, clamps to the first or last measurement outside the
 * recorded span, and otherwise interpolates linearly between the two neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    public class TrolleyDataInterpolator
    {
        private readonly TrolleyMeasurement[] _items;
        private readonly long[] _times;

        /// <summary>
        /// Equality uses the timestamp only, so Distinct keeps the first measurement for each
        /// timestamp and drops later ones.
        /// </summary>
        private sealed class TrolleyMeasurementEqualityComparer : IEqualityComparer<TrolleyMeasurement>
        {
            public bool Equals(TrolleyMeasurement x, TrolleyMeasurement y)
            {
                if (x == null)
                    return (y == null);
                if (y == null)
                    return false;

                return x.TimeStamp == y.TimeStamp;
            }

            public int GetHashCode(TrolleyMeasurement obj)
            {
                return obj.TimeStamp.GetHashCode();
            }
        }

        public TrolleyDataInterpolator(TrolleyData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            _items = data.Items.OfType<TrolleyMeasurement>()
                         .OrderBy(o => o.TimeStamp)
                         .Distinct(new TrolleyMeasurementEqualityComparer())
                         .ToArray();
            _times = _items.Select(s => s.TimeStamp).ToArray();
        }

        public void Interpolate(long timestamp, out double odometer, out double inclinationCw, out double gauge)
        {
            // When there is no exact match, BinarySearch returns the complement of the insertion
            // index, which is turned back into the index below.
            int index = Array.BinarySearch(_times, timestamp);
            if (index >= 0)
            {
                TrolleyMeasurement item = _items[index];
                odometer = item.Odometer;
                inclinationCw = item.InclinationCw;
                gauge = item.Gauge;
                return;
            }
            index = ~index;
            int counts = _times.Length;
            if (index == 0)
            {
                TrolleyMeasurement item = _items[0];
                odometer = item.Odometer;
                inclinationCw = item.InclinationCw;
                gauge = item.Gauge;
                return;
            }
            if (index == counts)
            {
                TrolleyMeasurement item = _items[counts - 1];
                odometer = item.Odometer;
                inclinationCw = item.InclinationCw;
                gauge = item.Gauge;
                return;
            }

            // Times are taken relative to the requested timestamp (h1 at or below 0, h2 above),
            // and the values are evaluated at 0. E.g. measurements at 100 and 200 queried at 150
            // give h1 = -50 and h2 = 50, so the result lies midway.
            TrolleyMeasurement prev = _items[index - 1];
            TrolleyMeasurement next = _items[index];
            double h1 = prev.TimeStamp - timestamp;
            double h2 = next.TimeStamp - timestamp;
            odometer = LinearInterpolation.Interpolate(0.0, h1, h2, prev.Odometer, next.Odometer);
            inclinationCw = LinearInterpolation.Interpolate(0.0, h1, h2, prev.InclinationCw, next.InclinationCw);
            gauge = LinearInterpolation.Interpolate(0.0, h1, h2, prev.Gauge, next.Gauge);
        }

        /// <summary>
        /// Convenience overload that returns only the odometer and discards inclination and gauge.
        /// </summary>
        public void Interpolate(long timestamp, out double odometer)
        {
            double dummy1;
            double dummy2;
            this.Interpolate(timestamp, out odometer, out dummy1, out dummy2);
        }
    }
}
