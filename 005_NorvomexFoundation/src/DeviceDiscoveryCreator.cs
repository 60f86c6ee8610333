/*
 * Hands out the same DeviceDiscover singleton, typed as IDeviceDiscovery, through a static
 * read-only property.
 */
namespace Norvomex.Foundation
{
    using Discovery;

    using Norvomex.Discovery.Adapter;

    public sealed class DeviceDiscoveryCreator
    {
        public static IDeviceDiscovery DeviceDiscovery
        {
            get
            {
                return DeviceDiscover.Current;
            }
        }
    }
}
