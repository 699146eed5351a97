/*
 * Builds a dynamic profile from CSV rows that already hold local chainages from LoadLocalChainage.
 * The four widenings are interpolated linearly over those chainages, and the inner bounds are
 * grown by the largest widening on each side. Both results go to the base constructor, which runs
 * before the body, so the in-range check comes afterward. An empty array fails earlier with
 * IndexOutOfRangeException.
 */
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv
{
    public class CsvDynamicClearanceProfile : DynamicClearanceProfileBase
    {
        public CsvDynamicClearanceProfile(string filename, string name, IClearanceProfile innerProfile, BSplineTrack track, CsvDynamicClearanceItem[] items)
            : base(filename, name, innerProfile, track, GetDisplacementInterpolator(items), GetExtendedBounds(innerProfile.Bounds, items))
        {
            var n = items.Length;
            // ChainageMin and ChainageMax are taken from the first and last rows, so they give the
            // true range only when the rows are sorted.
            ChainageMin = items[0].GlobalChainage;
            ChainageMax = items[n - 1].GlobalChainage;
            Count = n;
            NumItemsOutOfRange = items.Count(c => c.OutOfRange);
            // Rows outside the track still count toward Count, but at least two rows must lie
            // strictly inside it.
            if (n - NumItemsOutOfRange < 2) throw new InvalidDataException("chainage in CSV file does not match track");
        }

        public double ChainageMin { get; }

        public double ChainageMax { get; }

        public int Count { get; }

        public int NumItemsOutOfRange { get; }

        /// <summary>
        /// A fraction from 0 to 1: 3 of 12 rows out of range gives 0.25.
        /// </summary>
        public float PercentOutOfRange => (float)NumItemsOutOfRange / Count;

        public int NumItemsInRange => Count - NumItemsOutOfRange;

        public float PercentInRange => 1.0f - PercentOutOfRange;

        /// <summary>
        /// Each data row holds left, right, top, bottom. Out-of-range rows take part at their
        /// extrapolated chainages before or after the track.
        /// </summary>
        private static IInterpolation GetDisplacementInterpolator(CsvDynamicClearanceItem[] items)
        {
            var n = items.Length;
            var chainages = new double[n];
            var data = new double[n, 4];
            for (var i = 0; i < n; ++i)
            {
                var c = items[i];
                chainages[i] = c.LocalChainage;
                data[i, 0] = c.Left;
                data[i, 1] = c.Right;
                data[i, 2] = c.Top;
                data[i, 3] = c.Bottom;
            }
            return new LinearInterpolation(chainages, data);
        }

        /// <summary>
        /// Example: inner X from -1.6 to 1.6 with largest left 0.1 and largest right 0.05 gives X
        /// from -1.7 to 1.65. The largest bottom lowers MinY and the largest top raises MaxY.
        /// </summary>
        private static Bounds2D GetExtendedBounds(Bounds2D innerBounds, CsvDynamicClearanceItem[] items)
        {
            var maxLeft = items[0].Left;
            var maxRight = items[0].Right;
            var maxTop = items[0].Top;
            var maxBottom = items[0].Bottom;
            for (var i = 1; i < items.Length; ++i)
            {
                var item = items[i];
                if (maxLeft < item.Left) maxLeft = item.Left;
                if (maxRight < item.Right) maxRight = item.Right;
                if (maxTop < item.Top) maxTop = item.Top;
                if (maxBottom < item.Bottom) maxBottom = item.Bottom;
            }

            var maxXMin = innerBounds.MinX - maxLeft;
            var maxXMax = innerBounds.MaxX + maxRight;
            var maxYMin = innerBounds.MinY - maxBottom;
            var maxYMax = innerBounds.MaxY + maxTop;
            return new Bounds2D(maxXMin, maxYMin, maxXMax, maxYMax);
        }
    }
}
