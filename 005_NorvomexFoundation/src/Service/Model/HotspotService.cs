namespace Norvomex.Foundation.Service.Model
{
    /// <summary>
    /// Names the hotspot Windows service shares with its clients.
    /// </summary>
    public static class HotspotService
    {
        /// <summary>
        /// The name the installer registers and the service runs under.
        /// </summary>
        public const string ServiceName = "uNorvoMexSvc";
    }
}
