/*
 * Computes a file's MD5 digest as a hex string and compares it with an expected value, ignoring
 * letter case.
 */
using NLog;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Norvomex.Updater.Helper
{
    public static class CheckPackageMD5
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static string GetInstallPackageMD5(string filePath)
        {
            string result;
            try
            {
                using (MD5 mD = MD5.Create())
                {
                    byte[] input = File.ReadAllBytes(filePath);
                    // BitConverter yields dash-separated byte pairs, so removing the dashes leaves
                    // 32 uppercase hex characters for the 16-byte hash.
                    result = BitConverter.ToString(mD.ComputeHash(input)).Replace("-", string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetInstallPackageMD5: Caught unexpected exception", new object[0]);
                // A read or hash failure is logged and turned into an empty string instead of an
                // exception.
                result = string.Empty;
            }
            return result;
        }
        public static bool CheckInstallPackageMD5(string filePath, string md5) {
            return GetInstallPackageMD5(filePath).ToLower().Equals(md5.ToLower());
        }
    }
}
