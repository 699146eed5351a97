/*
 * Converts between DateTime and whole seconds since the Unix epoch, in UTC.
 */
using System;

namespace Brimeto.Rw.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Converts .NET 4.x datetime struck to Unix timestamp.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>
        /// Unix timestamp.
        /// </returns>
        public static long ToUnixTime(this DateTime date)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // DateTime subtraction ignores Kind, so a local time is converted to UTC first.
            // Convert.ToInt64 rounds half to even, so 2.5 seconds gives 2.
            var utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
            return Convert.ToInt64((utc - epoch).TotalSeconds);
        }

        /// <summary>
        /// Converts Unix time stamp to .NET 4.x DateTime.
        /// </summary>
        /// <param name="unixTime">The unix time.</param>
        /// <returns>
        /// Date time object.
        /// </returns>
        public static DateTime FromUnixTime(this long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The result always has Kind Utc, and negative values give times before the epoch.
            return epoch.AddSeconds(unixTime);
        }
    }
}
