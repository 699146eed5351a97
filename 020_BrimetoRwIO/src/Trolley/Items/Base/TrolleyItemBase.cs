/*
 * Shared base for every trolley log item, holding the item's type tag and its microsecond
 * timestamp. Equality is passed to the abstract Equals(ITrolleyItem) that each item class
 * supplies. Hashing uses only the type and the timestamp, and every shown override requires both
 * to match, so items that compare equal also hash alike.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.IO.Trolley.Items.Base
{
    /// <summary>
    ///     Base class of <see cref="ITrolleyItem" />.
    /// </summary>
    public abstract class TrolleyItemBase : ITrolleyItem
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleyItemBase" />.
        /// </summary>
        /// <param name="type">The type of the derived trolley item.</param>
        /// <param name="timeStamp">The timestamp [microseconds].</param>
        protected TrolleyItemBase(TrolleyDataItemType type, long timeStamp)
        {
            Type = type;
            TimeStamp = timeStamp;
        }

        /// <inheritdoc />
        public TrolleyDataItemType Type { get; }

        /// <inheritdoc />
        public long TimeStamp { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Any object that is not an item becomes null here, and every shown
            // Equals(ITrolleyItem) override returns false for null.
            return Equals(obj as ITrolleyItem);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            unchecked
            {
                // unchecked lets the multiplication wrap instead of throwing in a checked build;
                // the factor 397 spreads the type tag before it is XORed with the timestamp hash.
                return ((int) Type * 397) ^ TimeStamp.GetHashCode();
            }
        }

        /// <inheritdoc />
        public abstract ITrolleyItem Clone();

        /// <inheritdoc />
        public abstract bool Equals(ITrolleyItem other);

        /// <inheritdoc />
        public override string ToString()
        {
            // Dividing by 1e6 gives fractional seconds, the int cast truncates them to whole
            // minutes, and % 60 keeps the rest. For example, 3,723,400,000 µs prints as
            // '062:03.400'.
            var timeSec = TimeStamp / 1e6;
            return string.Format(CultureInfo.InvariantCulture, "{0:D3}:{1:00.000} {2}",
                (int) (timeSec / 60), (timeSec % 60), Type);
        }
    }
}
