/*
 * Validates password format and reports the current security transfer mode read from the
 * configuration.
 */
using System;
using Norvomex.Foundation.Core;

namespace Norvomex.Helper
{
    internal static class SecureModeHelper
    {
        //密码长度为：8L16
        const int PWD_MINLEN = 8;
        const int PWD_MAXLEN = 16;
        /// <summary>
        /// Accepts only passwords of 8 to 16 characters made solely of ASCII digits and letters.
        /// 'abc12345' passes, 'abc-1234' fails on the hyphen, and a 17-character string fails on
        /// length. Letters outside A–Z and a–z, such as 'é', are rejected. A null password throws,
        /// since Length is read first.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            bool b_ValidPassword = true;
            if (password.Length < PWD_MINLEN || password.Length > PWD_MAXLEN)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < password.Length; i++)
                {
                    // A character is rejected only when it falls outside all three ranges, and the
                    // first rejected character ends the scan.
                    if (Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) < Convert.ToInt32('0') || Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) > Convert.ToInt32('9'))//'0'L'9'
                    {
                        if (Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) < Convert.ToInt32('a') || Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) > Convert.ToInt32('z'))//'a'L'z'
                        {
                            if (Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) < Convert.ToInt32('A') || Convert.ToInt32(Convert.ToChar(password.Substring(i, 1))) > Convert.ToInt32('Z'))//'A'L'Z'
                            {
                                b_ValidPassword = false;
                                break;
                            }
                        }
                    }
                }
            }
            return b_ValidPassword;
        }

        /// <summary>
        /// The three mode checks read the configuration on every access. At most one is true, and
        /// none is true when the mode has some other value.
        /// </summary>
        public static bool IsEasyMode
        {
            get
            {
                return ConfigurationManager.CurrentConfiguration.SecurityTransferMode == CoreSecurityTransferMode.None;
            }
        }
        public static bool IsSecureMode
        {
            get
            {
                return ConfigurationManager.CurrentConfiguration.SecurityTransferMode == CoreSecurityTransferMode.Ecdh;
            }
        }
        public static bool IsSuperSecureMode
        {
            get
            {
                return ConfigurationManager.CurrentConfiguration.SecurityTransferMode == CoreSecurityTransferMode.AESEncrypt;
            }
        }
    }
}
