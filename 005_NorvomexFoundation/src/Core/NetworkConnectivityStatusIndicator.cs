namespace Norvomex.Foundation.Core
{
    using System;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Tells whether a network is available, as the operating system reports it.
    /// </summary>
    public static class NetworkConnectivityStatusIndicator
    {
        static NetworkConnectivityStatusIndicator()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, args) => OnInternetAvailabilityChanged(args.IsAvailable);
        }

        public static event Action<bool> InternetAvailabilityChanged;

        private static void OnInternetAvailabilityChanged(bool available)
        {
            var handler = InternetAvailabilityChanged;
            if (handler != null)
            {
                handler(available);
            }
        }
    }
}
