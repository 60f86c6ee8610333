using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Core.Log;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.WaitFile;
using Norvomex.Helper;
using Norvomex.Model;
using Norvomex.Properties;
using Norvomex.Resource.Controls;
using Norvomex.Resource.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace Norvomex.View
{
    using MetricsCollection = Norvomex.Foundation.Metrics.MetricsCollection;
    using Common = Norvomex.Resource.Text.Common;
    /// <summary>
    /// ConnectedWindows.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectedWindows : NorvoMexPage
    {
        private IMessenger messenger;
        private bool bClickClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedWindows" /> class.
        /// </summary>
        public ConnectedWindows()
        {
            this.InitializeComponent();
            FailureFeedbackHelper.IsConnected = true;
            this.messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();
            // Subscriptions follow Loaded and Unloaded, so a page navigated away from stops
            // reacting, and one loaded again registers afresh.
            this.Loaded += new RoutedEventHandler(this.RegisterMessages);
            this.Unloaded += new RoutedEventHandler(this.UnregisterMessages);
            this.bClickClose = false;
        }

        private void WaitFileServer_AddFile(object sender, EventArgs e)
        {
            // AddFile may be raised off the UI thread; sending is marshalled to the dispatcher, or
            // run directly if already on it.
            DispatcherHelper.CheckBeginInvokeOnUI((Action)(() =>
            {
                SendWaitFile();
            }));
        }

        /// <summary>
        /// Send Wait File.
        /// </summary>
        /// <returns>void</returns>
        public void SendWaitFile()
        {
            // Drains the queue one file per send, so each queued file goes out as its own
            // SendFilesToken message; the loop ends only when FileCount reaches zero.
            while (WaitFileServer.Instance.FileCount > 0)
            {
                SendFiles(new string[] { WaitFileServer.Instance.GetFile() });
            }
        }

        /// <summary>
        /// Registers the messages.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void RegisterMessages(object sender, RoutedEventArgs e)
        {
            this.messenger.Register<int>(this, "RecievedFilesToken", this.OnRecievedFiles);
            this.messenger.Register<string>(this, "DisconnectedToken", this.OnDisconnected);
            this.messenger.Register<NotificationMessageAction<bool>>(this, "ConfirmDisconnectToken", this.OnConfirmDisconnect);

            MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_Page");

            // Files queued before this subscription raise no event here; the delayed call below
            // sends them.
            WaitFileServer.Instance.AddFile += new EventHandler(this.WaitFileServer_AddFile);

            // The 2 second wait happens on a pool thread so the UI thread is not blocked; the
            // drain itself then runs on the UI thread.
            ThreadPool.QueueUserWorkItem((object state) =>
            {
                Thread.Sleep(2000);
                DispatcherHelper.CheckBeginInvokeOnUI((Action)(() =>
                {
                    SendWaitFile();
                }));
            });
        }

        /// <summary>
        /// Unregisters the messages.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void UnregisterMessages(object sender, RoutedEventArgs e)
        {
            this.messenger.Unregister<int>(this, "RecievedFilesToken", this.OnRecievedFiles);
            this.messenger.Unregister<string>(this, "DisconnectedToken", this.OnDisconnected);
            this.messenger.Unregister<NotificationMessageAction<bool>>(this, "ConfirmDisconnectToken", this.OnConfirmDisconnect);

            WaitFileServer.Instance.AddFile -= new EventHandler(this.WaitFileServer_AddFile);
        }

        /// <summary>
        /// Called when [disconnected].
        /// </summary>
        /// <param name="token">The token.</param>
        private void OnDisconnected(string token)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // NavigationService is null once the page is no longer hosted; nothing is done
                // then.
                NavigationService parent = this.NavigationService;

                if (parent != null)
                {
                    parent.Navigate(new WaitScanQR());

                    // bClickClose is set only after the user confirmed closing, so only
                    // disconnects not caused by that close are counted.
                    if (!this.bClickClose)
                    {
                        MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_Disconnect");
                    }                    
                }
            });
        }

        /// <summary>
        /// Called when [confirm disconnect].
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnConfirmDisconnect(NotificationMessageAction<bool> message)
        {
            // Sender must be a Device. For phones no dialog is shown and the callback is not run
            // here; for computers it gets true only when the dialog returns true.
            if (!(message.Sender as Device).SourceDevice.IsPhone)
            {
                var device = message.Sender as Device;

                var window = new MessageWindowsOKCancel(string.Format(Resource.Text.Dialog.ExitPromptPC, device.Name));
                window.Owner = this.Parent as Window;

                message.Execute(window.ShowDialog() == true);
            }
        }

        /// <summary>
        /// Called when [recieved files].
        /// </summary>
        /// <param name="count">The count.</param>
        private void OnRecievedFiles(int count)
        {
            // One metric event per received file; a count of zero or less records nothing.
            for (int i = 0; i < count; i++)
            {
                MetricsCollection.GetMetricsInstance().BtnClick("UF_RecievedFiles_PC");
            }
        }

        /// <summary>
        /// Raises the closing event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        protected override void OnClosing(object sender, RoutedEventArgs e)
        {
            Window messageWindow = new MessageWindowsOKCancel();
            messageWindow.Owner = this.Parent as Window;

            // Anything but an explicit OK cancels the close through Handled; base.OnClosing runs
            // in both cases.
            if (messageWindow.ShowDialog() != true)
            {
                e.Handled = true;
            }
            else
            {
                // Set before the close message goes out, so a disconnect that follows is not
                // counted as a plain disconnect.
                this.bClickClose = true;
                MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_Close");
                this.messenger.Send<string>(null, "WindowCloseToken");
            }
            base.OnClosing(sender, e);
        }

        /// <summary>
        /// Called when [files click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Files_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;
            // ShowDialog returns bool?, and only true sends; the SendFileToPC metric is recorded
            // even when the dialog is cancelled.
            if (openFileDialog.ShowDialog() == true)
            {
                this.SendFiles(openFileDialog.FileNames);
            }

            //发送文件
            Foundation.Metrics.MetricsCollection.GetMetricsInstance().BtnClick("SendFileToPC");
        }

        /// <summary>
        /// Called when [drop data on sender drop area].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs" /> instance containing the event data.</param>
        private void OnDropDataOnSenderDropArea(object sender, DragEventArgs e)
        {
            // The as-cast gives null instead of throwing when the drop is not a file list.
            var files = e.Data.GetData(DataFormats.FileDrop) as IEnumerable<string>;
            this.SendFiles(files);
        }

        /// <summary>
        /// Sends the files.
        /// </summary>
        /// <param name="files">The files.</param>
        private void SendFiles(IEnumerable<string> files)
        {
            var coreItems = StringConverterToCoreItemInfo.ConverterToCoreItemInfo(files);
            // When the conversion yields no items, nothing is sent and no metric is recorded.
            if (coreItems.Any<CoreItemInfo>())
            {
                this.messenger.Send(coreItems.AsEnumerable<CoreItemInfo>(), "SendFilesToken");
                // One metric event per converted item, not per call.
                for (int i = 0; i < coreItems.Count<CoreItemInfo>(); i++)
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_SendFiles_PC");
                }
            }
        }

        /// <summary>
        /// Setting_s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            Window settingsWindow = new ConnectedSettingWindow();
            settingsWindow.Owner = this.Parent as Window;
            settingsWindow.ShowDialog();

            MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPC-Option-Setting");
        }
        /// <summary>
        /// Opens the options menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Option_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // A left click does not open a ContextMenu by itself; setting PlacementTarget anchors
            // the opened menu to this button.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
            MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPC-Option");
        }

        /// <summary>
        /// Feedback_s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window window = new FeedbackWindow();
                window.Owner = this.Parent as Window;
                window.ShowDialog();
                // Recorded only after the dialog closes without throwing; any exception from
                // creating or showing it is swallowed.
                Norvomex.Foundation.Metrics.MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-Feedback");
            }
            catch
            {
            }

        }

        /// <summary>
        /// Help_s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The URL comes from the settings template with HelpPath substituted; if starting
                // it fails, nothing is recorded.
                var startInfo = new ProcessStartInfo(
                    string.Format(Settings.Default.OnlineHelpURL, Common.HelpPath));
                Process.Start(startInfo);
                Norvomex.Foundation.Metrics.MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPC-Option-Help");
            }
            catch
            {
            }
        }

        /// <summary>
        /// About_s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void About_Click(object sender, RoutedEventArgs e)
        {
            Window aboutWindow = new AboutWindow();
            aboutWindow.Owner = this.Parent as Window;
            aboutWindow.ShowDialog();

            MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPC-Option-About");
        }

        /// <summary>
        /// TrustDevices_s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void TrustDevices_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window buddyListWindow = new BuddyListWindow();
                buddyListWindow.Owner = this.Parent as Window;
                buddyListWindow.ShowDialog();
                // Recorded only after the dialog closes without throwing; exceptions are swallowed
                // as in Feedback_Click.
                Norvomex.Foundation.Metrics.MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-TrustDevices");
            }
            catch
            {
            }
        }
    }
}
