using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using NLog;
using Norvomex.Foundation.Native;
using Norvomex.Foundation.Service;

namespace Norvomex.Service.Wlan
{
    /// <summary>
    /// Drives the WLAN hosted network through wlanapi. A failed native call throws a WlanException
    /// naming the function, its error code and the reason Windows gives.
    /// </summary>
    public class HostedNetworkManager : HostedNetworkManagerBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const int ERROR_OBJECT_ALREADY_EXISTS = 5010;

        private readonly WlanHandle clientHandle;

        /// <summary>
        /// Held in a field so the delegate lives as long as the native side may call it.
        /// </summary>
        private readonly NativeMethods.WlanNotificationCallback notificationCallback;

        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        /// <summary>
        /// Opens a client handle, makes Windows create the hosted network settings if there are
        /// none yet, and listens for stations joining and leaving.
        /// </summary>
        public HostedNetworkManager()
        {
            uint negotiatedVersion;
            NativeMethods.WlanHostedNetworkReason reason;
            uint previousSource;

            Check( "WlanOpenHandle", NativeMethods.WlanOpenHandle( NativeMethods.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero,
                out negotiatedVersion, out clientHandle ) );
            Check( "WlanHostedNetworkInitSettings", NativeMethods.WlanHostedNetworkInitSettings( clientHandle, out reason, IntPtr.Zero ), reason );
            notificationCallback = OnNotification;
            Check( "WlanRegisterNotification", NativeMethods.WlanRegisterNotification( clientHandle, NativeMethods.WLAN_NOTIFICATION_SOURCE_HNWK,
                true, notificationCallback, IntPtr.Zero, IntPtr.Zero, out previousSource ) );
        }

        /// <summary>
        /// False when hosted networking is allowed but still unavailable: the Wi-Fi driver has no
        /// hosted network, as with many Windows 10 drivers.
        /// </summary>
        public bool IsHostedNetworkFunctionAvailable
        {
            get
            {
                return !IsHostedNetworkAllowed || GetHostedNetworkStatus() != NativeMethods.WlanHostedNetworkState.Unavailable;
            }
        }

        public override bool IsHostedNetworkAllowed
        {
            get
            {
                return QueryProperty<int>( NativeMethods.WlanHostedNetworkOpcode.Enable ) != 0;
            }
        }

        public override string GetHostedNetworkName()
        {
            var settings = QueryProperty<NativeMethods.WlanHostedNetworkConnectionSettings>( NativeMethods.WlanHostedNetworkOpcode.ConnectionSettings );
            return Encoding.Default.GetString( settings.hostedNetworkSSID.SSID, 0, (int)settings.hostedNetworkSSID.SSIDLength );
        }

        /// <summary>
        /// Keeps the other connection settings (the peer limit) as they are.
        /// </summary>
        public override void SetHostedNetworkName( string name )
        {
            var settings = QueryProperty<NativeMethods.WlanHostedNetworkConnectionSettings>( NativeMethods.WlanHostedNetworkOpcode.ConnectionSettings );
            byte[] ssid = Encoding.Default.GetBytes( name );
            settings.hostedNetworkSSID.SSID = new byte[32];
            Array.Copy( ssid, settings.hostedNetworkSSID.SSID, ssid.Length );
            settings.hostedNetworkSSID.SSIDLength = (uint)ssid.Length;

            IntPtr data = Marshal.AllocHGlobal( Marshal.SizeOf( settings ) );
            try
            {
                Marshal.StructureToPtr( settings, data, false );
                NativeMethods.WlanHostedNetworkReason reason;
                Check( "WlanHostedNetworkSetProperty", NativeMethods.WlanHostedNetworkSetProperty( clientHandle,
                    NativeMethods.WlanHostedNetworkOpcode.ConnectionSettings, (uint)Marshal.SizeOf( settings ), data, out reason, IntPtr.Zero ), reason );
            }
            finally
            {
                Marshal.FreeHGlobal( data );
            }
        }

        /// <summary>
        /// The passphrase, without the terminating NUL Windows counts in its length; null if none
        /// is set.
        /// </summary>
        public override string GetHostedNetworkKey()
        {
            uint length;
            IntPtr data;
            bool isPassPhrase;
            bool persistent;
            NativeMethods.WlanHostedNetworkReason reason;
            Check( "WlanHostedNetworkQuerySecondaryKey", NativeMethods.WlanHostedNetworkQuerySecondaryKey( clientHandle, out length, out data,
                out isPassPhrase, out persistent, out reason, IntPtr.Zero ), reason );
            if ( data == IntPtr.Zero )
            {
                return null;
            }
            try
            {
                var key = new byte[length];
                Marshal.Copy( data, key, 0, key.Length );
                return Encoding.Default.GetString( key, 0, Math.Max( 0, key.Length - 1 ) );
            }
            finally
            {
                NativeMethods.WlanFreeMemory( data );
            }
        }

        public override void SetHostedNetworkKey( string key )
        {
            byte[] passphrase = Encoding.Default.GetBytes( key + "\0" );
            NativeMethods.WlanHostedNetworkReason reason;
            Check( "WlanHostedNetworkSetSecondaryKey", NativeMethods.WlanHostedNetworkSetSecondaryKey( clientHandle, (uint)passphrase.Length,
                passphrase, true, true, out reason, IntPtr.Zero ), reason );
        }

        public override string GetHostedNetworkAuthAlgorithm()
        {
            var settings = QueryProperty<NativeMethods.WlanHostedNetworkSecuritySettings>( NativeMethods.WlanHostedNetworkOpcode.SecuritySettings );
            return settings.dot11AuthAlgo.ToString();
        }

