/*
 * Converts between DateTime and counts from the Unix epoch: milliseconds for event timestamps,
 * seconds for the other pair.
 */
using System;

namespace Norvomex.Foundation.Beyla
{
    public static class DateTimeExtension
    {
        public static long ToUnixTimeIntervalMS(this System.DateTime dateTime)
        {
            // ToUniversalTime treats Unspecified values as local. Convert.ToInt64 rounds to the
            // nearest whole millisecond rather than truncating.
            DateTime toTime = dateTime.ToUniversalTime();
            var baseTime = new System.DateTime(1970, 1, 1, 0, 0, 0, toTime.Kind);
            return Convert.ToInt64((toTime - baseTime).TotalMilliseconds);
        }

        /// <summary>
        /// The target value is ignored, and the result is always UTC.
        /// </summary>
        public static System.DateTime FromUnixTimeIntervalMS(this System.DateTime target, long timestamp)
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return dtStart.AddMilliseconds(timestamp);
        }

        public static long ToUnixTimestamp(this System.DateTime dateTime)
        {
            // There is no conversion to UTC here: the epoch takes the input's Kind, so a local
            // reading is counted as if its wall-clock time were UTC.
            var baseTime = new System.DateTime(1970, 1, 1, 0, 0, 0, dateTime.Kind);
            return Convert.ToInt64((dateTime - baseTime).TotalSeconds);
        }

        public static System.DateTime FromUnixTimestamp(this System.DateTime target, long timestamp)
        {
            // Takes the target's Kind, so the result is labelled Local or UTC to match the target.
            DateTime dtStart = new System.DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            return dtStart.AddSeconds(timestamp);
        }
    }
}
