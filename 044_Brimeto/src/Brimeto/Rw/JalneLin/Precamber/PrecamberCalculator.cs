/*
 * Turns bridge precamber records into height corrections by chainage. Each record becomes one
 * element that covers Chainage ± Length/2 and returns a parabola. The parabola equals Midspan at
 * the record's chainage and goes to zero at both ends. GetHeightDiff finds the element
 * covering a chainage, reusing the last element found while the chainage stays inside it, and
 * returns 0 where no element applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Precamber
{
    public class PrecamberCalculator
    {
        /// <summary>
        /// Starts as an empty provider, so an instance built without records always returns 0.
        /// </summary>
        private ICalcElementProvider m_ElementProvider = new BinarySearchCalcElementProvider();
        /// <summary>
        /// Caches the last hit, so consecutive chainages on the same span skip the binary search.
        /// </summary>
        private CalculationElement m_LastElement = null;

        public PrecamberCalculator()
        {
        }

        /// <summary>
        /// A null or empty list keeps the empty provider.
        /// </summary>
        public PrecamberCalculator(List<IPrecamberRecord> precamberList)
        {
            if (precamberList != null && precamberList.Count > 0)
            {
                BuildCalculationElements(precamberList);
            }
        }

        /// <summary>
        /// Example: for a record with Length 20 and Midspan 0.05 at chainage c, a call at c + 4
        /// gives 0.05 − 0.0005·16 = 0.042.
        /// </summary>
        public double GetHeightDiff(double chainage)
        {
            double result = 0;

            CalculationElement element = GetCalculationElement(chainage);
            if (element != null)
                result = element.Calculate(chainage);

            return result;
        }

        private CalculationElement GetCalculationElement(double chainage)
        {
            // The cache is replaced when the chainage leaves it, and a miss stores null, so the
            // next call searches again.
            if (m_LastElement == null || !m_LastElement.InsideRange(chainage))
                m_LastElement = m_ElementProvider.GetCalculationElement(chainage);

            return m_LastElement;
        }

        private bool BuildCalculationElements(List<IPrecamberRecord> precamberList)
        {
            var result = false;
            var elementList = new List<CalculationElement>(precamberList.Count);

            foreach (IPrecamberRecord curVertElement in precamberList)
            {
                var half = curVertElement.Length / 2;
                var lowerPart = curVertElement.Chainage - half;
                var upperPart = curVertElement.Chainage + half;
                // a=h/(l/2)²
                var constant = (curVertElement.Midspan) / (half * half);

                // The values are copied into locals that the lambda captures, so each element
                // keeps its own record's chainage and midspan.
                var recChainage = curVertElement.Chainage;
                var recMid = curVertElement.Midspan;
                var calculator = new Calculator((double chainage) =>
                {
                    double quadroatisch = 0.0;
                    var fs = chainage - recChainage;
                    quadroatisch = (-constant * (fs * fs)) + recMid;

                    // A negative midspan gives negative values. Rounding at a span end can leave a
                    // tiny value of the other sign where it is zero; that is returned as zero.
                    if (quadroatisch * recMid < 0)
                        quadroatisch = 0;

                    return quadroatisch;
                });

                CalculationElement calculationElement = new CalculationElement(lowerPart, upperPart, calculator);

                elementList.Add(calculationElement);
            }

            m_ElementProvider = new BinarySearchCalcElementProvider(elementList);

            return result;
        }
    }
}
