/*
 * Lets callers record metrics events through a MetricsCollection reference that may be null: each
 * extension method checks the receiver and, when it is set, forwards its arguments unchanged to
 * the matching call on it; when it is null the event is silently dropped. Because C# extension
 * methods can be invoked on a null reference, call sites need no null checks of their own. The
 * file-transfer and session methods also wrap the forwarded call in trace logs, while the rest
 * forward with no logging. Methods marked internal can only be called from within this assembly.
 */
namespace Norvomex.Foundation.Metrics
{
    using NLog;
    using Norvomex.Foundation.Core;
    using System;

    public static class MetricsCollectionExtension
    {
        /// <summary>
        /// One logger is shared by all methods; GetCurrentClassLogger names it after this class, so
        /// its trace output can be filtered by that name in the NLog configuration.
        /// </summary>
        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public static void LaunchApp(this MetricsCollection metrics)
        {
            // A null receiver makes the method do nothing rather than throw. The same guard
            // repeats in every method below.
            if (metrics != null)
            {
                metrics.LaunchApp();
            }
        }

        public static void ItemClick(this MetricsCollection metrics, string itemName)
        {
            if (metrics != null)
            {
                metrics.ItemClick(itemName);
            }
        }

        public static void ChangeSettings(this MetricsCollection metrics, string name, string value)
        {
            if (metrics != null)
            {
                metrics.ChangeSettings(name, value);
            }
        }

        public static void FeedBack(this MetricsCollection metrics, string level)
        {
            if (metrics != null)
            {
                metrics.FeedBack(level);
            }
        }

        internal static void DiscoverDevice(this MetricsCollection metrics, int deviceNum, bool isSender)
        {
            if (metrics != null)
            {
                metrics.DiscoverDevice(deviceNum, isSender);
            }
        }

        internal static void SendFile(this MetricsCollection metrics, CoreItemInfo item)
        {
            if (metrics != null)
            {
                // The leave message is written only if SendFile returns normally. If it throws,
                // the exception propagates and only the enter line appears, so a missing leave
                // line marks a call that failed.
                Logger.Trace("Enter Send File Func, Process Send File！");
                metrics.SendFile(item);
                Logger.Trace("Leave Send File Func, Process Send File Success!");
            }
        }

        internal static void ScanFailure(this MetricsCollection metrics, string errorCode)
        {
            if (metrics != null)
            {
                metrics.ScanFailure(errorCode);
            }
        }

        internal static void ConnectFailure(this MetricsCollection metrics)
        {
            if (metrics != null)
            {
                metrics.ConnectFailure();
            }
        }

        internal static void SendSessionAction(this MetricsCollection metrics, CoreSession Session)
        {
            if (metrics != null)
            {
                // Same enter/leave logging as SendFile. The "Success" text means only that
                // SendSessionAction returned without throwing.
                Logger.Trace("Enter Send Session Function, Start to Process Send Session");
                metrics.SendSessionAction(Session);
                Logger.Trace("Leave Send Session Function, Process Send Session Success！");
            }
        }

        internal static void ReceiveFile(this MetricsCollection metrics, CoreContext context, CoreItemInfo item, bool success)
        {
            if (metrics != null)
            {
                // The success flag is passed through without being checked here, so the leave
                // trace is written even when the receive itself failed.
                Logger.Trace("Enter Receive File Func, Process Receive File！");
                metrics.ReceiveFile(context, item, success);
                Logger.Trace("Leave Receive File Func, Process Receive File Success！");
            }
        }

        internal static void BoardcastFailure(this MetricsCollection metrics, string errorCode)
        {
            if (metrics != null)
            {
                metrics.BoardcastFailure(errorCode);
            }
        }

        internal static void ReceiveSessionAction(this MetricsCollection metrics, CoreSession Session)
        {
            if (metrics != null)
            {
                // As with the other session method, a throw from ReceiveSessionAction skips the
                // leave trace and reaches the caller.
                Logger.Trace("Enter Receive Session Func, Process Receive Session！");
                metrics.ReceiveSessionAction(Session);
                Logger.Trace("Leave Receive Session Func, Process Receive Session Success！");
            }
        }

        public static void UpdateSuccess(this MetricsCollection metrics, string oldVersion, string newVersion)
        {
            if (metrics != null)
            {
                metrics.UpdateSuccess(oldVersion, newVersion);
            }
        }

        public static void UpdateFailure(this MetricsCollection metrics, string oldVersion, string newVersion, string reason)
        {
            if (metrics != null)
            {
                metrics.UpdateFailure(oldVersion, newVersion, reason);
            }
        }

        public static void InstallAppPackage(this MetricsCollection metrics, bool toReportDirectly)
        {
            if (metrics != null)
            {
                metrics.InstallAppPackage(toReportDirectly);
            }
        }

        public static void UninstallAppPackage(this MetricsCollection metrics, bool toReportDirectly)
        {
            if (metrics != null)
            {
                metrics.UninstallAppPackage(toReportDirectly);
            }
        }
    }
}
