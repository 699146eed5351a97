/*
 * Orders main point elements by ascending Chainage, so sorting with this comparer puts the lowest
 * chainage first.
 */
using System.Collections.Generic;
using Brimeto.Rw.JalneLin.Mainpoints;

namespace Brimeto.Rw.JalneLin.Comparer
{
    /// <summary>
    /// Implementation of IComparer for comparing two MainpointElements regarding to the chainage.
    /// </summary>
    class MainpointChainageComparer : IComparer<MainpointElement>
    {
        public int Compare(MainpointElement pointA, MainpointElement pointB)
        {
            double difference = pointA.Chainage - pointB.Chainage;
            // Returns the sign of the difference; a NaN chainage on either side fails both tests
            // and compares as equal.
            return (difference > 0) ? 1 : ((difference < 0) ? -1 : 0);
        }
    }
}
