namespace Norvomex.Common.Type
{
    /// <summary>
    /// How the connection to a peer was made: its soft AP, a SIP session or IP multicast discovery.
    /// </summary>
    public enum ConnectType
    {
        Soft,
        SIP,
        MULTICAST,
    }
}
