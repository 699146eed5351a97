/*
 * Tests two doubles for equality within an absolute tolerance, 1e-7 by default; the comparison is
 * strict, and a NaN operand always gives false.
 */
using System;
namespace Brimeto.Rw.JalneLin.Common
{
    public class DoubleValue
    {
        public const Double Double_Proximity = 0.0000001;

        public static bool IsEqual(double value1, double value2)
        {
            return IsEqual(value1, value2, Double_Proximity);
        }
        public static bool IsEqual(double value1, double value2, double proximity)
        {
            return Math.Abs(value1 - value2) < proximity;
        }
    }
}
