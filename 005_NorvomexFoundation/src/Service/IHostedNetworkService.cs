using System.Net;
using System.ServiceModel;
using Norvomex.Foundation.Native;

namespace Norvomex.Foundation.Service
{
    /// <summary>
    /// The hotspot control contract the Windows service hosts and HostedNetworkProxy calls.
    /// </summary>
    [ServiceContract]
    public interface IHostedNetworkService
    {
        [OperationContract]
        string GetHostedNetworkName();

        [OperationContract]
        void SetHostedNetworkName(string name);

        [OperationContract]
        string GetHostedNetworkKey();

        [OperationContract]
        void SetHostedNetworkKey(string key);

        [OperationContract]
        string GetHostedNetworkAuthAlgorithm();

        [OperationContract]
        NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus();

        [OperationContract]
        bool StartHostedNetwork();

        [OperationContract]
        bool StopHostedNetwork();

        [OperationContract]
        void SetIPAddress(IPAddress ipAddress, IPAddress mask);
    }
}
