/*
 * Code-behind for a WPF page shown while a phone is connected. On Loaded it registers messenger
 * handlers for photo showcasing, transfer rate, disconnect, received files, remote-view requests
 * and disconnect confirmation, and hooks WaitFileServer.AddFile. On Unloaded it removes the same
 * handlers. Paths from drag-and-drop, open-file dialogs, screen captures and the WaitFileServer
 * queue all reach SendFiles, which broadcasts them on "SendFilesToken", records metrics and opens
 * the records page. Six of the eight messenger handlers marshal their work onto the UI thread
 * through DispatcherHelper, whatever thread sent the message.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Microsoft.Win32;
using NLog;
using Norvomex.Foundation;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.WaitFile;
using Norvomex.Helper;
using Norvomex.Model;
using Norvomex.Properties;
using Norvomex.Resource.Controls;
using Norvomex.Widget;
using DevCapture;
using Norvomex.Foundation.Metrics;
using System.Diagnostics;

namespace Norvomex.View
{
    using MetricsCollection = Norvomex.Foundation.Metrics.MetricsCollection;
    public partial class ConnectedPhone : NorvoMexPage
    {
        /// <summary>
        /// One logger shared by all instances of the page, used for click traces.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Capture form kept across clicks; CaptureScreen_Click recreates it only when it is null
        /// or disposed.
        /// </summary>
        private FrmCapture m_frmCapture;

        /// <summary>
        /// Resolved once in the constructor, so registration and unregistration use the same
        /// messenger instance and their handlers match.
        /// </summary>
        private IMessenger messenger;

        /// <summary>
        /// Set to true only in OnClosing after the user confirms; OnDisconnected reads it to skip
        /// the remote-disconnect metric for a close the user started.
        /// </summary>
        private bool bClickClose = false;

        /// <summary>
        /// Subscriptions are tied to Loaded/Unloaded rather than done here, so a page that leaves
        /// the visual tree stops receiving messages and queue events.
        /// </summary>
        public ConnectedPhone()
        {
            InitializeComponent();
            messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            FailureFeedbackHelper.IsConnected = true;
            Loaded += RegisterMessages;
            Unloaded += UnregisterMessages;
            bClickClose = false;
        }
        
        /// <summary>
        /// AddFile can be raised off the UI thread, so the queue is drained through the dispatcher.
        /// </summary>
        void WaitFileServer_AddFile(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                SendWaitFile();
            });
        }

        /// <summary>
        /// Drains the queue one file at a time, each in its own single-item SendFiles call: three
        /// queued files give three SendFilesToken messages. FileCount is re-read on every pass.
        /// </summary>
        public void SendWaitFile()
        {
            while (WaitFileServer.Instance.FileCount>0)
            {
                SendFiles(new string[]{ WaitFileServer.Instance.GetFile() });
            }
        }

        private void RegisterMessages(object sender, RoutedEventArgs e)
        {
            // Two handlers share "PlayPhotoToken"; the messenger routes by message type, so a bool
            // message reaches OnPaly and a CoreFileInfo message reaches OnPalyPhoto.
            messenger.Register<bool>(this, "PlayPhotoToken", OnPaly);
            messenger.Register<CoreFileInfo>(this, "PlayPhotoToken", OnPalyPhoto);
            messenger.Register<ItemInfo>(this, "PlayPhotoTransferRate", OnPlayPhotoTransferRate);
            messenger.Register<string>(this, "DisconnectedToken", OnDisconnected);
            messenger.Register<int>(this, "RecievedFilesToken", OnRecievedFiles);
            messenger.Register<NotificationMessageAction<bool>>(this, "RemoteViewRequestToken", OnRemoteViewRequest);
            messenger.Register<string>(this, "CancelRemoteViewRequestToken", OnCancelRemoteViewRequest);
            messenger.Register<NotificationMessageAction<bool>>(this, "ConfirmDisconnectToken", OnConfirmDisconnect);

            Norvomex.Foundation.Metrics.MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_Page");

            // Paired with the removal in UnregisterMessages.
            WaitFileServer.Instance.AddFile+= WaitFileServer_AddFile;

            // After two seconds on a pool thread, drains on the UI thread any files queued before
            // this page subscribed, whose AddFile events it did not receive.
            ThreadPool.QueueUserWorkItem(state => { Thread.Sleep(2000);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    SendWaitFile();
                });
            });
        }

        /// <summary>
        /// Mirrors RegisterMessages with the same message type and token for each handler; a
        /// handler left registered would keep receiving messages after the page unloads.
        /// </summary>
        private void UnregisterMessages(object sender, RoutedEventArgs e)
        {
            messenger.Unregister<bool>(this, "PlayPhotoToken", OnPaly);
            messenger.Unregister<CoreFileInfo>(this, "PlayPhotoToken", OnPalyPhoto);
            messenger.Unregister<ItemInfo>(this, "PlayPhotoTransferRate", OnPlayPhotoTransferRate);
            messenger.Unregister<string>(this, "DisconnectedToken", OnDisconnected);
            messenger.Unregister<int>(this, "RecievedFilesToken", OnRecievedFiles);
            messenger.Unregister<NotificationMessageAction<bool>>(this, "RemoteViewRequestToken", OnRemoteViewRequest);
            messenger.Unregister<string>(this, "CancelRemoteViewRequestToken", OnCancelRemoteViewRequest);
            messenger.Unregister<NotificationMessageAction<bool>>(this, "ConfirmDisconnectToken", OnConfirmDisconnect);

            WaitFileServer.Instance.AddFile-= WaitFileServer_AddFile;
        }

        /// <summary>
        /// true shows the showcase window and hooks its Esc event; false unhooks the event before
        /// closing the window.
        /// </summary>
        private void OnPaly(bool show)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (show)
                {
                    ViewLocator.PhotoShowcaseWindow.Window.Show();
                    ViewLocator.PhotoShowcaseWindow.Window.PlaytoWindowEscReceived += OnPlaytoWindowEscReceived;
                }
                else
                {
                    ViewLocator.PhotoShowcaseWindow.Window.PlaytoWindowEscReceived -= OnPlaytoWindowEscReceived;
                    ViewLocator.PhotoShowcaseWindow.Window.Close();
                }
            });
        }

        /// <summary>
        /// Forwards an Esc key in the showcase window as an empty string on "EscPlayPhotoToken".
        /// </summary>
        private void OnPlaytoWindowEscReceived()
        {
            messenger.Send(string.Empty, "EscPlayPhotoToken"); 
        }

        private void OnPalyPhoto(CoreFileInfo file)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ViewLocator.PhotoShowcaseWindow.Window.Show();
                // Removing before adding leaves exactly one Esc handler attached, however many
                // photos arrive in a row.
                ViewLocator.PhotoShowcaseWindow.Window.PlaytoWindowEscReceived -= OnPlaytoWindowEscReceived;
                ViewLocator.PhotoShowcaseWindow.Window.PlaytoWindowEscReceived += OnPlaytoWindowEscReceived;
                ViewLocator.PhotoShowcaseWindow.Window.Showcase(file);
            });
        }

        private void OnPlayPhotoTransferRate(ItemInfo file)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Delegates display of the ItemInfo's transfer progress to the showcase window.
                ViewLocator.PhotoShowcaseWindow.Window.ShowTransferRate(file);
            });
        }

        private void OnDisconnected(string message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The showcase is closed first so no photo window outlives the connection.
                ViewLocator.PhotoShowcaseWindow.Close();
                NavigationService ns = this.NavigationService;
                // Without a hosting NavigationService nothing navigates and no metric is recorded.
                if (ns != null)
                {
                    ns.Navigate(new WaitScanQR());
                    if (!bClickClose)
                    {
                        MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_Disconnect");
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the sender's thread. It records one metric per received file, so a count of 0
        /// records none but still opens the records page.
        /// </summary>
        private void OnRecievedFiles(int count)
        {
            for(int i=0; i<count; i++)
            {
                MetricsCollection.GetMetricsInstance().BtnClick("UF_RecievedFiles_Mobile");
            }
            ShowRecords();
        }

        private void OnRemoteViewRequest(NotificationMessageAction<bool> message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The requesting device comes from the message sender; a non-Device sender leaves
                // RequestDevice null.
                ViewLocator.RemoteViewRequestWindow.Window.RequestDevice = message.Sender as Device;
                // A null dialog result counts as a refusal, and the answer goes back to the
                // requester through message.Execute.
                bool accept = ViewLocator.RemoteViewRequestWindow.ShowDialog(Parent as Window) ?? false;
                message.Execute(accept);
            });
        }

        /// <summary>
        /// The token string is ignored; any message on this token closes the request dialog.
        /// </summary>
        private void OnCancelRemoteViewRequest(string token)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ViewLocator.RemoteViewRequestWindow.Close();
            });
        }

        private void OnConfirmDisconnect(NotificationMessageAction<bool> message)
        {
            Device senderDevice = message.Sender as Device;
            // A missing Device or a non-phone sender returns without calling Execute, so the
            // requester's callback never runs for those senders.
            if (null == senderDevice || !senderDevice.SourceDevice.IsPhone)
            {
                return;
            }
            var dialog = new MessageWindowsOKCancel(string.Format(Norvomex.Resource.Text.Dialog.ExitPromptPC, senderDevice.Name))
            {
                Owner = Parent as Window
            };
            // A dialog closed without a result is treated as Cancel (false).
            message.Execute(dialog.ShowDialog() ?? false);
        }

        /// <summary>
        /// Confirms the close: OK marks the close as user-initiated, records a metric and sends
        /// null on "WindowCloseToken". Cancel sets e.Handled. base.OnClosing runs in both cases.
        /// </summary>
        protected override void OnClosing(object sender, RoutedEventArgs e)
        {
            Window dialog = new MessageWindowsOKCancel()
            {
                Owner = Parent as Window
            };
            if (dialog.ShowDialog() ?? false)
            {
                bClickClose = true;
                MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_Close");
                messenger.Send<string>(null, "WindowCloseToken");
            }
            else
            {
                e.Handled = true;
            }
            base.OnClosing(sender, e);
        }

        private void OnDropDataOnSenderDropArea(object sender, DragEventArgs e)
        {
            // FileDrop data is a string array, which the cast to IEnumerable<string> accepts;
            // other drop data gives null.
            var filesEnumerable = e.Data.GetData(DataFormats.FileDrop) as IEnumerable<string>;
            SendFiles(filesEnumerable);
        }

        private void SendFiles(IEnumerable<string> files)
        {
            // Materialised once so the emptiness check, the message and the metric loop all see
            // the same items.
            List<CoreItemInfo> items = StringConverterToCoreItemInfo.ConverterToCoreItemInfo(files).ToList();
            // Nothing convertible means no message, no metrics and no records page.
            if (items.Count == 0)
            {
                return;
            }
            // All items go in one message; for two converted paths that is one SendFilesToken
            // message carrying both items, followed by two metric calls.
            messenger.Send(items.AsEnumerable(), "SendFilesToken");
            for (int i = 0; i < items.Count; i++)
            {
                MetricsCollection.GetMetricsInstance().BtnClick("UF_SendFiles_Mobile");
            }
            ShowRecords();
        }

        /// <summary>
        /// Toggles the extended page, unlike ShowRecords, which only opens it.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("RecordButton_Click: Clicked!");
            ShowExtendPage = !ShowExtendPage;
            MetricsCollection.GetMetricsInstance().BtnClick("SendFileToPhone-ShowRecords");
        }

        private void ShowRecords()
        {
            ShowExtendPage = true;
        }

        /// <summary>
        /// Restores the record button once the extended page closes.
        /// </summary>
        protected override void OnExtendPageClosed()
        {
            base.OnExtendPageClosed();
            RecordButton.Visibility = Visibility.Visible;
            Logger.Trace("OnExtendPageClosed: ExtendPage was closed.");
        }

        /// <summary>
        /// Multi-select picker starting in My Pictures; the metric is recorded even when the dialog
        /// is cancelled.
        /// </summary>
        private void Pictures_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("Pictures_Click: Clicked!");
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                RestoreDirectory = false,
                Multiselect = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
            };
            if (openFileDialog.ShowDialog() == true)
            {
                SendFiles(openFileDialog.FileNames);
            }
            MetricsCollection.GetMetricsInstance().BtnClick("SendFileToPhone-Pictures");
        }

        /// <summary>
        /// Same flow as Pictures_Click but starting in the Personal (Documents) folder.
        /// </summary>
        private void Files_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("Files_Click: Clicked!");
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                RestoreDirectory = false,
                Multiselect = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            if (openFileDialog.ShowDialog() == true)
            {
                SendFiles(openFileDialog.FileNames);
            }
            MetricsCollection.GetMetricsInstance().BtnClick("SendFileToPhone-Documents");
        }

        private void CaptureScreen_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("CaptureScreen_Click: Clicked!");
            if (m_frmCapture == null || m_frmCapture.IsDisposed)
            {
                m_frmCapture = new FrmCapture(false, false);
            }
            // The callback is attached once per form instance, so reusing the form does not add it
            // again.
            if (m_frmCapture.sendCapturePic == null)
            {
                m_frmCapture.sendCapturePic = new FrmCapture.sendCapturePicDel(CaptureSendPic);
            }
            m_frmCapture.Show();
            MetricsCollection.GetMetricsInstance().BtnClick("PlusFeatures-ScreenShot");
        }

        /// <summary>
        /// Takes the image from the clipboard; when there is none, nothing is saved or sent.
        /// </summary>
        private void CaptureSendPic()
        {
            System.Drawing.Image image = System.Windows.Forms.Clipboard.GetImage();
            if (image == null)
                return;
            if (!System.IO.Directory.Exists(ConfigurationManager.ScreenshotLocation))
                System.IO.Directory.CreateDirectory(ConfigurationManager.ScreenshotLocation);
            // The base name is fixed, so an existing file is avoided through
            // FileNamingHelper.GetNewName instead of being overwritten.
            String fileName = System.IO.Path.Combine(ConfigurationManager.ScreenshotLocation, "ScreenShot.jpg");

            if (System.IO.File.Exists(fileName))
            {
                fileName = FileNamingHelper.GetNewName(fileName);
            }
            // The image is disposed even if Save throws; an exception from Save still propagates.
            try
            {
                image.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            finally
            {
                image.Dispose();
            }
            // Sends only when a file was actually written.
            if (System.IO.File.Exists(fileName))
            {
                SendFiles(new string[]{fileName});
            }

        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("Setting_Click: Clicked!");
            // Modal settings dialog owned by the hosting window; the metric is recorded after it
            // closes.
            Window resultWindow = new ConnectedSettingWindow
            {
                Owner = Parent as Window
            };
            resultWindow.ShowDialog();
            MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPhone-Option-Setting");
        }

        private void Option_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("Option_Click: Clicked!");
            // Opens the button's context menu anchored to the button itself.
            Button button = sender as Button;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from creating or showing the dialog is swallowed, and in that case no
            // metric is recorded.
            try
            {
                Window aboutDialog = new FeedbackWindow
                {
                    Owner = Parent as Window
                };
                aboutDialog.ShowDialog();
                MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-Feedback");
            }
            catch
            {
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("Help_Click: Clicked!");
            try
            {
                // The help address comes from the OnlineHelpURL setting formatted with the
                // localised help path; launch failures are swallowed and no metric is recorded.
                Process.Start(
                new ProcessStartInfo(string.Format(Settings.Default.OnlineHelpURL, Norvomex.Resource.Text.Common.HelpPath)));
                MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPhone-Option-Help");
            }
            catch
            {
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("About_Click: Clicked!");
            // Modal About dialog; the metric is recorded after it closes.
            Window aboutDialog = new AboutWindow
            {
                Owner = Parent as Window
            };
            aboutDialog.ShowDialog();
            MetricsCollection.GetMetricsInstance().BtnClick("ConnectedPhone-Option-About");
        }

        private void TrustDevices_Click(object sender, RoutedEventArgs e)
        {
            // Like Feedback_Click, any exception from the trusted-devices dialog is swallowed and
            // skips the metric.
            try
            {
                Window buddyListWindow = new BuddyListWindow()
                {
                    Owner = Parent as Window
                };
                buddyListWindow.ShowDialog();
                MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-TrustDevices");
            }
            catch
            {
            }
        }

    }
}
