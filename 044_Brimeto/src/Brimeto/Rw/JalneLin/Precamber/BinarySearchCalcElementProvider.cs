/*
 * Finds the calculation element whose chainage range contains a given chainage by binary search
 * over a list sorted with CalculationElementComparer. The constructor sorts once, and each lookup
 * narrows the index window using the element's Compare result. A chainage that falls in a gap or
 * outside every element, or an empty list, gives null.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.JalneLin.Comparer;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Precamber
{
    internal class BinarySearchCalcElementProvider : ICalcElementProvider
    {
        private readonly List<CalculationElement> m_ElementList;

        public BinarySearchCalcElementProvider()
            : this(null) { }

        /// <summary>
        /// A null list becomes an empty one. A list that is passed in is kept and sorted in place,
        /// so the caller's list is reordered. The search below is only correct if the comparer's
        /// order agrees with the sign that Compare returns.
        /// </summary>
        public BinarySearchCalcElementProvider(List<CalculationElement> elementList)
        {
            if (elementList != null)
                m_ElementList = elementList;
            else
                m_ElementList = new List<CalculationElement>(1);

            // Sort CalculationElements
            m_ElementList.Sort(new CalculationElementComparer());
        }

        #region ICalcElementProvider Members

        /// <summary>
        /// Returns null rather than searching when there are no elements.
        /// </summary>
        public CalculationElement GetCalculationElement(double chainage)
        {
            if (m_ElementList != null && m_ElementList.Count > 0)
                return BinarySearch(chainage);

            return null;
        }

        #endregion

        /// <summary>
        /// The window [first, count] shrinks each step. Example with three sorted elements and a
        /// chainage inside the last one: first=0 and count=2 give middle 1. If Compare is positive,
        /// first becomes 2 and middle becomes 2; Compare then returns 0 and that element is
        /// returned.
        /// </summary>
        public CalculationElement BinarySearch(double chainage)
        {
            var first = 0;
            int count = m_ElementList.Count - 1;

            // Search within the list (quicker than List.BinarySearch)
            while (first <= count)
            {
                // Written as first + half the span rather than (first + count) / 2, so the sum
                // cannot overflow.
                var middle = first + ((count - first) / 2);
                var result = m_ElementList[middle].Compare(chainage);
                if (result == 0)
                {
                    return m_ElementList[middle];
                }
                else if (result < 0)
                {
                    count = middle - 1; //search in front of current position
                }
                else
                {
                    first = middle + 1; //search after current position
                }
            }

            return null;
        }
    }
}
