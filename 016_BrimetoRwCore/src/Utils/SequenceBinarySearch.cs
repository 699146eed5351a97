/*
 * Finds the index of the key nearest a value in an array sorted ascending or descending, tuned for
 * lookups that move only a little between calls. Each BinarySearch records its lower bracket index
 * in _lastIndex and sets Correlated when that index lies close to the previous one.
 * FindClosestIndex then uses Hunt, which widens a bracket outward from _lastIndex before bisecting
 * it. Every call changes this state, so an instance serves one sequence of lookups at a time.
 */
using System;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// specially optimized binary search for sequential access simulation
    /// </summary>
    public class SequenceBinarySearch
    {
        readonly double[] _keys;
        readonly int _count;
        readonly bool _ascending;

        /// <summary>
        /// Far from any valid index, so the first search is never marked correlated and Hunt falls
        /// back to a full search.
        /// </summary>
        int _lastIndex = -100000;
        readonly int _correlationDistance;

        internal bool Correlated;

        /// <summary>
        /// creates a new search instance using the given sorted arrays
        /// </summary>
        public SequenceBinarySearch(double[] keys)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));
            if (keys.Length < 2)
                throw new InvalidOperationException("not enough data points");
            // The keys are kept by reference, so they must stay sorted and unchanged while this
            // instance is in use.
            _keys = keys;
            _count = keys.Length;
            _ascending = ArrayUtils.CheckOrder(keys);
            _correlationDistance = Math.Min(1, (int)Math.Pow(_count, 0.25));
        }

        /// <summary>
        /// returns the index of the closest given <paramref name="value"/>.
        /// </summary>
        public int FindClosestIndex(double value)
        {
            return Correlated ? Hunt(value) : BinarySearch(value);
        }

        internal int BinarySearch(double value)
        {
            return BinarySearch(value, 0, _count - 1);
        }

        internal int BinarySearch(double value, int loStart, int hiStart)
        {
            var lo = loStart;
            var hi = hiStart;
            if (lo < 0 || lo > hi || hi >= _count)
                throw new ArgumentException("Invalid values for lower and upper bound: [" + lo + "," + hi + "]");
            // The loop ends with hi = lo + 1 bracketing the value; ascending keys 0, 10, 20, 30
            // and value 12 narrow to lo 1 and hi 2.
            while (hi - lo > 1)
            {
                var mid = (hi + lo) >> 1;
                // Comparing the result with _ascending inverts the test for descending keys, so
                // the same loop moves lo toward the value in either case.
                if (value > _keys[mid] == _ascending)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            Correlated = Math.Abs(lo - _lastIndex) <= _correlationDistance;
            _lastIndex = lo;
            var loDif = Math.Abs(value - _keys[lo]);
            var hiDif = Math.Abs(_keys[hi] - value);
            // Picks the nearer of the two neighbours, and hi on a tie; 12 gives index 1, and
            // values beyond either end of ascending keys return that end's index.
            return loDif < hiDif ? lo : hi;
        }

        // http://www.artcompsci.org/kali/vol/how_to_hunt_and_locate/chap_3.html
        internal int Hunt(double value)
        {
            var lo = _lastIndex; //xlo assumed to be correct constrained
            var count = _count;
            var ascending = _ascending;
            var keys = _keys;
            if (lo < 0 || lo > count - 1)
            {
                return BinarySearch(value, 0, count - 1);
            }

            int hi;
            int inc = 1;
            // Chooses the direction from the last index, then doubles the step (1, 2, 4, ...)
            // until a key passes the value or the array end is reached, and bisects the bracket
            // found. With keys 0 to 99, last index 10 and value 25, it tries 11, 13, 17, 25 and
            // 41, then searches 25 to 41.
            bool ge = value >= keys[lo] == ascending;
            if (ge)
            {
                while (true)
                {
                    hi = lo + inc;
                    if (hi >= count - 1)
                    {
                        hi = count - 1;
                        break;
                    }

                    if (value < keys[hi] == ascending)
                        break;
                    lo = hi;
                    inc += inc;
                }
            }
            else
            {
                hi = lo;
                while (true)
                {
                    lo -= inc;
                    if (lo <= 0)
                    {
                        lo = 0;
                        break;
                    }

                    if (value >= keys[lo] == ascending)
                        break;
                    hi = lo;
                    inc += inc;
                }
            }

            return BinarySearch(value, lo, hi);
        }
    }
}
