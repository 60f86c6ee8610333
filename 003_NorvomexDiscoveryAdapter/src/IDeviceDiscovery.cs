/*
 * Discovery contract: Start takes a name and avatar, Stop takes nothing, and events report device
 * changes and errors.
 */
using System;

namespace Norvomex.Discovery.Adapter
{
    public interface IDeviceDiscovery
    {
        event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;
        event EventHandler<DiscoveryExceptionEventArgs> DiscoveryExceptionReceived;

        void Start(string Name, Norvomex.Common.Type.AvatarType AvatarId);
        void Stop();
    }
}
