using System;
using Norvomex.Common.Type;
using Norvomex.Discovery.Adapter.Type;

namespace Norvomex.Discovery.Adapter
{ 
    /// <summary>
    /// Values are single bits (1, 2, 4), so they can be combined as flags, e.g. PC_SOFTAP |
    /// LanMode gives 5.
    /// </summary>
    public enum DiscoveryModeType
    {
        PC_SOFTAP = 1,    /* b1 */
        CompatibleMode = 2, /* b10 */
        LanMode = 4,        /* b100 */
    }

    public interface IDeviceDiscoverable
    {
        event EventHandler<DiscoveryExceptionEventArgs> DiscoveryExceptionReceived;
        event EventHandler<DiscoveryStatusEventArgs> DiscoveryStatusChanged;
        string Name { set; }
        AvatarType Avatar { set; }
        bool IsEnable { get; set; }
        void Update(string name, AvatarType avatar);
        void Release();
        /// <summary>
        /// All three identifiers come back through ref parameters, so callers must pass initialised
        /// variables.
        /// </summary>
        void GetNetWorkInfo(ref string SoftApSSID, ref string WifiId, ref string LanId);
        DiscoveryModeType Mode { get; set; }
    }
}
