/*
 * Marks the start of an evacuation pause in the trolley log: a pause id, timestamp and odometer.
 * The writer puts the id behind the 'evac_' prefix in the point-number column.
 */
using System.Globalization;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.EvacPauseBegin" /> item of the <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyEvacPauseStartTrigger : TrolleyOdometerItemBase
    {
        public TrolleyEvacPauseStartTrigger(int id, long timeStamp, double odometer)
            : base(TrolleyDataItemType.EvacPauseBegin, timeStamp, odometer)
        {
            Id = id;
        }

        /// <summary>
        ///     The id of the pause, shared with its end item.
        /// </summary>
        public int Id { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyEvacPauseStartTrigger(Id, TimeStamp, Odometer);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            var o = other as TrolleyEvacPauseStartTrigger;
            return o != null
                   && o.Id == Id
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, " #{0}", Id);
        }
    }
}
