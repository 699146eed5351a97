/*
 * Marks the end of an evacuation pause: pause id, timestamp, the corrected odometer and the offset
 * (the odometer gap closed across the pause), which the writer puts into the first value column.
 */
using System.Globalization;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.EvacPauseEnd" /> item of the <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyEvacPauseEndTrigger : TrolleyOdometerItemBase
    {
        public TrolleyEvacPauseEndTrigger(int id, long timeStamp, double odometer, double offset)
            : base(TrolleyDataItemType.EvacPauseEnd, timeStamp, odometer)
        {
            Id = id;
            Offset = offset;
        }

        /// <summary>
        ///     The id of the pause, shared with its start item.
        /// </summary>
        public int Id { get; }

        /// <summary>
        ///     The odometer distance [meter] between the pause start and this item.
        /// </summary>
        public double Offset { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyEvacPauseEndTrigger(Id, TimeStamp, Odometer, Offset);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            var o = other as TrolleyEvacPauseEndTrigger;
            return o != null
                   && o.Id == Id
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer)
                   && o.Offset.Equals(Offset);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, " #{0} offset={1:F3}m", Id, Offset);
        }
    }
}
