/*
 * Binary-searches an IList by a key drawn from each item, using the same return convention as
 * List<T>.BinarySearch: the index of a match, or the bitwise complement of the insertion point.
 * The whole-list overload passes the full index range to the ranged overload. The list must be
 * sorted ascending by the selected key, as ordered by Comparer<TSearch>.Default. When keys repeat,
 * any one of the matching indices may be returned.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core
{
    public static class BinarySearchExtensions
    {
        /// <summary>
        /// Perform a binary search on the list using the selected value and query.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TSearch"></typeparam>
        /// <param name="list"></param>
        /// <param name="targetValue"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static int BinarySearch<T, TSearch>(this IList<T> list, TSearch targetValue, Func<T, TSearch> selector) where TSearch : IComparable {
            if (list == null) {
                throw new ArgumentNullException("list");
            }

            int upperbound = list.Count - 1;
            // For an empty list upperbound is -1, but the ranged overload returns -1 before it
            // checks the range.
            return BinarySearch(list, targetValue, selector, 0, upperbound);
        }

        public static int BinarySearch<T, TSearch>(this IList<T> list, TSearch targetValue, Func<T, TSearch> selector,
            int low, int high) where TSearch : IComparable
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            int count = list.Count;
            if (count == 0) {
                return -1;
            }

            if (low < 0 || low >= count)
            {
                throw new ArgumentOutOfRangeException("low");
            }

            if (high < low || high >= count)
            {
                throw new ArgumentOutOfRangeException("high");
            }

            Comparer<TSearch> c = Comparer<TSearch>.Default;

            while (low <= high)
            {
                // Shifting the sum as an unsigned value halves it correctly even if high + low
                // overflows int.
                var i = (int)((uint)(high + low) >> 1);
                int order = c.Compare(targetValue, selector.Invoke(list[i]));
                if (order == 0)
                    return i;
                if (order > 0)
                    low = i + 1;
                else
                    high = i - 1;
            }

            // For example, searching keys 10, 20, 30 for 25: i=1 gives low=2, then i=2 gives
            // high=1, and the method returns ~2 = -3.
            return ~low;
        }
    }
}
