/*
 * Reads and writes metrics settings in the Windows registry and gathers machine facts for reports.
 * MachineId and UserId are cached in static fields after their first read. Both go through the
 * shared Read and Write helpers, with machine-wide values under HKEY_LOCAL_MACHINE and per-user
 * ones under HKEY_CURRENT_USER. Other members format the local time, split the current culture
 * into locale and country, and read the Windows product name. They also collect brand, family and
 * model values from a machine-info key.
 */
using Microsoft.Win32;
using System;
using System.Globalization;


namespace Norvomex.Foundation.Metrics
{
    internal static class Settings
    {

        private static readonly string MachineInfoRegKey = @"SOFTWARE\Evritra\MachineInfo";
        /// <summary>
        /// Used instead of the key above when the process is 64-bit, per on64BitWindows.
        /// </summary>
        private static readonly string MachineInfoRegKey32Bit = @"SOFTWARE\Wow6432Node\Evritra\MachineInfo";

        #region Registry
        private const string REGISTRY_SETTINGS_KEY = @"SOFTWARE\Evritra\Customer Feedback";
        /// <summary>
        /// For machine-wide values, a 64-bit process uses this path. Registry redirection stores a
        /// 32-bit process's writes to the first key here, so both kinds of process see the same
        /// data.
        /// </summary>
        private const string REGISTRY_SETTINGS_REDIRECT_KEY = @"SOFTWARE\Wow6432Node\Evritra\Customer Feedback";
        #endregion

        #region Settings
        private const string SETTINGS_MACHINE_ID = "MachineId";
        private const string SETTINGS_USER_ID = "UserId";
        #endregion

        #region Constants
        private class Constants
        {
            public static readonly string OtherString = "Other";
            public static readonly string HKeyLocalMachine = @"HKEY_LOCAL_MACHINE\";
            public static readonly string OSVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            public static readonly string OSProductName = @"ProductName";
            public static readonly string OSCurrentBuild = @"CurrentBuild";
            internal static class Formatting
            {
                internal const string Date = @"yyyy-MM-dd";
                internal const string Time = @"HH:mm:ss";
            }
        }
        #endregion

        #region Public
        public static string MachineId
        {
            get
            {
                // The registry is read only while the cache is null, so a missing value is looked
                // up again on every get.
                if (m_MachineId == null)
                {
                    m_MachineId = Read(SETTINGS_MACHINE_ID, false);
                }
                return m_MachineId;
            }
            set
            {
                // A failed write, for example one with no access to HKEY_LOCAL_MACHINE, is
                // ignored, and the value is still cached.
                try
                {
                    Write(SETTINGS_MACHINE_ID, value, false);
                }
                catch
                {
                }
                m_MachineId = value;
            }
        }

