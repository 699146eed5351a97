/*
 * Sorts a copy of the values once, reads the minimum and maximum from its ends and interpolates
 * the three quartiles with Percentile. Outlier bounds lie 1.5 interquartile ranges beyond Q1 and
 * Q3. They are fixed at construction, together with the sorted values that fall outside them.
 * IsOutlier applies the same bounds to any value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.FormattableString;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// quartiles and percentiles
    /// </summary>
    public readonly struct Quartiles
    {
        /// <summary>
        /// computes the min, first quartile, median, third quartile, and max
        /// </summary>
        public Quartiles(IEnumerable<double> values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            var sortedValues = values.OrderBy(o => o).ToArray();
            var count = sortedValues.Length;
            // An empty input gives all zeros and bounds of 0, so no outliers.
            if (count == 0)
            {
                Min = 0;
                Q1 = 0;
                Median = 0;
                Q3 = 0;
                Max = 0;
            }
            else if (count == 1)
            {
                // Percentile needs at least two elements, so a single value fills every field.
                var v = sortedValues[0];
                Min = v;
                Q1 = v;
                Median = v;
                Q3 = v;
                Max = v;
            }
            else
            {
                Min = sortedValues[0];
                Q1 = Percentile(sortedValues, 25);
                Median = Percentile(sortedValues, 50);
                Q3 = Percentile(sortedValues, 75);
                Max = sortedValues[count - 1];
            }

            // Values 1, 2, 3, 4 give Q1 1.75 and Q3 3.25, an IQR of 1.5 and bounds −0.5 and 5.5,
            // so none of them is an outlier.
            var iqr = Q3 - Q1;
            var lowerBound = Q1 - 1.5 * iqr;
            var upperBound = Q3 + 1.5 * iqr;
            OutlierLowerBound = lowerBound;
            OutlierUpperBound = upperBound;
            // Outliers come out in ascending order because they are filtered from the sorted
            // array.
            Outliers = sortedValues.Where(value => value < lowerBound || value > upperBound).ToArray();
        }

        /// <summary>
        /// gets the minimum value in the data
        /// </summary>
        public double Min { get; }

        /// <summary>
        /// gets the lower or first quartile value in the data
        /// </summary>
        public double Q1 { get; }

        /// <summary>
        /// gets the median value in the data
        /// </summary>
        public double Median { get; }

        /// <summary>
        /// gets the upper or third quartile value in the data
        /// </summary>
        public double Q3 { get; }

        /// <summary>
        /// gets the maximum value in the data
        /// </summary>
        public double Max { get; }

        /// <summary>
        /// gets the interquartile range: Q3 - Q1
        /// </summary>
        public double IQR => Q3 - Q1;

        /// <summary>
        /// gets upper limit of the outlier range: Q3 + 1.5 * IQR
        /// </summary>
        public double OutlierUpperBound { get; }

        /// <summary>
        /// gets lower limit of the outlier range: Q1 - 1.5 * IQR
        /// </summary>
        public double OutlierLowerBound { get; }

        /// <summary>
        /// gets an array of outliers, outside of the range [<see cref="OutlierLowerBound"/>, <see cref="OutlierUpperBound"/>]
        /// </summary>
        public double[] Outliers { get; }

        /// <summary>
        /// returns true if value is an outlier
        /// </summary>
        public bool IsOutlier(double value)
        {
            return value < OutlierLowerBound || value > OutlierUpperBound;
        }

        /// <summary>
        /// converts this instance to string with 3 decimal places
        /// </summary>
        public override string ToString()
        {
            if (Outliers.Length == 0)
                return Invariant($"min={Min:F3}, low={Q1:F3}, median={Median:F3}, high={Q3:F3}, max={Max:F3}");
            string[] outliers = Outliers.Select(s => Invariant($"{s:F3}")).ToArray();
            return Invariant($"min={Min:F3}, low={Q1:F3}, median={Median:F3}, high={Q3:F3}, max={Max:F3}, outliers[{string.Join(" ", outliers)}]");
        }

        // https://en.wikipedia.org/wiki/Percentile
        internal static double Percentile(double[] sortedData, int p)
        {
            // N only chooses between the two branches; when it is below 1, the first two elements
            // are interpolated, which matches plusone = 1.
            var N = (double)(sortedData.Length + 1) * p / 100;
            double Xl, Xu;
            // Pn is the 1-based rank (n−1)·p/100 + 1, plusone is its whole part, and the fraction
            // weights the step to the next element. For 4 values and p = 25, Pn is 1.75, giving
            // data[0] + 0.75·(data[1] − data[0]). Callers pass p below 100 and at least two
            // elements, which keeps plusone inside the array.
            var Pn = (p / 100d) * (sortedData.Length - 1) + 1d;
            var plusone = (int)Math.Floor(Pn);
            if (N >= 1)
            {
                Xl = sortedData[plusone - 1];
                Xu = sortedData[plusone];
            }
            else
            {
                Xl = sortedData[0];
                Xu = sortedData[1];
            }
            var decimalPart = Pn - plusone;
            return Xl + decimalPart * (Xu - Xl);
        }
    }
}
