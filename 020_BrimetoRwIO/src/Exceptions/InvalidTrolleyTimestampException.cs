/*
 * Exception for a measuring timestamp in microseconds that cannot be accepted, keeping the value
 * and a message worded by its sign.
 */
namespace Brimeto.Rw.IO.Exceptions
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Gets thrown, when a survey-file is read that contains a timestamp, which
    /// is not valid, such as '0µs', '-938µs', and others.
    /// </summary>
    public class InvalidTrolleyTimestampException : Exception
    {
        public InvalidTrolleyTimestampException(long timestamp)
            : base(BuildMessage(timestamp))
        {
            Timestamp = timestamp;
        }

        /// <summary>
        /// The reason follows the standard message after a single space.
        /// </summary>
        public InvalidTrolleyTimestampException(long timestamp, string reason)
            : base(BuildMessage(timestamp) + ' ' + reason)
        {
            Timestamp = timestamp;
        }

        public long Timestamp { get; private set; }

        /// <summary>
        /// Picks the wording by sign: -938 gives "Negative Timestamp '-938µs' is invalid", 0 a
        /// fixed zero text, and positive values the plain form.
        /// </summary>
        private static string BuildMessage(long timestamp)
        {
            if (timestamp == 0)
                return "Zero Timestamp '0µs' is invalid";
            if (timestamp < 0)
                return string.Format(NumberFormatInfo.InvariantInfo, "Negative Timestamp '{0}µs' is invalid", timestamp);
            return string.Format(NumberFormatInfo.InvariantInfo, "Timestamp '{0}µs' is invalid", timestamp);
        }
    }
}
