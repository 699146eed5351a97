/*
 * Holds one gauge and tilt reading from the trolley log: a point code, timestamp, odometer,
 * clockwise inclination and gauge, with the gauge checked on construction. TrolleyDataReader
 * builds it from each measurement row, and TrolleyDataWriter writes the same fields back in the
 * same order. The inclination has no setter, so TrolleyDataFilter replaces each item with a new
 * copy that holds the smoothed inclination.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a Measurement item of the <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyMeasurement : TrolleyOdometerItemBase
    {
        /// <summary>
        /// Stored only in the clockwise sense; InclinationCcw negates it, so 0.01 rad clockwise
        /// reads as -0.01 rad counter-clockwise.
        /// </summary>
        private readonly double _inclinationCw;

        /// <summary>
        ///     Constructor of <see cref="TrolleyMeasurement" />.
        /// </summary>
        /// <param name="timeStamp">The timestamp [microseconds].</param>
        /// <param name="odometer">The odometer value [meter].</param>
        /// <param name="inclinationCw">The measured clockwise inclination [rad]</param>
        /// <param name="gauge">The gauge [meter].</param>
        public TrolleyMeasurement(long timeStamp, double odometer, double inclinationCw, double gauge)
            : this(string.Empty, timeStamp, odometer, inclinationCw, gauge)
        {
        }

        /// <summary>
        ///     Constructor of <see cref="TrolleyMeasurement" />.
        /// </summary>
        /// <param name="code">The point number code.</param>
        /// <param name="timeStamp">The timestamp [microseconds].</param>
        /// <param name="odometer">The odometer value [meter].</param>
        /// <param name="inclinationCw">The measured clockwise inclination [rad]</param>
        /// <param name="gauge">The gauge [meter].</param>
        public TrolleyMeasurement(string code, long timeStamp, double odometer, double inclinationCw, double gauge)
            : base(TrolleyDataItemType.Measurement, timeStamp, odometer)
        {
            // A gauge of zero or below rejects the item, so a log row with gauge 0 produces no
            // measurement and the exception leaves the reader's parse call.
            if (gauge <= 0)
            {
                // Invariant format with three decimals gives the same message on every culture,
                // e.g. 'gauge -0.100m is invalid'.
                throw new InvalidDataException(string.Format(NumberFormatInfo.InvariantInfo,
                    "gauge {0:F3}m is invalid", gauge));
            }
            // A null code is stored as empty, so PointNumber is never null and the writer can put
            // it straight into its column.
            PointNumber = code ?? string.Empty;
            _inclinationCw = inclinationCw;
            Gauge = gauge;
        }

        /// <summary>
        ///     The point number code.
        /// </summary>
        public string PointNumber { get; }

        /// <summary>
        ///     The inclination of the trolley in [rad], defined clockwise.
        /// </summary>
        public double InclinationCw => _inclinationCw;

        /// <summary>
        ///     The inclination of the trolley in [rad], defined counter-clockwise.
        /// </summary>
        public double InclinationCcw => -_inclinationCw;

        /// <summary>
        ///     The gauge value [m].
        /// </summary>
        public double Gauge { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            // Goes through the checking constructor again; an existing item's gauge is already
            // above zero, so this cannot throw.
            return new TrolleyMeasurement(PointNumber, TimeStamp, Odometer, InclinationCw, Gauge);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            // Matches only TrolleyMeasurement instances, and double.Equals compares exactly, so a
            // filtered copy with a smoothed inclination does not equal its source.
            var o = other as TrolleyMeasurement;
            return o != null
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer)
                   && o.InclinationCw.Equals(InclinationCw)
                   && o.Gauge.Equals(Gauge);
        }
    }
}
