/*
 * Validates device names by their trimmed UTF-8 size and derives a default name from the current
 * user name, shortening it until it fits.
 */
namespace Norvomex.Foundation.Helper
{
    public static class DeviceNameHelper
    {
        private const int MaxLength = 18;

        public static bool IsValidition(string name)
        {
            if (string.IsNullOrEmpty(name) ||
                string.IsNullOrEmpty(name.Trim()))
            {
                return false;
            }

            // The limit is in bytes, not characters: six three-byte CJK characters use exactly 18
            // bytes and pass, while seven fail.
            return !(System.Text.Encoding.UTF8.GetByteCount(name.Trim()) > MaxLength);
        }

        public static string DeviceDefaultName
        {
            get
            {
                var computerName = System.Environment.UserName;
                // An invalid name over 18 characters is cut to 18; a shorter invalid one, blank or
                // multibyte, is cut to 6.
                if (!IsValidition(computerName))
                {
                    if (computerName.Length > MaxLength)
                    {
                        computerName = computerName.Substring(0, MaxLength);
                    }
                    else
                    {
                        computerName = computerName.Substring(0, System.Math.Min(6, computerName.Length));
                    }
                }
                // Catches an 18-character cut that still exceeds 18 bytes. For example, 20 CJK
                // characters become 18 (54 bytes) and then 6 (18 bytes).
                if (!IsValidition(computerName))
                {
                    computerName = computerName.Substring(0, System.Math.Min(6, computerName.Length));
                }
                return computerName;
            }
        }
    }
}
