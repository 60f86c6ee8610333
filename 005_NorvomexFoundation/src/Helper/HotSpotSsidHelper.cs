/*
 * Provides DES encryption of strings to and from Base64, and derives a repeatable eight-letter
 * hotspot password from an SSID through an MD5 hash. Both DES methods return their input unchanged
 * on any failure, so the return value alone does not show whether the call succeeded.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace Norvomex.Foundation.Helper
{
    public static class HotspotSSIDHelper
    {
        /// <summary>
        /// Same 62-character alphabet that GetChar rebuilds on each call.
        /// </summary>
        public const string BaseString = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static string encryptKey = "CHANGEME";


        public static string EncryptDES(string encryptString)
        {

            try
            {
                // DES takes an 8-byte key, so only the first eight characters of encryptKey are
                // UTF-8 encoded here.
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                // The provider's default mode and padding, CBC with PKCS7, apply to both
                // encryption and decryption.
                using (DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider())
                using (ICryptoTransform transform = dCSP.CreateEncryptor(rgbKey, rgbIV))
                using (MemoryStream mStream = new MemoryStream())
                using (CryptoStream cStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock writes the padded last block before the buffer is read;
                    // without it the output would be cut short.
                    cStream.FlushFinalBlock();
                    return Convert.ToBase64String(mStream.ToArray());
                }
            }
            catch (Exception)
            {
                return encryptString;
            }
        }

        public static string DecryptDES(string decryptString)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey);
                byte[] rgbIV = Keys;
                // Invalid Base64 or a padding mismatch throws inside the try, and the input is
                // sent back unchanged.
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                using (DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider())
                using (ICryptoTransform transform = DCSP.CreateDecryptor(rgbKey, rgbIV))
                using (MemoryStream mStream = new MemoryStream())
                using (CryptoStream cStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);

                    cStream.FlushFinalBlock();

                    return Encoding.UTF8.GetString(mStream.ToArray());
                }
            }
            catch
            {
                return decryptString;
            }
        }

        /// <summary>
        /// Hashes the UTF-8 SSID, then for i from 0 to 7 ORs byte i with byte 15 - i, takes the
        /// result mod 26 and maps it to a lowercase letter. For example, bytes 18 and 5 give 23,
        /// index 33 and the letter 'x'. A null SSID throws inside the try and yields an empty
        /// string.
        /// </summary>
        public static string GetHotSpotPassWord(string ssid)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                byte[] srcBytes = Encoding.UTF8.GetBytes(ssid);

                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] md5Bytes = md5.ComputeHash(srcBytes);

                for (int i = 0; i < 8; i++)
                {
                    byte md5Byte = md5Bytes[i];
                    int ret = md5Byte >= 0 ? md5Byte : md5Byte + 256;

                    md5Byte = md5Bytes[md5Bytes.Length - 1 - i];
                    int ret1 = md5Byte >= 0 ? md5Byte : md5Byte + 256;

                    int ret2 = (ret | ret1) % 26;

                    // The offset of 10 skips the digits, so indices 10 to 35 pick 'a' through 'z'.
                    builder.Append(GetChar(10 + ret2));
                }

            }
            catch (Exception)
            {
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds digits, lowercase and then uppercase into a 62-character string and returns the
        /// char at the index; indices outside 0 to 61 throw.
        /// </summary>
        private static char GetChar(int index)
        {
            StringBuilder builder = new StringBuilder();
            for (char i = '0'; i <= '9'; i++)
            {
                builder.Append(i);
            }
            for (char i = 'a'; i <= 'z'; i++)
            {
                builder.Append(i);
            }
            for (char i = 'A'; i <= 'Z'; i++)
            {
                builder.Append(i);
            }
            return builder.ToString()[index];
        }

    }
}
