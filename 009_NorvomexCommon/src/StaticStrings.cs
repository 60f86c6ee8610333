namespace Norvomex.Common
{
    public static class StaticStrings
    {
        /// <summary>
        /// DeviceInfo.DiscoveryType of a peer that was not found through discovery.
        /// </summary>
        public const string DiscoveryTypeNotExist = "NotExist";
    }
}
