/*
 * A chainage info row of the trolley log that names a point number and the chainage direction.
 * It takes part in duplicate checking by its code, like a synchronization point.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.ChainageInfo" /> item with a point number.
    /// </summary>
    public class TrolleyChainagePointNumber : TrolleySynchronizationItemBase
    {
        public TrolleyChainagePointNumber(string pointNumber, long timeStamp, double odometer, Direction chainageDirection)
            : base(TrolleyDataItemType.ChainageInfo, timeStamp, odometer)
        {
            if (string.IsNullOrEmpty(pointNumber))
            {
                throw new ArgumentException("The code is mandatory (not null or empty)");
            }
            PointNumber = pointNumber;
            ChainageDirection = chainageDirection;
        }

        /// <summary>
        ///     The point number code.
        /// </summary>
        public string PointNumber { get; }

        /// <summary>
        ///     The direction of the chainage at this point.
        /// </summary>
        public Direction ChainageDirection { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyChainagePointNumber(PointNumber, TimeStamp, Odometer, ChainageDirection);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            var o = other as TrolleyChainagePointNumber;
            return o != null
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer)
                   && o.PointNumber == PointNumber
                   && o.ChainageDirection == ChainageDirection;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, " '{0}' {1}", PointNumber, ChainageDirection);
        }
    }
}
