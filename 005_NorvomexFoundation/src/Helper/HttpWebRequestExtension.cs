using System.Net;

namespace Norvomex.Foundation.Helper
{
    internal static class HttpWebRequestExtension
    {
        /// <summary>
        /// Asks for the bytes from begin to end (inclusive); an end before the begin asks for
        /// everything from begin on.
        /// </summary>
        internal static void AddRange(HttpWebRequest request, long begin, long end)
        {
            if (end < begin)
            {
                request.AddRange(begin);
            }
            else
            {
                request.AddRange(begin, end);
            }
        }
    }
}
