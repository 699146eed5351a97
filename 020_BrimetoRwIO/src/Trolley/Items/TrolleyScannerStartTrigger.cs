/*
 * A scanner start trigger that carries only a timestamp and no odometer. The reader builds it from
 * the timestamp column and drops the row's odometer and value columns. The writer emits an empty
 * point number and zeros for those columns.
 */
using System.Globalization;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.ScannerStartTrigger" /> item <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyScannerStartTrigger : TrolleyItemBase
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleyScannerStartTrigger" />.
        /// </summary>
        /// <param name="timeStamp">The timestamp [Microseconds].</param>
        public TrolleyScannerStartTrigger(long timeStamp)
            : base(TrolleyDataItemType.ScannerStartTrigger, timeStamp)
        {
        }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyScannerStartTrigger(TimeStamp);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            // Compares by the Type tag rather than the class, so any item that reports
            // ScannerStartTrigger with the same timestamp counts as equal.
            return other != null
                   && other.Type == TrolleyDataItemType.ScannerStartTrigger
                   && other.TimeStamp == TimeStamp;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Prints the timestamp as minutes and seconds, e.g. 5,250,000 µs as '000:05.250'.
            var timeSec = TimeStamp / 1e6;
            return string.Format(CultureInfo.InvariantCulture, "{0:D3}:{1:00.000} +++ START SCAN +++",
                (int) (timeSec / 60), timeSec % 60);
        }
    }
}
