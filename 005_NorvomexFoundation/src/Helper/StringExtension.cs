/*
 * Converts a string into a SecureString, one char at a time and left writable, or into UTF-16
 * little-endian bytes with no byte-order mark; for example, "abc" becomes 6 bytes.
 */
using System.Security;
using System.Text;

namespace Norvomex.Foundation.Helper
{
    internal static class StringExtension
    {
        internal static SecureString ToSecureString(this string s)
        {
            var secure = new SecureString();
            foreach (var c in s.ToCharArray())
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        internal static byte[] ToUnicodeBytes(this string s)
        {
            return Encoding.Unicode.GetBytes(s);
        }
    }
}
