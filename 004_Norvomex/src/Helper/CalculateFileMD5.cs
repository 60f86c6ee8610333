/*
 * Computes a file's MD5 as an uppercase hex string with no separators, by opening the file,
 * hashing its stream and formatting the bytes.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Norvomex.Helper
{
    class CalculateFileMD5
    {
        private static string ByteArrayToHexString(byte[] buf)
        {
            // BitConverter gives "0A-FF" for bytes 0x0A, 0xFF; removing the dashes yields "0AFF".
            return BitConverter.ToString(buf).Replace("-", string.Empty);
        }

        //	获取文件的md5（16进制字符串）
        public static string MD5File(string fileName)
        {
            return HashFile(fileName, "md5");
        }

        //获取文件的Hash值（16进制字符串） 
        private static string HashFile(string fileName, string algName)
        {
            // A missing file gives an empty string instead of an exception.
            if (!File.Exists(fileName))
                return string.Empty;

            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            byte[] hashBytes = HashData(fs, algName);
            fs.Close();
            return ByteArrayToHexString(hashBytes);
        }

        //获取流的Hash值
        private static byte[] HashData(Stream stream, string algName)
        {
            if (algName == null)
            {
                throw new ArgumentNullException("algName can not be null");
            }
            HashAlgorithm hashAlg;
            // The name is matched ignoring case, so "MD5" and "Sha1" are accepted; any other name
            // throws.
            if (string.Compare(algName, "sha1", true) == 0)
            {
                hashAlg = SHA1.Create();
            }
            else if (string.Compare(algName, "md5", true) == 0)
            {
                hashAlg = MD5.Create();
            }
            else
            {
                throw new Exception("algName must be  sha1 or md5");
            }
            byte[] hashBytes = hashAlg.ComputeHash(stream);
            return hashBytes;
        }
    }
}
