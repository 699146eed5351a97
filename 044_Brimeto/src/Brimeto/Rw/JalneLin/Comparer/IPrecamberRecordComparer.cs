/*
 * Orders precamber records by ascending Chainage, so sorting with this comparer puts the lowest
 * chainage first.
 */
using System.Collections.Generic;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Comparer
{
    /// <summary>
    /// Implementation of IComparer for comparing two IPrecamberRecords regarding to the chainage.
    /// </summary>
    class IPrecamberRecordComparer : IComparer<IPrecamberRecord>
    {
        public int Compare(IPrecamberRecord pointA, IPrecamberRecord pointB)
        {
            double difference = pointA.Chainage - pointB.Chainage;
            // The difference is reduced to -1, 0 or +1; a NaN chainage on either side fails both
            // tests and counts as equal.
            return (difference > 0) ? 1 : ((difference < 0) ? -1 : 0);
        }
    }
}
