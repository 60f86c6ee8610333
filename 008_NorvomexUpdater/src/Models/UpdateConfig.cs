/*
 * Supplies the updater's fixed settings as static read-only properties: folder and file paths,
 * file-name filter patterns, XML node names, registry-style key paths and value names,
 * command-line switches, format strings, and numeric limits. Most getters return a literal. A few
 * build their value on every read from outside sources (ConfigurationManager.DataLocation,
 * Settings.Default, the SystemRoot environment variable), so they reflect whatever those sources
 * hold at that moment. There is no shared state and no required call order.
 */
using System;
using System.IO;
using Norvomex.Updater.Properties;
using Norvomex.Foundation.Core;


namespace Norvomex.Updater.Models
{
    public class UpdateConfig
    {
        public static string StorageFolder
        {
            get
            {
                // Path.Combine inserts a separator after DataLocation when needed, and the
                // trailing backslash in "Updater\" lets later properties append a bare file name
                // with +, e.g. "C:\Data" gives "C:\Data\Updater\".
                return Path.Combine(ConfigurationManager.DataLocation, @"Updater\");
            }
        }

        /// <summary>
        /// Holds only a file name with no folder, so as a path it resolves relative to the current
        /// directory, not under StorageFolder.
        /// </summary>
        public static string SubscriptionXsdFilePath
        {
            get
            {
                return @"Subscription.xsd";
            }
        }

        public static string SubscriptionFileName
        {
            get
            {
                return @"NorvoMexSubscription.xml";
            }
        }

        public static string SubscriptionFileFilterPattern
        {
            get
            {
                return "*.xml";
            }
        }

        /// <summary>
        /// Uses plain concatenation, which relies on StorageFolder ending in a separator; the
        /// result ends in .xml and so matches SubscriptionFileFilterPattern.
        /// </summary>
        public static string SubscriptionFilePath
        {
            get
            {
                return StorageFolder + SubscriptionFileName;
            }
        }

        /// <summary>
        /// Read from application settings on each access rather than fixed here.
        /// </summary>
        public static string SubscriptionFileURL
        {
            get
            {
                return Settings.Default.SubscriptionAdress;
            }
        }

        public static string SubscriptionRootNode
        {
            get
            {
                return @"NorvomexSubscription";
            }
        }

        /// <summary>
        /// Holds the same text as InstalledPackageVersionValueName, but one names an XML element
        /// and the other a stored value.
        /// </summary>
        public static string SubscriptionPackageVersionNode
        {
            get
            {
                return "Version";
            }
        }

        public static string SubscriptionPackageMD5Node
        {
            get
            {
                return "MD5";
            }
        }

        public static string SubscriptionPackageURLNode
        {
            get
            {
                return "Address";
            }
        }

        public static string InstalledPackageKey
        {
            get
            {
                // InstalledPackageChannelKey and InstallDateTimeKey return this same path; only
                // the value names read under it differ.
                return @"SOFTWARE\NorvoMex Technologies\NorvoMex";
            }
        }

        public static string InstalledPackageVersionValueName
        {
            get
            {
                return "Version";
            }
        }

        /// <summary>
        /// Fits VersionRegularPattern, so this fallback parses the same way as a real version
        /// string.
        /// </summary>
        public static string DefaultVersionValue
        {
            get
            {
                return "0.0.0.0";
            }
        }

        public static string PackageFileName
        {
            get
            {
                return "NorvoMexSetup.exe";
            }
        }

        /// <summary>
        /// Like SubscriptionFilePath, relies on the trailing separator of StorageFolder; the .exe
        /// name matches PackageFileFilterPattern.
        /// </summary>
        public static string PackageFilePath
        {
            get
            {
                return StorageFolder + PackageFileName;
            }
        }

        public static string PackageFileFilterPattern
        {
            get
            {
                return "*.exe";
            }
        }

        /// <summary>
        /// downloader临时文件的类型
        /// </summary>
        public static string PackageTempFileFilterPattern
        {
            get
            {
                return "*.tmp";
            }
        }

        public static string PackageTempFilePathFormamt
        {
            get
            {
                // This format has two slots. For example, ("NorvoMexSetup.exe", 3) gives
                // "NorvoMexSetup.exe.3.tmp", which PackageTempFileFilterPattern matches.
                return "{0}.{1}.tmp";
            }
        }
        
        public static int CheckInternetConnectionIntervalSlice
        {
            get
            {
                return 1000;
            }
        }

        public static int CheckInternetConnectionIntervalTimes
        {
            get
            {
                return 10;
            }
        }

        public static int WaitInternetConnectionIntervalTimes
        {
            get
            {
                return 5;
            }
        } 

        public static int ProgressUnit
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// With ProgressEnd at 100 and ProgressUnit at 5, the range holds (100 - 0) / 5 = 20 whole
        /// units.
        /// </summary>
        public static int ProgressBegin
        {
            get
            {
                return 0;
            }
        }
        
        public static int ProgressEnd
        {
            get
            {
                return 100;
            }
        }
        

        public static string UpdaterInstanceName
        {
            get
            {
                return "Norvomex.Updater.exe";
            }
        }

        public static string RunInBackgroudArgument
        {
            get
            {
                return "/runInBackground";
            }
        }

        public static string TryTilSuccessArgument
        {
            get
            {
                return "/tryTillSuccess";
            }
        }

        public static string VerifyArgument
        {
            get
            {
                return "/verify";
            }
        }

        /// <summary>
        /// Unlike the other switches it ends in a colon, so a value appended to it forms one token,
        /// such as /useLocal:setup.exe.
        /// </summary>
        public static string UseLocalArgument
        {
            get
            {
                return "/useLocal:";
            }
        }

        public static string ManualUpdateArgument
        {
            get
            {
                return "/manualUpdate";
            }
        }

        /// <summary>
        /// Four placeholders joined by single spaces; string.Format throws FormatException if fewer
        /// than four arguments are passed.
        /// </summary>
        public static string RunInstanceParameterFormat
        {
            get
            {
                return "{0} {1} {2} {3}";
            }
        }
        
        
        public static string PackageProductName
        {
            get
            {
                return @"NorvoMex";
            }
        }

        public static string PackageCompanyName
        {
            get
            {
                return @"NorvoMex";
            }
        }

        public static string PackageCompanyName1
        {
            get
            {
                return @"EVRITRA";
            }
        }

        /// <summary>
        /// Filling it with ("base", 123) gives "base?timestamp=123".
        /// </summary>
        public static string WebRequestFormat
        {
            get
            {
                return "{0}?timestamp={1}";
            }
        }

        /// <summary>
        /// Holds two switches in one string, separated by a space.
        /// </summary>
        public static string SilentInstallArgument
        {
            get
            {
                return @"/silent /RUNAPP";
            }
        }

        public static string PromptInstallArgument
        {
            get
            {
                return "/PROMPT";
            }
        }

        public static string InstalledPackageChannelKey
        {
            get
            {
                return @"SOFTWARE\NorvoMex Technologies\NorvoMex";
            }
        }

        public static string InstalledPackageChannelValueName
        {
            get
            {
                return "Channel";
            }
        }

        public static string DefaultChannelValue
        {
            get
            {
                return "";
            }
        }
                
        public static string OSCoreFileFullPath
        {
            get
            {
                // GetEnvironmentVariable returns null when SystemRoot is unset, and Path.Combine
                // then throws ArgumentNullException; with "C:\Windows" the result is
                // "C:\Windows\System32\ntdll.dll".
                return Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), @"System32\ntdll.dll");
            }
        }
                
        public static string VersionRegularPattern
        {
            get
            {
                return @"[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+";
            }
        }

        public static string InstallDateTimeKey
        {
            get
            {
                return @"SOFTWARE\NorvoMex Technologies\NorvoMex";
            }
        }

        public static string InstallDateTimeValueName
        {
            get
            {
                return "InstallDateTime";
            }
        }

        /// <summary>
        /// Taken from application settings on each read, so the value can change without
        /// rebuilding.
        /// </summary>
        public static int DefaultKeepStableDays
        {
            get
            {
                return Settings.Default.KeepStableDays;
            }
        }
    }
}
