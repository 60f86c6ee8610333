namespace Norvomex.Foundation.Interface
{
    using System;

    using Norvomex.Foundation.Core;

    /// <summary>
    /// Finds peers and reports them going online or offline.
    /// </summary>
    public interface IDiscovery : IBroadcastable, ISearchable, IListenable
    {
        event Action<CoreDevice, CoreDeviceStatus> DeviceStatusChanged;
    }

    /// <summary>
    /// Announces this device.
    /// </summary>
    public interface IBroadcastable
    {
        void StartBroadcast();

        void StopBroadcasting();
    }

    /// <summary>
    /// Asks peers to announce themselves.
    /// </summary>
    public interface ISearchable
    {
        void StartSearch();

        void StopSearching();
    }

    /// <summary>
    /// Receives the announcements and requests of peers.
    /// </summary>
    public interface IListenable
    {
        void StartListen();

        void StopListening();
    }
}
