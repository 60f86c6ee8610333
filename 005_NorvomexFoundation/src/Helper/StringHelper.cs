using System;

namespace Norvomex.Foundation.Helper
{
    internal static class StringHelper
    {
        /// <summary>
        /// Writes the bytes as upper-case hex pairs joined by the separator; null gives an empty
        /// string.
        /// </summary>
        internal static string ByteArrayToHexString(byte[] bytes, string separator)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            return BitConverter.ToString(bytes).Replace("-", separator ?? string.Empty);
        }
    }
}
