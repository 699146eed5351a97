/*
 * Binds a chainage range to a delegate that computes a value at a chainage: the constructor
 * rejects a null delegate, and Calculate forwards each call to it.
 */
using System;

namespace Brimeto.Rw.JalneLin.Common
{
    class CalculationElement: ChainageRange
    {
        private readonly Calculator m_CalculationMethod;
        public CalculationElement(double startChainage, double endChainage, Calculator calcMethod) : base (startChainage,endChainage)
        {
            m_CalculationMethod = calcMethod;
            if (m_CalculationMethod == null)
            {
                throw new ArgumentNullException("No valid calculation method");
            }
        }
        public double Calculate(double chainage)
        {
            // No InsideRange check is made, so chainages outside the range are passed to the
            // delegate as well.
            return m_CalculationMethod(chainage);
        }
    }
}
