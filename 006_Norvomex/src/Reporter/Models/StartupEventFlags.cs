namespace Norvomex.Reporter.Models
{
    /// <summary>
    /// The command-line flags the installer passes to the reporter; each is matched whole,
    /// ignoring case.
    /// </summary>
    public static class StartupEventFlags
    {
        public const string InstallFlag = "/install";

        public const string UninstallFlag = "/uninstall";

        /// <summary>
        /// Sends the report straight to the metrics server and waits for its result.
        /// </summary>
        public const string DirectFlag = "/direct";

        /// <summary>
        /// Shows a warning when the report fails.
        /// </summary>
        public const string ShowErrorFlag = "/showError";
    }
}
