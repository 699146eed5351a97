/*
 * Smooths the y values of a list of items with a Gaussian kernel over their x values. FilterItems
 * reads x and y once per item through the derived class's SelectX and SelectY and sorts the pairs
 * by x. For each pair it computes a Gaussian-weighted mean of y from its sorted neighbours, then
 * passes that mean to CreateUpdatedItem to build the result. The returned array is in ascending x
 * order, not input order. The weights depend only on x distance and Sigma.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Filter
{
    /// <summary>
    ///   Provides Gaussian filtering operation on items.
    /// </summary>
    /// <typeparam name="T">
    ///   Filtered item type.
    /// </typeparam>
    public abstract class GaussianFilter<T>
    {
        /// <summary>
        /// Pairs the extracted coordinates with the source item, so the item travels through the
        /// sort and can be rebuilt afterwards.
        /// </summary>
        private struct FilterItem
        {
            public FilterItem(double x, double y, T original)
            {
                X = x;
                Y = y;
                Original = original;
            }

            public double X { get; }
            public double Y { get; }

            public T Original { get; }
        }

        /// <summary>
        ///   Processes given items in Gaussian filtering operation.
        /// </summary>
        /// <param name="items">
        ///   Items to filter. Must not be null.
        /// </param>
        /// <returns>
        ///   Filtered items, never null.
        /// </returns>
        public T[] FilterItems(IList<T> items)
        {
            // Null is rejected without a parameter name. An empty list returns an empty array
            // before any abstract member is called.
            if (items == null)
            {
                throw new ArgumentNullException();
            }

            int count = items.Count;

            if (count == 0)
            {
                return new T[0];
            }

            FilterItem[] values = new FilterItem[count];

            for (int i = 0; i < count; ++i)
            {
                T item = items[i];

                double x = SelectX(item);
                double y = SelectY(item);

                values[i] = new FilterItem(x, y, item);
            }

            // Sorting lets ComputeFilteredValue walk outwards and stop early, because weights then
            // only shrink away from the reference. Array.Sort is not stable, so items with equal x
            // may come out in any order.
            Array.Sort(values, new FilterItemComparer());

            T[] filtered = new T[count];

            for (int i = 0; i < count; ++i)
            {
                // Each output index matches the sorted position, so filtered[i] belongs to
                // values[i], not to items[i].
                double fy = ComputeFilteredValue(i, Sigma, values);

                T original = values[i].Original;

                filtered[i] = CreateUpdatedItem(original, fy);
            }

            return filtered;
        }

        /// <summary>
        ///   Extracts x item value.
        /// </summary>
        /// <param name="item">
        ///   Item to get value from.
        /// </param>
        /// <returns>
        ///   Extracted value.
        /// </returns>
        protected abstract double SelectX(T item);

        /// <summary>
        ///   Extracts y item value.
        /// </summary>
        /// <param name="item">
        ///   Item to get value from.
        /// </param>
        /// <returns>
        ///   Extracted value.
        /// </returns>
        protected abstract double SelectY(T item);

        /// <summary>
        ///   Creates a copy of given item that includes the filtered
        ///   y value.
        /// </summary>
        /// <param name="original">
        ///   Original to copy.
        /// </param>
        /// <param name="filteredY">
        ///   Filtered y value to update.
        /// </param>
        /// <returns>
        ///   Updated item.
        /// </returns>
        protected abstract T CreateUpdatedItem(T original, double filteredY);

        /// <summary>
        ///   Initialize new instance.
        /// </summary>
        /// <param name="sigma">
        ///   Sigma to use (standard deviation)
        /// </param>
        protected GaussianFilter(double sigma)
        {
            // Zero would make the exponent of every weight divide by zero, and negative values are
            // rejected as well.
            if (sigma <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sigma), "sigma <= 0");
            }

            Sigma = sigma;
        }

        /// <summary>
        ///   Gets standard deviation.
        /// </summary>
        public double Sigma { get; }

        /// <summary>
        /// Returns the weighted mean of y around values[index]. The reference itself has weight 1,
        /// and each side is scanned outwards until a neighbour's weight falls below 0.01; that last
        /// neighbour is still added before the loop breaks. With sigma 1 and neighbours at x
        /// distances 1, 2 and 3, the weights are about 0.368, 0.018 and 0.0001, so the third is the
        /// last one summed on that side. For y values 0, 3, 0 at x 0, 1, 2, the middle result is 3
        /// / (1 + 2 * 0.368), about 1.73.
        /// </summary>
        private static double ComputeFilteredValue(int index, double sigma, FilterItem[] values)
        {
            int count = values.Length;

            FilterItem refValue = values[index];

            double xref = refValue.X;

            double weightsum = 1.0;
            double y = refValue.Y;

            for (int i = index - 1; i >= 0; --i)
            {
                FilterItem item = values[i];

                double weight = GaussianWeight(item.X - xref, sigma);
                y += weight * item.Y;
                weightsum += weight;

                if (weight < 0.01)
                {
                    break;
                }
            }

            for (int i = index + 1; i < count; ++i)
            {
                FilterItem item = values[i];

                double weight = GaussianWeight(item.X - xref, sigma);
                y += weight * item.Y;
                weightsum += weight;

                if (weight < 0.01)
                {
                    break;
                }
            }

            return y / weightsum;
        }

        /// <summary>
        /// Computes exp(-x²/sigma²), which is 1 at zero distance and drops below 0.01 once |x|
        /// exceeds about 2.15 sigma.
        /// </summary>
        private static double GaussianWeight(double x, double sigma)
        {
            return Math.Exp(-x * x / (sigma * sigma));
        }

        /// <summary>
        /// Orders by x only; y and the original item play no part in the order.
        /// </summary>
        private class FilterItemComparer : IComparer<FilterItem>
        {
            public int Compare(FilterItem x, FilterItem y)
            {
                return Compare(x.X, y.X);
            }

            private static int Compare(double x1, double x2)
            {
                if (x1 < x2)
                {
                    return -1;
                }

                if (x1 > x2)
                {
                    return +1;
                }

                return 0;
            }
        }
    }
}
