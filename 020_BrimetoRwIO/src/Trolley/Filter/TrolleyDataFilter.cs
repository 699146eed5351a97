/*
 * Smooths the measured inclination over time with a Gaussian filter whose standard deviation is
 * 750,000 µs, or 0.75 s. The timestamp serves as the x value, so x and sigma share the microsecond
 * unit, and the clockwise inclination is the value being smoothed. Each result goes into a new
 * TrolleyMeasurement that keeps the original point number, timestamp, odometer and gauge.
 */
using Brimeto.Rw.Core.Filter;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.IO.Trolley.Filter
{
    internal class TrolleyDataFilter : GaussianFilter<TrolleyMeasurement>
    {
        /// <summary>
        ///     Standard deviation of the Gaussian filter in [microseconds]
        /// </summary>
        private const double TrolleySigma = 750000.0;

        public TrolleyDataFilter() : base(TrolleySigma)
        {
        }

        protected override double SelectX(TrolleyMeasurement item)
        {
            return item.TimeStamp;
        }

        protected override double SelectY(TrolleyMeasurement item)
        {
            return item.InclinationCw;
        }

        protected override TrolleyMeasurement CreateUpdatedItem(TrolleyMeasurement original, double filteredY)
        {
            // The gauge is copied from an existing item and is above zero, so this constructor
            // call cannot throw.
            return new TrolleyMeasurement(original.PointNumber, original.TimeStamp, original.Odometer, filteredY,
                original.Gauge);
        }
    }
}
