/*
 * Keeps a snapshot of the application version and channel and the OS version, language and region
 * as XML, so a later run can tell whether any of them changed. Load reads a saved snapshot and
 * falls back to defaults on any failure. HasChanged probes the live values, compares them with the
 * stored ones and overwrites the stored ones when they differ, and Save writes the snapshot back.
 * Each probe handles its own errors and returns a fixed default instead of throwing.
 */
namespace Norvomex.Bulletin.Internal
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;

    using Microsoft.Win32;

    /// <summary>
    /// The root element and type are named by constants, so the XML shape stays the same even if
    /// the class is renamed.
    /// </summary>
    [XmlRoot(XmlRootElementName)]
    [XmlType(XmlTypeName)]
    public class Platform
    {
        private const string XmlRootElementName = "Platform";
        private const string XmlTypeName = "Platform";
        private const string AppVersionElementName = "AppVersion";
        private const string AppChannelElementName = "AppChannel";
        private const string OSVersionElementName = "OSVersion";
        private const string OSLanguageElementName = "OSLanguage";
        private const string OSRegionElementName = "OSRegion";
        private const string SystemRoot = "SystemRoot";
        /// <summary>
        /// Relative to the SystemRoot folder; the OS version is taken from this system DLL's file
        /// version.
        /// </summary>
        private const string ntdllWinRelativePath = @"System32\ntdll.dll";

        /// <summary>
        /// XmlSerializer also calls this constructor, so any element missing from a saved file
        /// keeps these default values after Load.
        /// </summary>
        public Platform()
        {
            this.AppVersion = DefaultVersionValue;
            this.AppChannel = DefaultChannelValue;

            this.OSVersion = DefaultVersionValue;
            this.OSLanguage = DefaultLanguageValue;
            this.OSRegion = DefaultRegionValue;
        }

        [XmlElement(ElementName = AppVersionElementName, IsNullable = false)]
        public string AppVersion
        {
            get;
            set;
        }

        [XmlElement(ElementName = AppChannelElementName, IsNullable = false)]
        public string AppChannel
        {
            get;
            set;
        }

        [XmlElement(ElementName = OSVersionElementName, IsNullable = false)]
        public string OSVersion
        {
            get;
            set;
        }

        [XmlElement(ElementName = OSLanguageElementName, IsNullable = false)]
        public string OSLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the culture LCID, or -1 when it could not be read; being numeric, it is compared
        /// exactly rather than ignoring case.
        /// </summary>
        [XmlElement(ElementName = OSRegionElementName, IsNullable = false)]
        public int OSRegion
        {
            get;
            set;
        }

        public bool HasChanged
        {
            get
            {
                bool result = false;

                Version appVer = GetAppVersion();
                string appChannel = GetAppChannel();
                Version osVer = GetOSVersion();
                string osLang = GetOSLanguage();
                int osRegion = GetOSRegion();

                if (string.Compare(this.AppVersion, appVer.ToString(), true) != 0
                    || string.Compare(this.AppChannel, appChannel, true) != 0
                    || string.Compare(this.OSVersion, osVer.ToString(), true) != 0
                    || string.Compare(this.OSLanguage, osLang, true) != 0
                    || this.OSRegion != osRegion)
                {
                    result = true;

                    this.AppVersion = appVer.ToString();
                    this.AppChannel = appChannel;
                    this.OSVersion = osVer.ToString();
                    this.OSLanguage = osLang;
                    this.OSRegion = osRegion;
                }

                return result;
            }
        }

        /// <summary>
        /// A missing file or unreadable XML is swallowed, and the finally block substitutes a
        /// default-valued instance, so this never returns null. FileMode.Open requires the file to
        /// exist already.
        /// </summary>
        public static Platform Load(string fileFullPath)
        {
            Platform platform = null;
            try
            {
                using (FileStream fs = File.Open(fileFullPath, FileMode.Open))
                {
                    XmlSerializer xmlSerial = new XmlSerializer(typeof(Platform));
                    platform = xmlSerial.Deserialize(fs) as Platform;
                }
            }
            catch
            {
            }
            finally
            {
                if (null == platform)
                {
                    platform = new Platform();
                }
            }

            return platform;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file; unlike Load, errors here are not caught and
        /// reach the caller.
        /// </summary>
        public void Save(string fileFullPath)
        {
            using (FileStream fs = File.Open(fileFullPath, FileMode.Create))
            {
                XmlSerializer xmlSerial = new XmlSerializer(typeof(Platform));
                xmlSerial.Serialize(fs, this);
            }
        }

        public static string DefaultLanguageValue
        {
            get
            {
                return "en";
            }
        }

        /// <summary>
        /// GetEntryAssembly can return null when called from unmanaged code; the resulting
        /// exception is caught, and the result falls back to 0.0.0.0.
        /// </summary>
        private static Version GetAppVersion()
        {   
            Version ver = null;
            try
            {
                Assembly asm = Assembly.GetEntryAssembly();
                AssemblyName asmName = asm.GetName();
                ver = asmName.Version;
            }
            catch
            {
            }
            finally
            {
                if (null == ver)
                {
                    ver = new Version(DefaultVersionValue);
                }
            }

            return ver;
        }

        /// <summary>
        /// File version strings can carry extra text after the number, so only the first four-part
        /// numeric run is kept. For example, "6.1.7601.17514 (build info)" gives 6.1.7601.17514.
        /// When nothing matches, Value is empty, the Version constructor throws, and the default is
        /// used.
        /// </summary>
        private static Version GetOSVersion()
        {
            Version ver = null;
            try
            {
                Regex rx = new Regex(VersionRegularPattern);
                Match match = rx.Match(FileVersionInfo.GetVersionInfo(OSCoreFileFullPath).FileVersion);
                ver = new Version(match.Value);
            }
            catch
            {
            }
            finally
            {
                if (null == ver)
                {
                    ver = new Version(DefaultVersionValue);
                }
            }

            return ver;
        }

        /// <summary>
        /// If the key or value is absent, or the value is not a string, the cast or dereference
        /// throws and is caught. A value that is empty after Trim also falls back to the default
        /// channel.
        /// </summary>
        private static string GetAppChannel()
        {
            string channel = null;
            try
            {
                RegistryKey root = Registry.LocalMachine;
                using (RegistryKey key = root.OpenSubKey(InstalledPackageChannelKey))
                {
                    channel = ((string)key.GetValue(InstalledPackageChannelValueName)).Trim();
                }
            }
            catch
            {
            }
            finally
            {
                if (string.IsNullOrEmpty(channel))
                {
                    channel = DefaultChannelValue;
                }
            }

            return channel;
        }

        /// <summary>
        /// The language comes from a resource string rather than the OS culture; an empty result or
        /// any exception yields DefaultLanguageValue.
        /// </summary>
        private static string GetOSLanguage()
        {
            string lang = null;
            try
            {
                lang = Norvomex.Resource.Text.Common.Lang;
            }
            catch
            {
            }
            finally
            {
                if (string.IsNullOrEmpty(lang))
                {
                    lang = DefaultLanguageValue;
                }
            }

            return lang;
        }

        /// <summary>
        /// LCID identifies the current culture by number, for example 1033 for en-US; -1 is
        /// returned when it cannot be read.
        /// </summary>
        private static int GetOSRegion()
        {
            int region = DefaultRegionValue;
            try
            {
                region = System.Globalization.CultureInfo.CurrentCulture.LCID;
            }
            catch
            {
                region = DefaultRegionValue;
            }

            return region;
        }

        /// <summary>
        /// If SystemRoot is unset, Path.Combine receives null and throws; GetOSVersion's catch
        /// turns that into the default version.
        /// </summary>
        private static string OSCoreFileFullPath
        {
            get
            {
                return Path.Combine(Environment.GetEnvironmentVariable(SystemRoot), ntdllWinRelativePath);
            }
        }

        /// <summary>
        /// Matches four dot-separated digit groups, the full four-part form that the Version
        /// constructor accepts.
        /// </summary>
        private static string VersionRegularPattern
        {
            get
            {
                return @"[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+";
            }
        }

        private static string DefaultVersionValue
        {
            get
            {
                return "0.0.0.0";
            }
        }

        private static string DefaultChannelValue
        {
            get
            {
                return "LENOVOSUPPORT";
            }
        }

        /// <summary>
        /// Used both as the constructor default and as the result when the culture cannot be read.
        /// </summary>
        private static int DefaultRegionValue
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE by GetAppChannel, which reads the Channel value from it.
        /// </summary>
        private static string InstalledPackageChannelKey
        {
            get
            {
                return @"SOFTWARE\NorvoMex\NorvoMex";
            }
        }

        private static string InstalledPackageChannelValueName
        {
            get
            {
                return "Channel";
            }
        }
    }
}
