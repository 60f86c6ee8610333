/*
 * Shows a waiting page while a connection to the chosen device is made, and retries or gives up
 * when it fails. On load the page subscribes to reject and connect-failure messages, records a
 * metrics event and starts a one-second watchdog timer. On unload it undoes all three and closes
 * the shared retry dialog. Failures retry in the background up to a limit, then hand over to the
 * retry dialog, which either restarts the cycle or returns to the QR scan page.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Metrics;
using Norvomex.Resource.Controls;
using Norvomex.ViewModel;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Norvomex.View
{
    /// <summary>
    /// Connecting.xaml 的交互逻辑
    /// </summary>
    public partial class Connecting : NorvoMexPage
    {
        /// <summary>
        /// The count shown on the next background retry, raised after each attempt. Failures seen
        /// while it is 1, 2 or 3 queue an automatic retry, and one seen at 4 or more opens the
        /// retry dialog instead.
        /// </summary>
        int retryCount = 1;

        private IMessenger messenger;
        private DateTime startTime;
        /// <summary>
        /// Null whenever no watchdog runs. InitialTimer only builds a timer when this is null, so
        /// at most one exists at a time.
        /// </summary>
        private DispatcherTimer timer;

        public Connecting()
        {
            InitializeComponent();

            messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            this.Loaded += RegisterMessages;
            this.Unloaded += UnregisterMessages;

            InitialTargetData();
        }

        /// <summary>
        /// Runs once from the constructor. It picks the PC image for WIN8 or WIN10 targets and the
        /// mobile image otherwise, then puts the device name in the status text. With no
        /// ShareViewModel as DataContext nothing changes. Any exception, such as a missing
        /// TargetDevice, falls back to the PC image and the literal name "null".
        /// </summary>
        private void InitialTargetData()
        {
            try
            {
                var shareViewModel = this.DataContext as ShareViewModel;
                if (shareViewModel != null)
                {
                    if (shareViewModel.TargetDevice.SourceDevice.DeviceType == CoreDeviceType.WIN8 || shareViewModel.TargetDevice.SourceDevice.DeviceType == CoreDeviceType.WIN10)
                    {
                        receivePCImage.Visibility = Visibility.Visible;
                        receiveMobileImage.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        receivePCImage.Visibility = Visibility.Collapsed;
                        receiveMobileImage.Visibility = Visibility.Visible;
                    }
                    tbConnecting.Text = string.Format(Norvomex.Resource.Text.ScanPC.Connecting_Text, shareViewModel.TargetDevice.SourceDevice.Name);
                }
            }
            catch (Exception)
            {
                receivePCImage.Visibility = Visibility.Visible;
                receiveMobileImage.Visibility = Visibility.Collapsed;
                tbConnecting.Text = string.Format(Norvomex.Resource.Text.ScanPC.Connecting_Text, "null");
            }

        }

        /// <summary>
        /// Each call resets startTime, so calling it while a timer already runs only extends the
        /// deadline. Each one-second tick checks the deadline. ShowRetryWindow stops the timer, so
        /// the dialog opens once per cycle.
        /// </summary>
        private void InitialTimer()
        {
            startTime = DateTime.Now;
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += (ss, ee) =>
                {
                    if (IsConnectTimeOut())
                    {
                        ShowRetryWindow();
                    }
                };
                timer.Start();
            }
        }

        private void DestoryTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        /// <summary>
        /// The deadline is 60 seconds: for a start at t, the first tick at or after t+60s returns
        /// true.
        /// </summary>
        private bool IsConnectTimeOut()
        {
            return DateTime.Now - startTime >= TimeSpan.FromSeconds(60);
        }

        private void RegisterMessages(object sender, RoutedEventArgs e)
        {
            messenger.Register<string>(this, "RejectedToken", OnRejected);
            messenger.Register<string>(this, "ConnectFailedToken", OnConnectFailed);
            MetricsCollection.GetMetricsInstance().BtnClick("UF_Connecting_Page");
            InitialTimer();
        }

        private void UnregisterMessages(object sender, RoutedEventArgs e)
        {
            messenger.Unregister<string>(this, "RejectedToken", OnRejected);
            messenger.Unregister<string>(this, "ConnectFailedToken", OnConnectFailed);
            // The retry dialog is shared through ViewLocator, so it is closed here along with the
            // timer, which stops any tick from reopening it after the page leaves.
            if (ViewLocator.HotspotRetryWindow.Window.IsVisible)
                ViewLocator.HotspotRetryWindow.Close();
            DestoryTimer();
        }

        /// <summary>
        /// Shows a modal rejection notice centred on the hosting window, then navigates back once
        /// it is dismissed.
        /// </summary>
        private void OnRejected(string token)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var messageDialog = new MessageWindow(Resource.Text.Dialog.ConnectionReject, -1);
                messageDialog.Owner = this.Parent as Window;
                messageDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageDialog.ShowDialog();
                GoBack();
            });
        }

        private void OnConnectFailed(string token)
        {
            // Under the limit, retry quietly unless the retry dialog is already open.
            if (retryCount <= 3)
            {
                if (!ViewLocator.HotspotRetryWindow.Window.IsVisible)
                {
                    RetryConnect();
                }
            }
            else
            {
                // Visibility is checked again on the UI thread so repeated failures don't open the
                // dialog twice.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (!ViewLocator.HotspotRetryWindow.Window.IsVisible)
                        ShowRetryWindow();
                });
            }
        }

        /// <summary>
        /// The watchdog stops first so no tick fires while the modal dialog blocks. Choosing Retry
        /// resets the counter and restarts both the deadline and a connect attempt. Closing the
        /// dialog returns to the scan page.
        /// </summary>
        private void ShowRetryWindow()
        {
            DestoryTimer();
            ViewLocator.HotspotRetryWindow.Window.Owner = Application.Current.MainWindow;
            // The window is a shared singleton, but it is made anew after each close, so these
            // handlers last for this dialog only.
            ViewLocator.HotspotRetryWindow.Window.Retry += () =>
            {
                retryCount = 0;
                InitialTimer();
                RetryConnect();
            };
            ViewLocator.HotspotRetryWindow.Window.WindowClosing += () =>
            {
                GoBack();
            };
            ViewLocator.HotspotRetryWindow.Window.ShowDialog();
        }

        /// <summary>
        /// When a target exists and Connect can run, a thread-pool thread waits 2 seconds and runs
        /// Connect there. The retry label is then set to the current count, and the count is
        /// raised, on the UI thread. If any check fails, no attempt is made and the counter stays
        /// the same.
        /// </summary>
        private void RetryConnect()
        {
            ShareViewModel viewModel = ServiceLocator.Current.GetInstance<ShareViewModel>();
            if (viewModel != null && viewModel.TargetDevice != null
                && viewModel.Connect.CanExecute(viewModel.TargetDevice))
            {
                ThreadPool.QueueUserWorkItem(
                 (state) =>
                 {
                     System.Threading.Thread.Sleep(2000);
                     viewModel.Connect.Execute(viewModel.TargetDevice);
                     DispatcherHelper.CheckBeginInvokeOnUI(() =>
                     {
                         tbRetry.Text = $"第 {retryCount} 次重试";
                         retryCount++;
                     });
                 }
                 );
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Only does something when a navigation service hosts the page. Without one, no navigation
        /// happens and no back metric is recorded.
        /// </summary>
        private void GoBack()
        {
            var navigationService = NavigationService;
            if (navigationService != null)
            {
                navigationService.Navigate(new WaitScanQR());

                MetricsCollection.GetMetricsInstance().BtnClick("UF_Connecting_Back");
            }
        }

        protected override void OnClosing(object sender, RoutedEventArgs e)
        {
            MetricsCollection.GetMetricsInstance().BtnClick("UF_Connecting_Close");
            base.OnClosing(sender, e);
        }
    }
}
