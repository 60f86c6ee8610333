/*
 * Relays metrics events through the MVVM Light default messenger. SendMetrics wraps a payload and
 * its token in a PropertyChangedMessage sent under "MetricsToken". OnMetricsCallback unpacks such
 * a message and switches on the token carried as the property name. It then checks the payload
 * type and forwards the payload to the instance returned by
 * MetricsCollection.GetMetricsInstance(). Tokens that match no case are ignored.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.Foundation.Helper;
using NLog;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Metrics
{
    public static class MetricsHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void SendMetrics(string token, object sender, object message)
        {
            // The token rides in PropertyName and the payload in NewValue, with OldValue null;
            // OnMetricsCallback reads them back from the same places.
            var msg = new PropertyChangedMessage<object>(sender, null, message, token);
            // Only recipients registered for the "MetricsToken" token receive it.
            Messenger.Default.Send(msg, "MetricsToken");
        }

        public static void OnMetricsCallback(object obj)
        {
            // Any object that is not such a message, including null, ends the call here.
            var message = obj as PropertyChangedMessage<object>;
            if (message == null)
            {
                return;
            }
            var propertyName = message.PropertyName;
            // Token strings must match the ones senders pass to SendMetrics exactly, case
            // included.
            switch (propertyName)
            {
                case "SendFileToken":
                    {
                        Logger.Trace("Start to send file！");
                        var file = message.NewValue as CoreItemInfo;
                        // File sends are recorded only when the item carries a Context.
                        if (file != null && file.Context != null)
                        {
                            MetricsCollection.GetMetricsInstance().SendFile(file);
                            Logger.Trace("Send file success！");
                        }
                        break;
                    }
                case "SendSessionToken":
                    {
                        Logger.Trace("Start to Send Session！");
                        var sendSessio = message.NewValue as CoreSession;
                        if (sendSessio != null)
                        {
                            MetricsCollection.GetMetricsInstance().SendSessionAction(sendSessio);
                            Logger.Trace("Send Session success！");
                        }
                        break;
                    }
                case "ReceiveFileToken":
                    {
                        Logger.Trace("Start to Receive File！");
                        var itemInfo = message.NewValue as CoreItemInfo;
                        if (itemInfo != null)
                        {
                            var context = itemInfo.Context;
                            if (context != null)
                            {
                                // Success is reported for every status except Error.
                                MetricsCollection.GetMetricsInstance().ReceiveFile(context, itemInfo, itemInfo.Status != CoreItemStatus.Error);
                                Logger.Trace("Receive File Success！");
                            }
                        }
                        break;
                    }
                case "ReceiveSessionToken":
                    {
                        var receiveSession = message.NewValue as CoreSession;
                        if (receiveSession != null)
                        {
                            MetricsCollection.GetMetricsInstance().ReceiveSessionAction(receiveSession);
                        }
                        break;
                    }
                // Any non-null payload is passed on as its ToString() text.
                case "FeedBackStatisticsToken":
                    {
                        var feedBackStatisticsToken = message.NewValue;
                        if (feedBackStatisticsToken != null)
                        {
                            MetricsCollection.GetMetricsInstance().FeedBack(feedBackStatisticsToken.ToString());
                        }
                        break;
                    }
                case "DiscoverDeviceToken":
                    {
                        // Expects a Tuple<int, bool> of discovery time and send-to-self flag; any
                        // other payload is skipped.
                        var discoverTime = message.NewValue as Helper.Tuple<int, bool>;
                        if (discoverTime != null)
                        {
                            var time = discoverTime.Item1;
                            var sendToSelf = discoverTime.Item2;
                            MetricsCollection.GetMetricsInstance().DiscoverDevice(time, sendToSelf);
                        }
                        break;
                    }
                case "WayOfConnection":
                    {
                        // The payload's text is forwarded to BtnClick only when it is non-empty.
                        var msg = message.NewValue.ToString();
                        if (!string.IsNullOrEmpty(msg))
                        {
                            MetricsCollection.GetMetricsInstance().BtnClick(msg);
                        }
                    }
                    break;
                case "ConnectFailureToken":
                    {
                        // The payload itself is not forwarded; non-empty text only triggers
                        // ConnectFailure.
                        if (!string.IsNullOrEmpty(message.NewValue.ToString()))
                        {
                            MetricsCollection.GetMetricsInstance().ConnectFailure();
                        }
                        break;
                    }

            }
        }
    }
}
