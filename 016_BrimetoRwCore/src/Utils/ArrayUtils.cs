/*
 * Helpers for sorted double arrays: binary searches for the last element at or before a value and
 * the first element at or after it, an ascending-order check, exact element-wise equality, a
 * column-array conversion and an in-place offset.
 */
using System;

namespace Brimeto.Rw.Core.Utils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Index of the last element that is less than or equal to <paramref name="x"/> in an
        /// ascending array, or -1 if every element is greater.
        /// </summary>
        public static int BinarySearchIndexBefore(double[] values, double x)
        {
            return BinarySearchIndexBefore(values, x, 0, values.Length);
        }

        /// <summary>
        /// Like <see cref="BinarySearchIndexBefore(double[], double)"/> but only looks at the
        /// indices from <paramref name="fromIndex"/> (inclusive) to <paramref name="toIndex"/>
        /// (exclusive); returns fromIndex - 1 if every element there is greater.
        /// </summary>
        public static int BinarySearchIndexBefore(double[] values, double x, int fromIndex, int toIndex)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            int lo = fromIndex, hi = toIndex; // answer lies in [lo - 1, hi - 1]
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (values[mid] <= x) lo = mid + 1;
                else hi = mid;
            }
            return lo - 1;
        }

        /// <summary>
        /// Index of the first element that is greater than or equal to <paramref name="x"/> in an
        /// ascending array, or values.Length if every element is smaller.
        /// </summary>
        public static int BinarySearchIndexAfter(double[] values, double x)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            int lo = 0, hi = values.Length;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (values[mid] < x) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// True if the values never decrease (ascending order).
        /// </summary>
        public static bool CheckOrder(double[] values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            for (int i = 1; i < values.Length; i++)
            {
                if (!(values[i] >= values[i - 1])) return false;
            }
            return true;
        }

        /// <summary>
        /// True if both arrays are null, or have the same length and equal elements by
        /// IEquatable (for doubles NaN equals NaN).
        /// </summary>
        public static bool EqualsExcatly<T>(this T[] a, T[] b) where T : IEquatable<T>
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!a[i].Equals(b[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// True if both arrays are null, or have the same dimensions and equal elements (NaN
        /// equals NaN).
        /// </summary>
        public static bool EqualsExcatly(this double[,] a, double[,] b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.GetLength(0) != b.GetLength(0) || a.GetLength(1) != b.GetLength(1)) return false;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                for (int j = 0; j < a.GetLength(1); j++)
                {
                    if (!a[i, j].Equals(b[i, j])) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns N values into N rows of one column.
        /// </summary>
        public static double[,] To2D(double[] values)
        {
            var result = new double[values.Length, 1];
            for (int i = 0; i < values.Length; i++) result[i, 0] = values[i];
            return result;
        }

        /// <summary>
        /// Turns a jagged array of N rows of equal length into a rectangular one.
        /// </summary>
        public static double[,] To2D(double[][] values)
        {
            int n = values.Length;
            int dim = n == 0 ? 0 : values[0].Length;
            var result = new double[n, dim];
            for (int i = 0; i < n; i++)
            {
                if (values[i].Length != dim) throw new ArgumentException("rows differ in length", nameof(values));
                for (int j = 0; j < dim; j++) result[i, j] = values[i][j];
            }
            return result;
        }

        /// <summary>
        /// Adds <paramref name="offset"/> to every element, in place.
        /// </summary>
        public static void AddOffset(double[] values, double offset)
        {
            for (int i = 0; i < values.Length; i++) values[i] += offset;
        }
    }
}
