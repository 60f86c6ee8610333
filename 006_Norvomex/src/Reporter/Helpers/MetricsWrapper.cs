using System;
using System.Threading;
using Norvomex.Foundation.Metrics;
using NLog;

namespace Norvomex.Reporter.Helpers
{
    /// <summary>
    /// Reports install and uninstall through Foundation's metrics. A direct report waits for the
    /// result that DataDirectSent brings; any other report is handed to the metrics agent.
    /// </summary>
    public class MetricsWrapper
    {
        public static bool ReportInstallMessage(bool toReportDirectly)
        {
            return _Report(toReportDirectly, "Install", (metrics) => metrics.InstallAppPackage(toReportDirectly));
        }

        public static bool ReportUninstallMessage(bool toReportDirectly)
        {
            return _Report(toReportDirectly, "Uninstall", (metrics) => metrics.UninstallAppPackage(toReportDirectly));
        }

        private static bool _Report(bool toReportDirectly, string actionType, Action<MetricsCollection> report)
        {
            var isSuccessful = false;
            try
            {
                var metrics = MetricsCollection.GetMetricsInstance();
                if (!toReportDirectly)
                {
                    report(metrics);
                    return true;
                }

                // Not disposed: a result that comes after the timeout still sets it.
                var sent = new ManualResetEvent(false);
                EventHandler<DataDirectSentEventArgs> onSent = (sender, e) =>
                {
                    if (e.Data == actionType)
                    {
                        isSuccessful = e.IsSuccessful;
                        sent.Set();
                    }
                };
                metrics.DataDirectSent += onSent;
                try
                {
                    report(metrics);
                    if (!sent.WaitOne(_DirectReportTimeout))
                    {
                        _Logger.Warn("No result of the direct {0} report within {1}.", actionType, _DirectReportTimeout);
                    }
                }
                finally
                {
                    metrics.DataDirectSent -= onSent;
                }
            }
            catch (Exception e)
            {
                isSuccessful = false;
                _Logger.Error(e, "_Report: Caught unexpected exception");
            }

            return isSuccessful;
        }

        /// <summary>
        /// Two sends 30 seconds apart, each with its own web timeout.
        /// </summary>
        private static TimeSpan _DirectReportTimeout { get { return TimeSpan.FromSeconds(90); } }

        //NLog variable
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
    }
}
