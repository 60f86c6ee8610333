using System;
using System.Globalization;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// A byte range with an inclusive end, as in the Range and Content-Range headers. A parsed
    /// "a-" has no End (-1) and a parsed "-n" has no Begin (-1) and End n, the suffix length, until
    /// GetResponseRangeBy resolves it against the file length.
    /// </summary>
    public class HttpRange
    {
        public static readonly HttpRange Empty = new HttpRange { Begin = -1, End = -1 };

        public long Begin { get; set; }

        public long End { get; set; }

        public long Length
        {
            get { return End - Begin + 1; }
        }

        /// <summary>
        /// A null range, or one with neither a begin nor an end, is empty.
        /// </summary>
        public static bool IsEmpty(HttpRange range)
        {
            return range == null || (range.Begin < 0 && range.End < 0);
        }

        /// <summary>
        /// Parses "bytes=a-b", "bytes=a-" and "bytes=-n"; only the first range of a list counts.
        /// </summary>
        public static bool TryParse(string header, out HttpRange range)
        {
            range = Empty;
            if (string.IsNullOrEmpty(header))
            {
                return false;
            }

            var value = header.Trim();
            if (!value.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var spec = value.Substring("bytes=".Length).Split(',')[0].Trim();
            var dash = spec.IndexOf('-');
            if (dash < 0)
            {
                return false;
            }

            long begin = -1, end = -1;
            var first = spec.Substring(0, dash).Trim();
            var last = spec.Substring(dash + 1).Trim();
            if ((first.Length > 0 && !long.TryParse(first, NumberStyles.None, CultureInfo.InvariantCulture, out begin)) ||
                (last.Length > 0 && !long.TryParse(last, NumberStyles.None, CultureInfo.InvariantCulture, out end)) ||
                (first.Length == 0 && last.Length == 0) ||
                (first.Length > 0 && last.Length > 0 && end < begin))
            {
                return false;
            }

            range = new HttpRange { Begin = begin, End = end };
            return true;
        }

        /// <summary>
        /// The range to send from a file of the given length: an open end runs to the last byte, a
        /// suffix takes the last bytes, and an end past the file is cut to it. A begin at or past
        /// the end gives a range of length 0.
        /// </summary>
        public static HttpRange GetResponseRangeBy(HttpRange range, long fileLength)
        {
            long begin = range.Begin, end = range.End;
            if (begin < 0)
            {
                begin = Math.Max(0, fileLength - end);
                end = fileLength - 1;
            }
            else if (end < 0 || end >= fileLength)
            {
                end = fileLength - 1;
            }

            begin = Math.Min(begin, fileLength);
            return new HttpRange { Begin = begin, End = Math.Max(end, begin - 1) };
        }

        /// <summary>
        /// The Content-Range value, e.g. "bytes 0-99/1000".
        /// </summary>
        public string GetContentRangeString(long total)
        {
            return string.Format(CultureInfo.InvariantCulture, "bytes {0}-{1}/{2}", Begin, End, total);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", Begin, End);
        }
    }
}
