/*
 * Tracks the per-dimension minimum, maximum, mean and sample spread of a stream of equal-length
 * vectors without storing them. The first AddData call fixes the dimension count, checks it
 * against Header when names were given, and allocates the arrays. Later calls must match that
 * count; each one updates Min and Max, records Last, then folds the point into the running mean
 * and sum of squared deviations. _sumOfVariances also serves as the has-data flag: while it is
 * null the derived properties return null and the string methods report no data. Reset returns to
 * that state but keeps Header.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// computes online statistics
    /// </summary>
    public sealed class OnlineStatistics
    {
        /// <summary>
        /// Indexed by the number of decimal places, so only 0 to 8 are valid; the positive and
        /// negative format sections force an explicit sign on min, mean and max, while the spread
        /// is shown unsigned.
        /// </summary>
        static readonly string[] FormatsWithDecPlaces =
        {
            "min {0:+0;-0} | {1:+0;-0} ±{2:0} | max {3:+0;-0}", //        0 decimal places
            "min {0:+0.0;-0.0} | {1:+0.0;-0.0} ±{2:0.0} | max {3:+0.0;-0.0}", //      1 decimal place
            "min {0:+0.00;-0.00} | {1:+0.00;-0.00} ±{2:0.00} | max {3:+0.00;-0.00}", //    2 decimal places
            "min {0:+0.000;-0.000} | {1:+0.000;-0.000} ±{2:0.000} | max {3:+0.000;-0.000}", //  3 decimal places
            "min {0:+0.0000;-0.0000} | {1:+0.0000;-0.0000} ±{2:0.0000} | max {3:+0.0000;-0.0000}", //4 decimal places
            "min {0:+0.00000;-0.00000} | {1:+0.00000;-0.00000} ±{2:0.00000} | max {3:+0.00000;-0.00000}", // 5 decimal places
            "min {0:+0.000000;-0.000000} | {1:+0.000000;-0.000000} ±{2:0.000000} | max {3:+0.000000;-0.000000}", // 6 decimal places
            "min {0:+0.0000000;-0.0000000} | {1:+0.0000000;-0.0000000} ±{2:0.0000000} | max {3:+0.0000000;-0.0000000}", // 7 decimal places
            "min {0:+0.00000000;-0.00000000} | {1:+0.00000000;-0.00000000} ±{2:0.00000000} | max {3:+0.00000000;-0.00000000}" // 8 decimal places
        };

        /// <summary>
        /// Running sum of squared deviations from the mean for each dimension; null until the first
        /// AddData call.
        /// </summary>
        double[] _sumOfVariances;

        /// <summary>
        /// creates statistics without dimension names
        /// </summary>
        public OnlineStatistics()
        {
            Header = null;
        }

        /// <summary>
        /// creates statistics with dimension names
        /// </summary>
        public OnlineStatistics(params string[] header)
        {
            // With no names, the dimension stays 0 until the first data point sets it.
            if (header == null || header.Length == 0)
            {
                Header = null;
            }
            else
            {
                Header = header;
                // Naming the dimensions fixes Dim now, so Initialize will reject a first point of
                // a different length.
                Dim = header.Length;
            }
        }

        /// <summary>
        /// adds data to update statistics (min, max, mean, std.dev.)
        /// </summary>
        public void AddData(params double[] x)
        {
            if (x == null)
                throw new ArgumentNullException(nameof(x));
            var xLength = x.Length;
            // A null sum array marks the first call, which sizes all state to this point's length.
            if (_sumOfVariances == null)
            {
                // first call
                Initialize(xLength);
                // First and Last keep the caller's array itself, not a copy, so later changes to
                // that array show up in them.
                First = x;
            }
            else if (xLength != Dim)
            {
                throw new ArgumentException($"The dimension was initialized to {Dim} but {xLength} values were given.", nameof(x));
            }

            // Min and Max start at the extreme doubles, so the first point replaces both.
            UpdateMinMax(x);
            Last = x;
            UpdateMeanAndVariance(x);
        }

        /// <summary>
        /// resets statistics to initial state
        /// </summary>
        public void Reset()
        {
            _sumOfVariances = null;
            // Dim returns to the header length, or to 0, so without a header the next AddData may
            // choose a new length.
            Dim = Header != null ? Header.Length : 0;
            Count = 0;
            Min = null;
            Max = null;
            Mean = null;
            First = null;
            Last = null;
        }

        /// <summary>
        /// gets the number of added x dimensions
        /// </summary>
        public int Dim { get; private set; }

        /// <summary>
        /// gets the names of each dimension of x
        /// </summary>
        public string[] Header { get; }

        /// <summary>
        /// gets the number of data points added to statistics
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// gets the minimum value along each dimension
        /// </summary>
        public double[] Min { get; private set; }

        /// <summary>
        /// gets the maximum value along each dimension
        /// </summary>
        public double[] Max { get; private set; }

        /// <summary>
        /// gets the mean value along each dimension
        /// </summary>
        public double[] Mean { get; private set; }

        /// <summary>
        /// gets the first added data point
        /// </summary>
        public double[] First { get; private set; }

        /// <summary>
        /// gets the last added data point
        /// </summary>
        public double[] Last { get; private set; }

        /// <summary>
        /// gets the sample variance along each dimension
        /// </summary>
        public double[] SampleVariance
        {
            get
            {
                if (_sumOfVariances == null) return null;
                var sampleVariance = new double[Dim];
                // With fewer than two points the variance stays zero, because the n−1 divisor
                // would be zero.
                if (Count > 1)
                {
                    for (var dim = 0; dim < Dim; dim++)
                    {
                        // Divides the squared deviation sum by n−1; for the points 2, 4, 6 the sum
                        // is 8 and the variance is 4.
                        sampleVariance[dim] = _sumOfVariances[dim] / (Count - 1);
                    }
                }

                return sampleVariance;
            }
        }

        /// <summary>
        /// gets the sample standard deviation along each dimension
        /// </summary>
        public double[] SampleStandardDeviation
        {
            get
            {
                if (_sumOfVariances == null) return null;
                var sampleStandardDeviation = new double[Dim];
                if (Count > 1)
                {
                    for (var dim = 0; dim < Dim; dim++)
                    {
                        // Takes the square root of each variance; for 2, 4, 6 this gives 2, and
                        // with fewer than two points the result stays all zeros.
                        sampleStandardDeviation[dim] = Math.Sqrt(SampleVariance[dim]);
                    }
                }

                return sampleStandardDeviation;
            }
        }

        /// <summary>
        /// computes the 95 percent confidence interval by using mean and standard deviation of the added data
        /// </summary>
        public static double ComputeConfidence95Interval(int n, double stdDev)
        {
            if (n <= 0)
            {
                throw new ArgumentException("cannot compute confidence interval for n=" + n);
            }

            // Half-width of the normal-approximation 95 percent interval, 1.96 standard errors; n
            // = 16 and stdDev = 2 give 0.98.
            return 1.96 * stdDev / Math.Sqrt(n);
        }

        /// <summary>
        /// converts the statistics to string with 4 decimal places
        /// </summary>
        public override string ToString()
        {
            // Binds to the params overload with a single 4, which then applies to every dimension.
            return ToString(4);
        }

        /// <summary>
        /// converts the statistics to string
        /// </summary>
        /// <param name="decimalPlaces">the amount of decimal places shown for each x . Max value is 8. Default value is 4.</param>
        public string ToString(params int[] decimalPlaces)
        {
            if (_sumOfVariances == null) return "no data, yet";
            var sb = new StringBuilder();
            // The first dimension is written before the loop, so line breaks go only between
            // dimensions.
            sb.Append(ToStringPerDim(0, SafeGetDecimalPlaces(decimalPlaces, 0)));
            for (var dim = 1; dim < Dim; dim++)
            {
                sb.Append(Environment.NewLine);
                sb.Append(ToStringPerDim(dim, SafeGetDecimalPlaces(decimalPlaces, dim)));
            }

            return sb.ToString();
        }

        static int SafeGetDecimalPlaces(int[] decimalPlaces, int i)
        {
            // A missing or empty list means 4 places for every dimension.
            if (decimalPlaces == null) return 4;
            var length = decimalPlaces.Length;
            if (length == 0)
            {
                return 4;
            }
            // A list shorter than the dimension count repeats its last entry, so {2, 3} formats
            // dimensions 0, 1 and 2 with 2, 3 and 3 places.
            if (i >= length)
            {
                return decimalPlaces[length - 1];
            }

            return decimalPlaces[i];
        }

        /// <summary>
        /// converts the statistics for a single dimension to string
        /// </summary>
        public string ToStringPerDim(int dimension, int decimalPlaces)
        {
            if (_sumOfVariances == null) return "no data, yet";
            var sb = new StringBuilder();
            if (Header != null)
            {
                // When Header is set it has one name per dimension, because Initialize enforces
                // that.
                sb.Append(Header[dimension]);
                sb.Append(": ");
            }

            // A value outside 0 to 8 falls outside the format array and throws.
            var format = FormatsWithDecPlaces[decimalPlaces];
            // Invariant culture keeps the decimal point a dot under any current culture.
            sb.AppendFormat(CultureInfo.InvariantCulture, format, Min[dimension], Mean[dimension], SampleStandardDeviation[dimension], Max[dimension]);
            return sb.ToString();
        }

        void Initialize(int dim)
        {
            if (Header != null && dim != Header.Length)
                throw new InvalidDataException($"Header.Length = {Header.Length} does not match given data.Length = {dim}");

            Dim = dim;
            Mean = new double[dim];
            _sumOfVariances = new double[dim];
            Min = new double[dim];
            Max = new double[dim];
            for (var i = 0; i < dim; i++)
            {
                // double.MinValue is the most negative double, so any first value replaces both
                // extremes.
                Min[i] = double.MaxValue;
                Max[i] = double.MinValue;
            }
        }

        void UpdateMinMax(double[] x)
        {
            for (var i = 0; i < Dim; i++)
            {
                var v = x[i];
                if (v < Min[i])
                    Min[i] = v;
                if (v > Max[i])
                    Max[i] = v;
            }
        }

        void UpdateMeanAndVariance(double[] x)
        {
            Count++;
            for (var i = 0; i < Dim; i++)
            {
                // The delta uses the old mean and the second factor uses the new mean, which keeps
                // the sum exact without storing past points; for 2, 4, 6 the mean runs 2, 3, 4 and
                // the sum runs 0, 2, 8.
                var delta = x[i] - Mean[i];
                Mean[i] += delta / Count;
                _sumOfVariances[i] += delta * (x[i] - Mean[i]);
            }
        }
    }
}
