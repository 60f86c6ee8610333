/*
 * Holds shared, writable start timestamps for the metrics code, each set to local DateTime.Now
 * when the type is initialized.
 */
using System;

namespace Norvomex.Foundation.Metrics
{
    public class DateTimeHelper
    {
        public static DateTime discoverStartTime = DateTime.Now;
        public static DateTime itemTransferStartTime = DateTime.Now;
        public static DateTime sendSessionStartTime = DateTime.Now;
        public static DateTime receiveSessionStartTime = DateTime.Now;
    }
}
