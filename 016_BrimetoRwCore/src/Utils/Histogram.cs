/*
 * Counts how often each distinct value is added, keeping one dictionary from value to count that
 * every query reads. Add and the constructor fill it. The frequency, probability and cumulative
 * views are built from it on demand by sorting keys with the default comparer, so T must be
 * comparable for anything that sorts or takes Min or Max. Nothing is cached, so each query
 * reflects every Add made before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// A simple and generic histogram class for computing the frequency or probability of the values added to it.
    /// </summary>
    /// <typeparam name="T">type of the histogram values</typeparam>
    public class Histogram<T>
    {
        /// <summary>
        /// Maps each distinct value to the number of times it was added; a key appears only with
        /// its first Add, so no bin ever holds zero.
        /// </summary>
        readonly Dictionary<T, uint> _histogram;

        /// <summary>
        /// creates a new histogram
        /// </summary>
        public Histogram()
        {
            _histogram = new Dictionary<T, uint>();
        }

        /// <summary>
        /// Creates a new histogram and adds all values to it.
        /// </summary>
        public Histogram(IEnumerable<T> values)
        {
            _histogram = new Dictionary<T, uint>();
            // A null sequence yields an empty histogram instead of an exception.
            if (values != null)
                foreach (var b in values) Add(b);
        }

        /// <summary>
        /// gets the minimum value in this histogram
        /// </summary>
        public T Min => _histogram.Keys.Min();

        /// <summary>
        /// gets the maximum value in this histogram
        /// </summary>
        public T Max => _histogram.Keys.Max();

        /// <summary>
        /// gets the number of histogram bins
        /// </summary>
        public int BinCount => _histogram.Count;

        /// <summary>
        /// gets the total number of items added to sum histogram
        /// </summary>
        public uint AddedItemsCount
        {
            get
            {
                // Recomputed on every call by summing all bin counts; bins {1:1, 2:1, 3:2} give 4.
                uint totalFrequency = 0;
                foreach (var v in _histogram.Values) totalFrequency += v;
                return totalFrequency;
            }
        }

        /// <summary>
        /// adds a new value to sum histogram
        /// </summary>
        public void Add(T value)
        {
            // One lookup serves both the existence test and the read, and a new value starts its
            // bin at 1; a null key throws, as Dictionary does.
            if (_histogram.TryGetValue(value, out var currentFrequency))
                _histogram[value] = currentFrequency + 1;
            else
                _histogram.Add(value, 1);
        }

        /// <summary>
        /// gets a dictionary of frequencies
        /// </summary>
        public IDictionary<T, uint> GetFrequencies()
        {
            // Returns the live internal dictionary, so edits made through it change this
            // histogram.
            return _histogram;
        }

        /// <summary>
        /// gets a dictionary of cumulative frequencies
        /// </summary>
        public IDictionary<T, uint> GetCumulativeFrequencies()
        {
            var cumulativeHistogram = new Dictionary<T, uint>(_histogram.Count);
            uint sum = 0;
            // Keys are sorted so the running sum builds from the smallest value up; added values
            // 3, 1, 3, 2 give {1:1, 2:2, 3:4}.
            foreach (var kvp in _histogram.OrderBy(o => o.Key))
            {
                sum += kvp.Value;
                cumulativeHistogram.Add(kvp.Key, sum);
            }

            return cumulativeHistogram;
        }

        /// <summary>
        /// gets a dictionary of cumulative densities (or propabilities)
        /// </summary>
        public IDictionary<T, float> GetCumulativeDensities()
        {
            // Guards the Max call below, which throws on an empty sequence.
            if (BinCount == 0) return new Dictionary<T, float>();
            var cumulativeFrequencies = GetCumulativeFrequencies();
            // The largest cumulative frequency belongs to the last bin and equals the total count,
            // so dividing by it maps the top bin to 1; {1:1, 2:2, 3:4} becomes 0.25, 0.5 and 1.
            var maxCumulativeFrequency = (float)cumulativeFrequencies.Values.Max(); // convert to float because it will be integer division
            var cumulativeDensities = new Dictionary<T, float>(cumulativeFrequencies.Count);
            foreach (var kvp in cumulativeFrequencies)
            {
                cumulativeDensities.Add(kvp.Key, kvp.Value / maxCumulativeFrequency);
            }

            return cumulativeDensities;
        }

        /// <summary>
        /// enumerates histogram bin frequencies in sorted order
        /// </summary>
        public IEnumerable<KeyValuePair<T, uint>> EnumerateFrequencies()
        {
            // Dictionary enumeration order is not defined, so bins are sorted by key here and in
            // the other Enumerate methods.
            return _histogram.OrderBy<KeyValuePair<T, uint>, T>(o => o.Key);
        }

        /// <summary>
        /// enumerates histogram bin probabilities in sorted order
        /// </summary>
        public IEnumerable<KeyValuePair<T, float>> EnumerateProbabilities()
        {
            // Evaluated when enumeration starts, because the iterator runs lazily; on an empty
            // histogram the loop yields nothing, so the zero total is never used as a divisor.
            var totalCount = (float)_histogram.Sum(s => s.Value);
            foreach (var kvp in _histogram.OrderBy(o => o.Key))
            {
                var probability = kvp.Value / totalCount;
                yield return new KeyValuePair<T, float>(kvp.Key, probability);
            }
        }

        /// <summary>
        /// enumerates cummulative histogram bin frequencies in sorted order
        /// </summary>
        public IEnumerable<KeyValuePair<T, uint>> EnumerateCumulativeFrequencies()
        {
            // The dictionary from GetCumulativeFrequencies is sorted again because its enumeration
            // order is not guaranteed.
            return GetCumulativeFrequencies().OrderBy(o => o.Key);
        }

        /// <summary>
        /// enumerates cummulative histogram bin propabilities in sorted order
        /// </summary>
        public IEnumerable<KeyValuePair<T, float>> EnumerateCumulativeDensities()
        {
            return GetCumulativeDensities().OrderBy(o => o.Key);
        }

        /// <summary>
        /// converts histogram to string with ASCII art
        /// </summary>
        public override string ToString()
        {
            // Returns early so that the Max call below never sees an empty sequence.
            if (BinCount == 0) return "empty";
            var sb = new StringBuilder();
            // Invariant formatting makes the table look the same under every culture.
            var nfi = System.Globalization.NumberFormatInfo.InvariantInfo;
            var totalFrequency = (float)AddedItemsCount;
            var maxFrequency = (float)_histogram.Values.Max();
            sb.AppendLine("       bin │      count │  percent │");
            sb.AppendLine("───────────┼────────────┼──────────┤");

            foreach (var kvp in _histogram.OrderBy(o => o.Key))
            {
                var value = kvp.Key;
                var count = kvp.Value;
                var percent = count / totalFrequency;
                // Bars are scaled so that the most frequent bin gets 30 marks; count 2 against a
                // maximum of 4 gives 15.
                var markCount = (int)Math.Round(30 * count / maxFrequency);
                // Value and count are right aligned in ten columns; longer text widens its row
                // instead of being cut.
                var bar = string.Format(nfi, "{0,10} │ {1,10} │ {2,8:P2} │ {3,-30}", value, count, percent, new string('#', markCount));
                sb.AppendLine(bar);
            }

            return sb.ToString();
        }
    }
}
