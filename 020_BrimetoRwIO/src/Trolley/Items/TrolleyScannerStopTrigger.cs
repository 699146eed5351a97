/*
 * A scanner stop trigger that holds only a timestamp. Its log row has an empty point number and
 * zeros for the odometer and both values, and the reader rebuilds it from the timestamp column
 * alone.
 */
using System.Globalization;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.ScannerStopTrigger" /> item <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyScannerStopTrigger : TrolleyItemBase
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleyScannerStopTrigger" />.
        /// </summary>
        /// <param name="timeStamp">The timestamp [Microseconds].</param>
        public TrolleyScannerStopTrigger(long timeStamp)
            : base(TrolleyDataItemType.ScannerStopTrigger, timeStamp)
        {
        }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyScannerStopTrigger(TimeStamp);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            // Equality rests on the Type tag and the timestamp, so any item tagged
            // ScannerStopTrigger at the same microsecond matches, whatever its class.
            return other != null
                   && other.Type == TrolleyDataItemType.ScannerStopTrigger
                   && other.TimeStamp == TimeStamp;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // D3 pads the minutes to at least three digits, and the field simply widens past 999
            // minutes.
            var timeSec = TimeStamp / 1e6;
            return string.Format(CultureInfo.InvariantCulture, "{0:D3}:{1:00.000} --- STOP SCAN ---",
                (int) (timeSec / 60), timeSec % 60);
        }
    }
}
