/*
 * A synchronization point in the trolley log: a required point code at a timestamp and odometer.
 * Through its base class it takes part in duplicate checking, where its code is compared with the
 * codes of later synchronization points and chainage point numbers. The writer puts the code in
 * the point-number column and zeros in both value columns, because the reader parses those columns
 * on every row.
 */
using System;
using System.Globalization;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a SynchronizationPoint item of the <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleySynchronizationPoint : TrolleySynchronizationItemBase
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleySynchronizationPoint" />.
        /// </summary>
        /// <param name="pointNumber">The point number code (not null or empty).</param>
        /// <param name="timeStamp">The timestamp [microseconds].</param>
        /// <param name="odometer">The odometer value [meter].</param>
        /// <exception cref="ArgumentException" />
        public TrolleySynchronizationPoint(string pointNumber, long timeStamp, double odometer)
            : base(TrolleyDataItemType.SynchronizationPoint, timeStamp, odometer)
        {
            // The reader passes the trimmed point-number column, so a row whose point number is
            // blank or only spaces throws here.
            if (string.IsNullOrEmpty(pointNumber))
            {
                throw new ArgumentException("The code is mandatory (not null or empty)");
            }
            PointNumber = pointNumber;
        }

        /// <summary>
        ///     The point number code.
        /// </summary>
        public string PointNumber { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleySynchronizationPoint(PointNumber, TimeStamp, Odometer);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            var o = other as TrolleySynchronizationPoint;
            // String == is ordinal and case-sensitive, so codes 'P1' and 'p1' are different
            // points.
            return o != null
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer)
                   && o.PointNumber == PointNumber;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Appends the quoted code to the base layout, e.g. "002:05.500 odo=12.300m
            // SynchronizationPoint 'P1'".
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, " '{0}'", PointNumber);
        }
    }
}
