/*
 * Represents a closed range of long values whose constructor orders the bounds, so Low ≤ High
 * always holds. Intervals compare by Low and then High, test containment and overlap with
 * inclusive or exclusive ends, and Merge folds a collection into pieces that do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Brimeto.Rw.Core.Intervals
{
    public readonly struct LongInterval : IEquatable<LongInterval>, IComparable<LongInterval>
    {
        public readonly long Low;
        public readonly long High;

        public LongInterval(long low, long high)
        {
            // Bounds given in reverse are swapped: (5, 2) becomes [2 -> 5].
            if (low <= high)
            {
                Low = low;
                High = high;
            }
            else
            {
                Low = high;
                High = low;
            }
        }

        public bool IsSinglePoint => Low == High;
        public bool Contains(long value) => (Low <= value) && value <= High;
        public bool ContainsExclusively(long value) => (Low < value) && value < High;

        public bool Overlaps(LongInterval other, bool exclusive)
        {
            // Overlap is judged by whether either interval contains the other's endpoints,
            // inclusive or strictly inside.
            if (exclusive)
                return ContainsExclusively(other.Low) || ContainsExclusively(other.High)
                    || other.ContainsExclusively(Low) || other.ContainsExclusively(High);

            return Contains(other.Low) || Contains(other.High)
                || other.Contains(Low) || other.Contains(High);
        }

        public bool Equals(LongInterval other)
        {
            return Low == other.Low && High == other.High;
        }

        public int CompareTo(LongInterval other)
        {
            if (Low < other.Low)
                return -1;
            if (Low > other.Low)
                return 1;
            if (High < other.High)
                return -1;
            return High > other.High ? 1 : 0;
        }

        public override bool Equals(object obj)
        {
            if (obj is LongInterval)
            {
                var interval = (LongInterval) obj;
                return Equals(interval);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // 397 spreads Low's bits before the XOR, so swapped bounds such as (1,2) and
                // (2,1)-style pairs hash differently; unchecked allows the multiply to wrap.
                return (Low.GetHashCode()*397) ^ High.GetHashCode();
            }
        }

        public override string ToString()
        {
            if (!IsSinglePoint)
                return string.Format(CultureInfo.InvariantCulture, "[{0} -> {1}]", Low, High);
            return string.Format(CultureInfo.InvariantCulture, "[{0}]", Low);
        }

        public static List<LongInterval> Merge(IEnumerable<LongInterval> intervals)
        {
            var orderedIntervalPieces = new List<LongInterval>();
            int count = 0;
            // Each interval, in order of Low, joins the first piece it overlaps, and the merged
            // piece goes to the end of the list.
            foreach (var interval in intervals.OrderBy(o => o.Low))
            {
                int index = orderedIntervalPieces.FindIndex(p => p.Overlaps(interval, false));

                if (index < 0)
                    orderedIntervalPieces.Add(interval);
                else
                {
                    var oldInterval = orderedIntervalPieces[index];
                    long newLow = Math.Min(interval.Low, oldInterval.Low);
                    long newHigh = Math.Max(interval.High, oldInterval.High);
                    var newInterval = new LongInterval(newLow, newHigh);
                    orderedIntervalPieces.RemoveAt(index);
                    orderedIntervalPieces.Add(newInterval);
                }
                count++;
            }
            // Whenever a pass merged anything, another pass runs until none does: [1,3], [2,5],
            // [7,8] gives [1,5], [7,8] in the first pass and leaves them unchanged in the second.
            return orderedIntervalPieces.Count < count
                ? Merge(orderedIntervalPieces)
                : orderedIntervalPieces;
        }
    }
}
