namespace Norvomex.Foundation.TrustDevices
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Newtonsoft.Json;
    using NLog;

    using Norvomex.Foundation.Core;

    /// <summary>
    /// The trusted phones, one for each store device type, kept in TrustDevices.json under
    /// ConfigurationManager.DataLocation.
    /// </summary>
    public class TrustDevicesDatabase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly Lazy<TrustDevicesDatabase> defaultDatabase =
            new Lazy<TrustDevicesDatabase>(() => new TrustDevicesDatabase(Path.Combine(ConfigurationManager.DataLocation, "TrustDevices.json")));

        private readonly Dictionary<string, TrustDeviceRecord> records;

        private TrustDevicesDatabase(string path)
        {
            try
            {
                records = File.Exists(path)
                              ? JsonConvert.DeserializeObject<Dictionary<string, TrustDeviceRecord>>(File.ReadAllText(path))
                              : null;
            }
            catch (Exception e)
            {
                Logger.Error(e, "TrustDevicesDatabase: Unable to read {0}", path);
            }
            records = records ?? new Dictionary<string, TrustDeviceRecord>();
        }

        public static TrustDevicesDatabase Default
        {
            get { return defaultDatabase.Value; }
        }

        /// <summary>
        /// The record stored under the type, or null.
        /// </summary>
        public TrustDeviceRecord GetRecord(string storeDeviceType)
        {
            TrustDeviceRecord record;
            return records.TryGetValue(storeDeviceType, out record) ? record : null;
        }
    }
}
