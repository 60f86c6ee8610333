/*
 * Accepts a password only when it is 8 to 16 characters long and every character is an ASCII
 * letter or digit.
 */
using System;

namespace Norvomex.Foundation.Helper
{
    public static class CheckPasswordHelper
    {
        public static bool IsValidPassword(string password)
        {
            //use [a-z A-Z 0-9] for password
            bool result = true;
            // Both bounds are inclusive, so lengths 8 and 16 pass while 7 and 17 fail.
            if((password.Length < PWD_MINLEN) || (password.Length > PWD_MAXLEN))
                return false;
            for (int i = 0; i < password.Length; i++)
            {
                // Each character is tested as a digit, then as a lowercase letter, then as an
                // uppercase letter. Only a character outside all three ranges rejects the
                // password. For example, "abc_1234" fails at '_' and the loop stops there.
                if (0 > Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) - Convert.ToInt32('0') || Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) - Convert.ToInt32('9') > 0)
                {
                    if (0 > Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) - Convert.ToInt32('a') || Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) - Convert.ToInt32('z') > 0)
                    {
                        if (0 > Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) - Convert.ToInt32('A') || Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) - Convert.ToInt32('Z') > 0)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        private const int PWD_MINLEN = 8;
        private const int PWD_MAXLEN = 16;
    }
}