        public override NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus()
        {
            return QueryStatus().HostedNetworkState;
        }

        public override bool StartHostedNetwork()
        {
            NativeMethods.WlanHostedNetworkReason reason;
            int error = NativeMethods.WlanHostedNetworkForceStart( clientHandle, out reason, IntPtr.Zero );
            if ( error != NativeMethods.ERROR_SUCCESS )
            {
                Logger.Warn( "StartHostedNetwork: error {0}, reason {1}", error, reason );
            }
            return error == NativeMethods.ERROR_SUCCESS;
        }

        public override bool StopHostedNetwork()
        {
            NativeMethods.WlanHostedNetworkReason reason;
            int error = NativeMethods.WlanHostedNetworkForceStop( clientHandle, out reason, IntPtr.Zero );
            if ( error != NativeMethods.ERROR_SUCCESS )
            {
                Logger.Warn( "StopHostedNetwork: error {0}, reason {1}", error, reason );
            }
            return error == NativeMethods.ERROR_SUCCESS;
        }

        /// <summary>
        /// Adds the address to the hosted network's virtual adapter, found through the device ID
        /// the hosted network reports. An address the adapter already has is left as it is.
        /// </summary>
        public override void SetIPAddress( IPAddress ipAddress, IPAddress mask )
        {
            Guid deviceId = QueryStatus().IPDeviceID;
            uint index;
            Check( "GetAdapterIndex", NativeMethods.GetAdapterIndex( @"\DEVICE\TCPIP_" + deviceId.ToString( "B" ).ToUpperInvariant(), out index ) );

            uint context;
            uint instance;
            int error = NativeMethods.AddIPAddress( BitConverter.ToUInt32( ipAddress.GetAddressBytes(), 0 ),
                BitConverter.ToUInt32( mask.GetAddressBytes(), 0 ), index, out context, out instance );
            if ( error != ERROR_OBJECT_ALREADY_EXISTS )
            {
                Check( "AddIPAddress", error );
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Closing the handle also ends the notifications.
                clientHandle.Dispose();
            }
            base.Dispose( disposing );
        }

        private NativeMethods.WlanHostedNetworkStatus QueryStatus()
        {
            IntPtr data;
            Check( "WlanHostedNetworkQueryStatus", NativeMethods.WlanHostedNetworkQueryStatus( clientHandle, out data, IntPtr.Zero ) );
            try
            {
                return (NativeMethods.WlanHostedNetworkStatus)Marshal.PtrToStructure( data, typeof( NativeMethods.WlanHostedNetworkStatus ) );
            }
            finally
            {
                NativeMethods.WlanFreeMemory( data );
            }
        }

        private IntPtr QueryProperty( NativeMethods.WlanHostedNetworkOpcode opcode )
        {
            uint size;
            IntPtr data;
            NativeMethods.WlanOpcodeValueType valueType;
            Check( "WlanHostedNetworkQueryProperty", NativeMethods.WlanHostedNetworkQueryProperty( clientHandle, opcode, out size, out data,
                out valueType, IntPtr.Zero ) );
            return data;
        }

        private T QueryProperty<T>( NativeMethods.WlanHostedNetworkOpcode opcode )
        {
            IntPtr data = QueryProperty( opcode );
            try
            {
                return (T)Marshal.PtrToStructure( data, typeof( T ) );
            }
            finally
            {
                NativeMethods.WlanFreeMemory( data );
            }
        }

        /// <summary>
        /// Called by wlanapi on its own thread; an exception must not escape into native code.
        /// </summary>
        private void OnNotification( ref NativeMethods.WlanNotificationData notificationData, IntPtr context )
        {
            if ( notificationData.NotificationSource != NativeMethods.WLAN_NOTIFICATION_SOURCE_HNWK
                || notificationData.NotificationCode != (uint)NativeMethods.WlanHostedNetworkNotificationCode.PeerStateChange )
            {
                return;
            }
            try
            {
                var change = (NativeMethods.WlanHostedNetworkDataPeerStateChange)Marshal.PtrToStructure( notificationData.pData,
                    typeof( NativeMethods.WlanHostedNetworkDataPeerStateChange ) );
                switch ( change.PeerStateChangeReason )
                {
                    case NativeMethods.WlanHostedNetworkReason.PeerArrived:
                        var connected = DeviceConnected;
                        if ( connected != null )
                        {
                            connected( this, new DeviceConnectedEventArgs( change.NewState.PeerMacAddress,
                                change.NewState.PeerAuthState == NativeMethods.WlanHostedNetworkPeerAuthState.Authenticated ) );
                        }
                        break;
                    case NativeMethods.WlanHostedNetworkReason.PeerDeparted:
                    case NativeMethods.WlanHostedNetworkReason.PeerTimeout:
                        var disconnected = DeviceDisconnected;
                        if ( disconnected != null )
                        {
                            disconnected( this, new DeviceDisconnectedEventArgs( change.OldState.PeerMacAddress ) );
                        }
                        break;
                }
            }
            catch ( Exception e )
            {
                Logger.Error( e, "OnNotification" );
            }
        }

        private static void Check( string function, int error,
            NativeMethods.WlanHostedNetworkReason reason = NativeMethods.WlanHostedNetworkReason.Success )
        {
            if ( error != NativeMethods.ERROR_SUCCESS )
            {
                throw new WlanException( String.Format( "{0} failed: error {1}, reason {2}", function, error, reason ) );
            }
        }
    }
}
