/*
 * Orders calculation elements by ascending ChainageStart, so sorting with this comparer puts the
 * earliest-starting element first.
 */
using System.Collections.Generic;
using Brimeto.Rw.JalneLin.Common;

namespace Brimeto.Rw.JalneLin.Comparer
{
    /// <summary>
    /// Implementation of IComparer for comparing two CalculationElements regarding to the start chainage.
    /// </summary>
    class CalculationElementComparer : IComparer<CalculationElement>
    {
        public int Compare(CalculationElement pointA, CalculationElement pointB)
        {
            double difference = pointA.ChainageStart - pointB.ChainageStart;
            // Only the sign of the difference matters; a NaN on either side makes both tests false
            // and reports the two elements as equal.
            return (difference > 0) ? 1 : ((difference < 0) ? -1 : 0);
        }
    }
}
