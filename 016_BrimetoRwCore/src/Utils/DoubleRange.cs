/*
 * Generates evenly spaced values over a closed interval.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Utils
{
    public static class DoubleRange
    {
        /// <summary>
        /// Values from <paramref name="start"/> to <paramref name="end"/>, both included, evenly
        /// spaced at most <paramref name="step"/> apart (the spacing shrinks so that the last value
        /// is exactly <paramref name="end"/>). Equal bounds give the single value start.
        /// </summary>
        public static IEnumerable<double> Uniform(double start, double end, double step)
        {
            if (!(step > 0)) throw new ArgumentOutOfRangeException(nameof(step), step, "step must be positive");
            if (double.IsNaN(start) || double.IsNaN(end)) throw new ArgumentException("bounds must be numbers");
            return UniformIterator(start, end, step);
        }

        private static IEnumerable<double> UniformIterator(double start, double end, double step)
        {
            var length = end - start;
            var count = (int)Math.Ceiling(Math.Abs(length) / step - 1e-9);
            if (count < 1)
            {
                yield return start;
                if (length != 0) yield return end;
                yield break;
            }
            for (int i = 0; i < count; i++)
            {
                yield return start + length * i / count;
            }
            yield return end;
        }
    }
}
