namespace Norvomex.Foundation.Core
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    using NLog;

    using Norvomex.Foundation.Helper;

    /// <summary>
    /// Holds the one configuration of the process. Callers change CurrentConfiguration in place and
    /// call Save, which writes it to Configuration.xml under DataLocation.
    /// </summary>
    public static class ConfigurationManager
    {
        private const string ConfigurationFileName = "Configuration.xml";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly object SyncRoot = new object();

        static ConfigurationManager()
        {
            DataLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Norvomex");
            BeylaLocation = Path.Combine(DataLocation, "Beyla");
            ScreenshotLocation = Path.Combine(DataLocation, "Screenshot");
            ThumbnailsLocation = Path.Combine(DataLocation, "Thumbnails");
            AvatarLocation = Path.Combine(DataLocation, "Avatar");
            CurrentConfiguration = Load(Path.Combine(DataLocation, ConfigurationFileName));
        }

        /// <summary>
        /// The folder of the saved configuration and the other per-user data.
        /// </summary>
        public static string DataLocation { get; private set; }

        public static string BeylaLocation { get; private set; }

        public static string ScreenshotLocation { get; private set; }

        public static string ThumbnailsLocation { get; private set; }

        public static string AvatarLocation { get; private set; }

        public static Configuration CurrentConfiguration { get; private set; }

        public static void Save()
        {
            lock (SyncRoot)
            {
                Directory.CreateDirectory(DataLocation);
                string path = Path.Combine(DataLocation, ConfigurationFileName);
                using (var stream = File.Create(path))
                {
                    new DataContractSerializer(typeof(Configuration)).WriteObject(stream, CurrentConfiguration);
                }
            }
        }

        /// <summary>
        /// Reads the saved configuration; a missing or unreadable file gives the first-run defaults.
        /// </summary>
        private static Configuration Load(string path)
        {
            Configuration configuration = null;
            try
            {
                if (File.Exists(path))
                {
                    using (var stream = File.OpenRead(path))
                    {
                        configuration = (Configuration)new DataContractSerializer(typeof(Configuration)).ReadObject(stream);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Load: Unable to read the configuration {0}", path);
            }

            if (configuration == null)
            {
                configuration = new Configuration
                {
                    Avatar = CoreAvatar.Avatar01,
                    UserName = DeviceNameHelper.DeviceDefaultName,
                    SavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
                    Channel = string.Empty,
                    UpgradeChannel = string.Empty,
                    IsFirstRunAfterInstalled = true,
                    InstalledTime = DateTime.Now
                };
            }

            if (string.IsNullOrEmpty(configuration.UserID))
            {
                configuration.UserID = Guid.NewGuid().ToString("N");
            }

            // Deserialization sets only the string form; the level is rebuilt from it.
            LogLevel level = LogLevel.Error;
            try
            {
                if (!string.IsNullOrEmpty(configuration.LogLevelString))
                {
                    level = LogLevel.FromString(configuration.LogLevelString);
                }
            }
            catch (ArgumentException)
            {
            }
            configuration.LogLevel = level;
            return configuration;
        }
    }
}
