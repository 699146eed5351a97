/*
 * Adds an odometer reading in meters to a trolley item and derives the speed between two such
 * items.
 */
using System.Globalization;

namespace Brimeto.Rw.IO.Trolley.Items.Base
{
    /// <summary>
    ///     Base class of <see cref="ITrolleyOdometerItem" />.
    /// </summary>
    public abstract class TrolleyOdometerItemBase : TrolleyItemBase, ITrolleyOdometerItem
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleyOdometerItemBase" />.
        /// </summary>
        /// <param name="type">The type of the derived trolley item.</param>
        /// <param name="timeStamp">The timestamp [microseconds].</param>
        /// <param name="odometer">The odometer value [meter].</param>
        protected TrolleyOdometerItemBase(TrolleyDataItemType type, long timeStamp, double odometer)
            : base(type, timeStamp)
        {
            Odometer = odometer;
        }

        /// <inheritdoc />
        public double Odometer { get; }

        /// <inheritdoc />
        public double ComputeVelocity(ITrolleyOdometerItem other)
        {
            // Both differences are taken as this minus other. With this item at 2,000,000 µs and
            // 10 m and the other at 1,000,000 µs and 8 m, the result is 2 m/s. An odometer that
            // falls while time rises gives a negative speed.
            var deltaU = TimeStamp - other.TimeStamp;
            // Equal timestamps return zero instead of dividing by zero, even when the odometers
            // differ.
            if (deltaU == 0)
            {
                return 0.0;
            }
            var delta = deltaU / 1e6;
            return (Odometer - other.Odometer) / delta;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var timeSec = TimeStamp / 1e6;
            // F3 prints the odometer to the millimeter, e.g. 'odo=12.300m'.
            return string.Format(CultureInfo.InvariantCulture, "{0:D3}:{1:00.000} odo={2:F3}m {3}",
                (int) (timeSec / 60), (timeSec % 60), Odometer, Type);
        }
    }
}
