/*
 * Converts between DateTime and whole milliseconds since the Unix epoch in UTC; for example, 1500
 * maps to the epoch plus 1.5 seconds.
 */
using System;

namespace Norvomex.Foundation.Helper
{
    internal static class DateTimeExtension
    {
        internal static DateTime MillisecondsToDateTime(this long milliseconds)
        {
            return minValue.AddMilliseconds(milliseconds);
        }

        internal static long DateTimeToMilliseconds(this DateTime datetime)
        {
            // Local and Unspecified values are shifted to UTC first, and the fractional
            // millisecond is truncated.
            return (long)(datetime.ToUniversalTime() - minValue).TotalMilliseconds;
        }

        internal static double ToMilliSecond(this TimeSpan timeSpan)
        {
            return timeSpan.TotalMilliseconds;
        }

        private static DateTime minValue = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
