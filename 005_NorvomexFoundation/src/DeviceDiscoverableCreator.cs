/*
 * Exposes the shared DeviceDiscover singleton as an IDeviceDiscoverable through a static property,
 * without constructing anything new.
 */
namespace Norvomex.Foundation
{
    using Discovery;
    using Norvomex.Discovery.Adapter;

    public sealed class DeviceDiscoverableCreator
    {
        public static IDeviceDiscoverable DeviceDiscoverable
        {
            get
            {
                return DeviceDiscover.Current;
            }
        }
    }
}
