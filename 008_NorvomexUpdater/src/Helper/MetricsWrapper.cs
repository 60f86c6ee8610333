/*
 * Forwards the outcome of a self-update to the shared metrics instance. A success is sent with the
 * old and new version strings, and a failure is sent with the versions and a detail text. Any
 * exception is logged rather than rethrown.
 */
using System;
using Norvomex.Foundation.Metrics;
using NLog;
namespace Norvomex.Updater.Helper
{
    class MetricsWrapper
    {
        public static void ReportSelfUpdateStatus(Version oldVersion, Version newVersion, bool isSuccessful, string detail = null)
        {
            try
            {
                if (isSuccessful)
                {
                    MetricsCollection.GetMetricsInstance().UpdateSuccess(oldVersion.ToString(), newVersion.ToString());
                }
                else
                {
                    // A null or empty detail falls back to _DefaultStatusDetail, so a failure
                    // report always carries some text.
                    MetricsCollection.GetMetricsInstance().UpdateFailure(oldVersion.ToString(), newVersion.ToString(), !string.IsNullOrEmpty(detail) ? detail : _DefaultStatusDetail);
                }
            }
            catch (Exception e)
            {
                // A null version also ends here, because its ToString call throws inside the try.
                _Logger.Error(e, "ReportSelfUpdateVersions: Caught unexpected exception");
            }

            return;
        }

        private static string _DefaultStatusDetail { get { return "Unknown status."; } }

        //NLog variable
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
    }
}
