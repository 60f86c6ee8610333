namespace Norvomex.Foundation.Security
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Stage of the pairing handshake: Prepare → Challenge → Response → Verify.
    /// </summary>
    public enum SecurityInfoStage
    {
        Prepare,
        Challenge,
        Response,
        Verify
    }

    /// <summary>
    /// The pairing state of one peer. The challenger makes random bytes and a session ID and sends
    /// them encrypted with its passphrase; the responder decrypts them with its own passphrase,
    /// adds one to the first byte and sends them back encrypted; the challenger decrypts, takes the
    /// one away and compares with what it made. Both passphrases match only when the bytes do.
    /// </summary>
    public class SecurityInfo
    {
        private const int RandomLength = 16;

        private readonly byte[] original;
        private byte[] randomBytes;
        private byte[] encryptedBytes;
        private SecureString passphrase;

        public SecurityInfo(SecurityInfoStage stage)
        {
            Stage = stage;

            // Only the side that is about to challenge makes the random bytes and the session ID.
            if (stage == SecurityInfoStage.Prepare)
            {
                original = new byte[RandomLength];
                var session = new byte[4];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(original);
                    random.GetBytes(session);
                }

                SessionID = BitConverter.ToInt32(session, 0) & int.MaxValue;
            }
        }

        public SecurityInfoStage Stage { get; set; }

        public int SessionID { get; set; }

        /// <summary>
        /// The crypto code as the challenge brought it.
        /// </summary>
        public byte[] SecretBytes { get; set; }

        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Setting a new passphrase decrypts the received bytes again, so a wrong one can be retried.
        /// </summary>
        public SecureString Passphrase
        {
            get
            {
                return passphrase;
            }

            set
            {
                passphrase = value;
                if (encryptedBytes != null)
                {
                    randomBytes = null;
                }
            }
        }

        /// <summary>
        /// The plain bytes: the received bytes decrypted with the passphrase, else (on the
        /// challenging side) a copy of the bytes it made. The array is kept, so changes to it stay.
        /// </summary>
        public byte[] RandomBytes
        {
            get
            {
                if (randomBytes == null)
                {
                    if (encryptedBytes != null && passphrase != null)
                    {
                        randomBytes = Transform(encryptedBytes, false);
                    }
                    else if (original != null)
                    {
                        randomBytes = (byte[])original.Clone();
                    }
                }

                return randomBytes;
            }
        }

        /// <summary>
        /// Reading gives RandomBytes encrypted with the passphrase; setting stores the bytes
        /// received from the peer (null goes back to the bytes this side made).
        /// </summary>
        public byte[] EncryptedBytes
        {
            get
            {
                var plain = RandomBytes;
                return plain == null || passphrase == null ? encryptedBytes : Transform(plain, true);
            }

            set
            {
                encryptedBytes = value;
                randomBytes = null;
            }
        }

        /// <summary>
        /// Key stream cipher for the file data of a paired connection, from the passphrase and the
        /// session ID that both sides share.
        /// </summary>
        internal ICryptoTransform CreateStreamTransform()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = DeriveKey(BitConverter.GetBytes(SessionID));
            aes.IV = new byte[16];
            return aes.CreateEncryptor();
        }

        private byte[] Transform(byte[] data, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = DeriveKey(null);
                aes.IV = new byte[16];
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    // Whole blocks only; a peer's code of another size is cut, which fails the check.
                    var length = data.Length - data.Length % 16;
                    return transform.TransformFinalBlock(data, 0, length);
                }
            }
        }

        private byte[] DeriveKey(byte[] salt)
        {
            var text = string.Empty;
            if (passphrase != null)
            {
                IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(passphrase);
                try
                {
                    text = Marshal.PtrToStringUni(pointer);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }

            using (var sha = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                if (salt != null)
                {
                    Array.Resize(ref bytes, bytes.Length + salt.Length);
                    Array.Copy(salt, 0, bytes, bytes.Length - salt.Length, salt.Length);
                }

                return sha.ComputeHash(bytes);
            }
        }
    }
}
