/*
 * Accepts a char whose code is 32 to 65519, except 127.
 */
namespace Norvomex.Foundation.Helper
{
    internal static class CharExtension
    {
        internal static bool IsHumanReadable(this char c)
        {
            return c > 31 && c < 65520 && (int)c != 127;
        }
    }
}
