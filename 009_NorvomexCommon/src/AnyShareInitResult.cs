using Norvomex.Common.Log;

namespace Norvomex.Common
{
    /// <summary>
    /// Handles the outcome of the share channel's start.
    /// </summary>
    public static class AnyShareInitResult
    {
        public static void OnFail()
        {
            Logger.Log("Share channel initialization failed; sharing is not available.", LOGSEVERITY.FATAL);
        }
    }
}
