/*
 * An immutable set of four non-negative offsets in metres tied to one local chainage, checked on
 * construction and shown in millimetres.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic
{
    /// <summary>
    /// Represents dynamic clearance offsets at a local chainage.
    /// This allows effective clearance to increase compared to the baseline clearance for
    /// given rolling stock. For example a high vehicle at a curve requires a larger gauge.
    /// </summary>
    public readonly struct DynamicClearanceOffset
    {
        /// <summary>
        /// The local chainage where this offset was defined. Local Chainage of the
        /// vehicle during the measurement phase.
        /// </summary>
        public readonly double LocalChainage;

        /// <summary>
        /// Offset to left (meters) at LocalChainage.
        /// </summary>
        public readonly double Left;

        /// <summary>
        /// Offset to right (meters) at LocalChainage.
        /// </summary>
        public readonly double Right;

        /// <summary>
        /// Offset to top (meters) at LocalChainage.
        /// </summary>
        public readonly double Top;

        /// <summary>
        /// Offset to bottom (meters) at LocalChainage.
        /// </summary>
        public readonly double Bottom;

        /// <summary>
        /// Instantiates <see cref="DynamicClearanceOffset"/>.
        /// </summary>
        public DynamicClearanceOffset(
            double localChainage, double left, double right, double top, double bottom)
        {
            // Each offset must be zero or positive, while the chainage is not checked. A default
            // value of the struct skips this constructor and has every field at zero.
            if (left < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(left), "left=" + left);
            }

            if (right < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(right), "right=" + right);
            }

            if (top < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(top), "top=" + top);
            }

            if (bottom < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(bottom), "bottom=" + bottom);
            }

            this.LocalChainage = localChainage;
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        /// <summary>
        /// Prints the chainage to three decimals in metres and the offsets to one decimal in
        /// millimetres, independent of culture. Example: chainage 12.5, left 0.025, right 0.03, top
        /// 0 and bottom 0.01 give "[12.500m] &lt;- 25.0mm | 30.0mm -&gt; | ^ 0.0mm | 10.0mm v".
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "[{0:F3}m] <- {1:F1}mm | {2:F1}mm -> | ^ {3:F1}mm | {4:F1}mm v",
                LocalChainage,
                Left * 1000.0,
                Right * 1000.0,
                Top * 1000.0,
                Bottom * 1000.0);
        }
    }
}
