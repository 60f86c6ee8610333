/*
 * Exposes Wi-Fi hosted network control as a single-instance WCF service by forwarding each call to
 * one manager object chosen in the constructor. On Windows 10, the built-in manager is used if its
 * hosted network function is available; otherwise a manager is loaded by reflection. Construction
 * swallows every exception, so the manager may stay null. Each operation then does nothing or
 * returns null, Unavailable or false. Setters check the byte length of their input before
 * forwarding. Start, stop and SetIPAddress also require IsHostedNetworkAllowed.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;

using Norvomex.Foundation;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Native;
using Norvomex.Foundation.Service;
using Norvomex.Service.Wlan;

namespace Norvomex.Service
{
    /// <summary>
    /// Single instance mode means every client call is served by this one object, so the manager
    /// built in the constructor is shared for the service's lifetime.
    /// </summary>
    [ServiceBehavior(InstanceContextMode= InstanceContextMode.Single)]
    public class HostedNetworkService : IHostedNetworkService, IDisposable
    {
        /// <summary>
        /// Stays null if construction threw or the loaded type does not derive from
        /// HostedNetworkManagerBase; every member checks for that case.
        /// </summary>
        private readonly HostedNetworkManagerBase hostedNetworkManager;

        public HostedNetworkService()
        {
            // Any failure here, such as the assembly or type not being found, leaves the manager
            // null instead of failing service construction.
            try
            {
                // On Windows 10, when the built-in hosted network is unavailable, the manager is
                // loaded by name from the Norvomex.Softap assembly instead.
                if ( Environment.OSVersion.IsWindows10() )
                {
                    var nativeManager = new HostedNetworkManager();
                    if ( !nativeManager.IsHostedNetworkFunctionAvailable )
                    {
                        // The unusable native manager is released before the replacement is
                        // created, so only one manager is ever kept.
                        nativeManager.Dispose();
                        // This changes the current directory for the whole process, not just for
                        // this load.
                        Environment.CurrentDirectory = Path.GetDirectoryName( Assembly.GetEntryAssembly().Location );
                        // The `as` cast yields null if the loaded type is not a
                        // HostedNetworkManagerBase. If GetType returns null, CreateInstance throws
                        // and the catch leaves the field null.
                        hostedNetworkManager = Activator.CreateInstance( Assembly
                            .Load( "Norvomex.Softap" )
                            .GetType( "Norvomex.Softap.HostedNetworkManager" ) ) as HostedNetworkManagerBase;
                    }
                    else
                    {
                        hostedNetworkManager = nativeManager;
                    }
                }
                else
                {
                    hostedNetworkManager = new HostedNetworkManager();
                }
            }
            catch
            {
            }
        }

        #region IDisposable

        public void Dispose()
        {
            if ( hostedNetworkManager == null )
            {
                return;
            }
            hostedNetworkManager.Dispose();
        }

        #endregion

        #region IHostedNetworkService

        public string GetHostedNetworkName()
        {
            if ( hostedNetworkManager == null )
            {
                return null;
            }
            return hostedNetworkManager.GetHostedNetworkName();
        }

        public void SetHostedNetworkName( string name )
        {
            // With no manager, the call returns without validating, so even a null name raises no
            // exception.
            if ( hostedNetworkManager == null )
            {
                return;
            }
            if ( name == null )
            {
                throw new ArgumentNullException( "name" );
            }
            // Length is counted in bytes of the system default code page, not in characters, so a
            // character that takes several bytes counts for more than one.
            var length = Encoding.Default.GetBytes( name ).Length;
            // Accepts 1 to 32 bytes; for example, "Home" (4 bytes) passes, while an empty string
            // fails.
            if ( length == 0 || length > 32 )
            {
                throw new ArgumentOutOfRangeException( "name" );
            }
            hostedNetworkManager.SetHostedNetworkName( name );
        }

        public string GetHostedNetworkKey()
        {
            if ( hostedNetworkManager == null )
            {
                return null;
            }
            return hostedNetworkManager.GetHostedNetworkKey();
        }

        public void SetHostedNetworkKey( string key )
        {
            if ( hostedNetworkManager == null )
            {
                return;
            }
            if ( key == null )
            {
                throw new ArgumentNullException( "key" );
            }
            var length = Encoding.Default.GetBytes( key ).Length;
            // Accepts 8 to 63 bytes; for example, "1234567" (7 bytes) is rejected, while
            // "12345678" passes.
            if ( length < 8 || length > 63 )
            {
                throw new ArgumentOutOfRangeException( "key" );
            }
            hostedNetworkManager.SetHostedNetworkKey( key );
        }

        public string GetHostedNetworkAuthAlgorithm()
        {
            if ( hostedNetworkManager == null )
            {
                return null;
            }
            return hostedNetworkManager.GetHostedNetworkAuthAlgorithm();
        }

        public NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus()
        {
            if ( hostedNetworkManager == null )
            {
                return NativeMethods.WlanHostedNetworkState.Unavailable;
            }
            return hostedNetworkManager.GetHostedNetworkStatus();
        }

        public bool StartHostedNetwork()
        {
            // Returns false both when no manager exists and when the hosted network is not
            // allowed, so callers cannot tell these cases apart.
            if ( hostedNetworkManager == null || !hostedNetworkManager.IsHostedNetworkAllowed )
            {
                return false;
            }
            return hostedNetworkManager.StartHostedNetwork();
        }

        public bool StopHostedNetwork()
        {
            if ( hostedNetworkManager == null || !hostedNetworkManager.IsHostedNetworkAllowed )
            {
                return false;
            }
            return hostedNetworkManager.StopHostedNetwork();
        }

        public void SetIPAddress( IPAddress ipAddress, IPAddress mask )
        {
            if ( hostedNetworkManager == null )
            {
                return;
            }
            // When the hosted network is not allowed, the address is silently not applied.
            if ( hostedNetworkManager.IsHostedNetworkAllowed )
            {
                hostedNetworkManager.SetIPAddress( ipAddress, mask );
            }
        }

        #endregion
    }
}