        public static string UserId
        {
            get
            {
                if (m_UserId == null)
                {
                    // Moves a user ID found under the per-user Wow6432Node path into the per-user
                    // settings key, then deletes that old subtree; any failure is ignored.
                    try
                    {
                        string userId = Registry.GetValue(@"HKEY_CURRENT_USER\" + REGISTRY_SETTINGS_REDIRECT_KEY, SETTINGS_USER_ID, null) as string;
                        if (!string.IsNullOrEmpty(userId))
                        {
                            Write(SETTINGS_USER_ID, userId, true);
                            Registry.CurrentUser.DeleteSubKeyTree(REGISTRY_SETTINGS_REDIRECT_KEY);
                        }
                    }
                    catch
                    {
                    }
                    m_UserId = Read(SETTINGS_USER_ID, true);
                    // When no ID is stored, a new GUID in "N" form (32 hex digits with no hyphens)
                    // is stored through the setter and cached. A failed write there is not caught
                    // and reaches the caller.
                    if (m_UserId == null)
                    {
                        // Issue either new user when reading fails or first time.
                        string userId = Guid.NewGuid().ToString("N");
                        UserId = userId;
                        m_UserId = userId;
                    }
                }
                return m_UserId;
            }
            set
            {
                Write(SETTINGS_USER_ID, value, true);
                m_UserId = value;
            }
        }
        #endregion

        #region Private
        private static string m_MachineId;
        private static string m_UserId;

        static bool on64BitWindows()
        {
            // True when pointers are 8 bytes, that is, when the current process is 64-bit.
            return (IntPtr.Size * 8 == 64);
        }

        private static string GetCurrentTimeZoneOffset()
        {
            TimeZone CurrTZ = TimeZone.CurrentTimeZone;
            DateTime now = DateTime.Now;
            TimeSpan offset = CurrTZ.GetUtcOffset(now);
            // Hours and minutes are formatted separately as absolute values after the sign; for
            // example, an offset of -3:30 gives "-03:30" and +5:45 gives "+05:45".
            return (offset < TimeSpan.Zero ? "-" : "+") + Math.Abs(offset.Hours).ToString("00") + ":" + Math.Abs(offset.Minutes).ToString("00");
        }

        private static string Read(string name, bool perUser)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            string key;
            // Per-user values and 32-bit processes use the plain key; only machine-wide access
            // from a 64-bit process uses the Wow6432Node path.
            if (perUser || IntPtr.Size == 4)
            {
                key = REGISTRY_SETTINGS_KEY;
            }
            else
            {
                key = REGISTRY_SETTINGS_REDIRECT_KEY;
            }
            // Registry.GetValue returns null when the key is missing, and the as-cast turns a
            // non-string value into null as well.
            return Registry.GetValue((perUser ? @"HKEY_CURRENT_USER\" : @"HKEY_LOCAL_MACHINE\") + key, name, null) as string;
        }

        private static void Write(string name, string value, bool perUser)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            string key;
            if (perUser || IntPtr.Size == 4)
            {
                key = REGISTRY_SETTINGS_KEY;
            }
            else
            {
                key = REGISTRY_SETTINGS_REDIRECT_KEY;
            }
            // CreateSubKey opens the key, or creates it when missing; writing under
            // HKEY_LOCAL_MACHINE can throw without access rights.
            using (RegistryKey registryKey = (perUser ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(key))
            {
                if (registryKey != null)
                {
                    // A null value removes the entry, with no error if it is already absent.
                    if (value == null)
                    {
                        registryKey.DeleteValue(name, false);
                    }
                    else
                    {
                        registryKey.SetValue(name, value);
                    }
                    registryKey.Close();
                }
            }
        }
        #endregion

        #region GetDateTimeNow
        public static string GetDateTimeNow()
        {
            DateTime now = DateTime.Now;
            string time = now.ToString(Constants.Formatting.Time);
            // Produces local time as yyyy-MM-ddTHH:mm:ss followed by the UTC offset, such as
            // "+08:00".
            return now.ToString(Constants.Formatting.Date) + "T" + time + GetCurrentTimeZoneOffset();
        }
        #endregion

        #region GetCountryAndLocale
        public static void GetCountryAndLocale(out string country, out string locale)
        {
            country = string.Empty;
            // Splits the culture name on '-'. "en-US" gives locale "en" and country "US";
            // "zh-Hans-CN" skips the four-letter script part and gives "CN".
            string[] arrItems = CultureInfo.CurrentCulture.Name.ToString().Split(new char[] { '-' });
            locale = arrItems[0];
            if (arrItems.Length > 1)
            {
                country = arrItems.Length > 2 && arrItems[1].Length == 4 ? arrItems[2] : arrItems[1];
                return;
            }
            // A neutral name such as "fr" gives "fr" for both; the invariant culture's empty name
            // gives empty strings.
            country = arrItems[0];
        }
        #endregion

        #region GetOS
        public static string GetOS()
        {
            string resultOS = Constants.OtherString;
            // Returns "Other" when the key exists but the value is missing. It returns null when
            // the key itself is missing, and that is also mapped to "Other" below.
            string osVersion = Microsoft.Win32.Registry.GetValue(Constants.HKeyLocalMachine + Constants.OSVersionKey, Constants.OSProductName, Constants.OtherString) as string;
            if (osVersion != null)
            {
                resultOS = osVersion;
            }
            return resultOS;
        }
        #endregion

        #region 获取电脑机身和系统信息
        /// <summary>获取电脑机身和系统信息
        /// </summary>
        public static void GetSystemInformation(out string mtm, out string brand, out string subBrand, out string family)
        {
            RegistryKey localKey = Registry.LocalMachine;
            mtm = brand = subBrand = family = @"unknown";
            RegistryKey OSVersionKey;
            // A 64-bit process reads the Wow6432Node copy of the machine-info key; if the key is
            // absent, all four values stay "unknown".
            if (Settings.on64BitWindows())
            {
                OSVersionKey = localKey.OpenSubKey(MachineInfoRegKey32Bit);
            }
            else
            {
                OSVersionKey = localKey.OpenSubKey(MachineInfoRegKey);
            }
            if (OSVersionKey != null)
            {
                string[] valueNames = OSVersionKey.GetValueNames();
                if (valueNames != null)
                {
                    foreach (string key in valueNames)
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            object value = OSVersionKey.GetValue(key);
                            if (value != null)
                            {
                                if (key == "BrandName")
                                {
                                    brand = value.ToString();
                                }
                                else if (key == "Version")
                                {
                                    family = value.ToString();
                                    // Family keeps the whole Version text and subBrand its first
                                    // space-separated word; for example, "Alpha 5 Pro" gives
                                    // "Alpha".
                                    subBrand = family.Split(new char[] { ' ' })[0];
                                }
                                else if (key == "MTM")
                                {
                                    mtm = value.ToString();
                                }
                            }
                        }
                    }
                }
                OSVersionKey.Close();
            }
        }
        #endregion
    }
}
