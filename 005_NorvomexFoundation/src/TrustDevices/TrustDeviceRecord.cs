namespace Norvomex.Foundation.TrustDevices
{
    using Norvomex.Foundation.Core;

    /// <summary>
    /// The phone trusted for one kind of device.
    /// </summary>
    public class TrustDeviceRecord
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public CoreAvatar Avatar { get; set; }

        /// <summary>
        /// The key a device type is stored under: one record per kind of phone.
        /// </summary>
        public static string GetStoreDeviceType(CoreDeviceType type)
        {
            return type.ToString().ToLowerInvariant();
        }
    }
}
