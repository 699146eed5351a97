/*
 * A chainage info row of the trolley log that gives a chainage value and the chainage direction.
 * It takes part in duplicate checking by its chainage.
 */
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.ChainageInfo" /> item with a chainage value.
    /// </summary>
    public class TrolleyChainageValue : TrolleySynchronizationItemBase
    {
        public TrolleyChainageValue(double chainage, long timeStamp, double odometer, Direction chainageDirection)
            : base(TrolleyDataItemType.ChainageInfo, timeStamp, odometer)
        {
            Chainage = chainage;
            ChainageDirection = chainageDirection;
        }

        /// <summary>
        ///     The chainage value [meter].
        /// </summary>
        public double Chainage { get; }

        /// <summary>
        ///     The direction of the chainage at this point.
        /// </summary>
        public Direction ChainageDirection { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyChainageValue(Chainage, TimeStamp, Odometer, ChainageDirection);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            var o = other as TrolleyChainageValue;
            return o != null
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer)
                   && o.Chainage.Equals(Chainage)
                   && o.ChainageDirection == ChainageDirection;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, " {0:F3}m {1}", Chainage, ChainageDirection);
        }
    }
}
