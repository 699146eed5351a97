/*
 * Marks the end of a region of interest and carries only a timestamp and an odometer. When
 * TrolleyDataReader parses this row it closes its open region, so later rows get the raw odometer
 * plus the offset fixed while the region was open. The writer puts zeros in both value columns.
 */
using System.Globalization;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.RegionOfInterestEnd" /> item <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyRegionOfInterestEndTrigger : TrolleyOdometerItemBase
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleyRegionOfInterestEndTrigger" />.
        /// </summary>
        /// <param name="timeStamp">The timestamp [Microseconds].</param>
        /// <param name="odometer">The odometer value [Meter].</param>
        public TrolleyRegionOfInterestEndTrigger(long timeStamp, double odometer)
            : base(TrolleyDataItemType.RegionOfInterestEnd, timeStamp, odometer)
        {
        }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyRegionOfInterestEndTrigger(TimeStamp, Odometer);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            // Only the class, timestamp and odometer are compared, since the item carries nothing
            // else.
            var o = other as TrolleyRegionOfInterestEndTrigger;
            return o != null
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Uses the same minute:second layout as the other trigger items, so 61,000,000 µs
            // prints as '001:01.000'.
            var timeSec = TimeStamp / 1e6;
            return string.Format(NumberFormatInfo.InvariantInfo,
                "{0:D3}:{1:00.000} ---  end  region of interest ---",
                (int) (timeSec / 60), timeSec % 60
            );
        }
    }
}
