/*
 * Hosts the app's page navigation: the constructor picks a first page from configuration, and once
 * loaded the window subscribes to messenger tokens that switch pages, open modal dialogs and
 * record metrics. Each handler hands its work to the UI thread through DispatcherHelper, and the
 * dialog handlers report the user's answer back through the message's callback. A window-procedure
 * hook restores and activates the main window on a custom message. Back, forward and refresh
 * navigations are cancelled, and closing clears the first-run flag.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Interface;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.Native;
using Norvomex.Helper;
using Norvomex.Model;
using CommonServiceLocator;
using Norvomex.Resource;
using Norvomex.Resource.Controls;
using Text = Norvomex.Resource.Text;
using Norvomex.ViewModel;

namespace Norvomex.View
{
    using MetricsCollection = Norvomex.Foundation.Metrics.MetricsCollection;
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            Navigating += MainWindow_Navigating;
            // Order matters: the metrics consent page comes first, then the guide, and the QR
            // waiting page is shown only once both flags are set.
            if (!ConfigurationManager.CurrentConfiguration.IsCollectMetrics)
            {
                Content = new ConfrmRecordMetricsPage(true);
            }
            else if (!ConfigurationManager.CurrentConfiguration.IsGuide)
            {
                Content = new GuidePageWindow(true);
            }
            else
            {
                Content = new WaitScanQR();
            }
        }

        /// <summary>
        /// The hook can only be added once the window handle exists, which is why it is attached
        /// here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // On WmShowme the application's main window is set to Normal state and activated;
            // handled stays false and zero is returned for every message, so default processing
            // still runs.
            if (msg == NativeMethods.WmShowme)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Activate();
            }

            return IntPtr.Zero;
        }

        private void MainWindow_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only New navigations pass; history moves and refresh are cancelled, so pages cannot
            // be reached again through the journal.
            if (e.NavigationMode == NavigationMode.Refresh || e.NavigationMode == NavigationMode.Back ||
                e.NavigationMode == NavigationMode.Forward)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Subscribes this window to messenger tokens, then checks the sharing port, then starts
        /// loading the buddy records.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Trace("MainWindow_Loaded  Begin");

            // Most tokens use the located messenger, but ConnectedPCToken and the two feedback
            // tokens register on Messenger.Default, so their senders must send on that same
            // instance.
            var messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            // 需要先确认
            messenger.Register<NotificationMessageAction<bool>>(this, "NeedConfirmRequestToken",
                message =>
                {
                    // The dialog must open on the UI thread; the sender's callback runs only after
                    // ShowDialog returns, and a null dialog result is passed on as false.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        var singletonWindow = ViewLocator.PeerRequestWindow;
                        // The sender is cast with as, so a sender that is not a Device leaves
                        // RequestDevice null.
                        singletonWindow.Window.RequestDevice = message.Sender as Device;
                        message.Execute(singletonWindow.ShowDialog(this) ?? false);
                    });
                });

            messenger.Register<NotificationMessageAction<bool>>(this, "PasswordRequestToken", message =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var win = ViewLocator.SetPasswordWindow.Window;
                    win.SetData(message.Sender as SecureInfo, false);
                    win.Owner = this;
                    var res = win.ShowDialog() ?? false;
                    message.Execute(res);
                    // A declined or dismissed password dialog sends the window back to a new QR
                    // waiting page.
                    if (!res)
                    {
                        NavigationService?.Navigate(new WaitScanQR());
                    }
                });
            });

            // Same password window as PasswordRequestToken, but SetData gets true as its second
            // argument and a cancel causes no navigation.
            messenger.Register<NotificationMessageAction<bool>>(this, "SetLocalPasswordToken", message =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var win = ViewLocator.SetPasswordWindow.Window;
                    win.SetData(message.Sender as SecureInfo, true);
                    win.Owner = this;
                    message.Execute(win.ShowDialog() ?? false);
                });
            });

            messenger.Register<NotificationMessageAction<bool>>(this, "EasyModeDetectedToken", message =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // A sender that is not a Device gives the confirmation window an empty name.
                    Window win = new ConfirmEasyModeWindow((message.Sender as Device)?.Name ?? "")
                    {
                        Owner = this
                    };
                    var res = win.ShowDialog() ?? false;
                    message.Execute(res);
                    if (!res)
                    {
                        NavigationService?.Navigate(new WaitScanQR());
                    }
                });
            });

            messenger.Register<bool>(this, "ConnectingToken", isPhone =>
            {
                // Each message navigates to a fresh Connecting page.
                DispatcherHelper.CheckBeginInvokeOnUI(() => { NavigationService?.Navigate(new Connecting()); });
            });

            messenger.Register<string>(this, "CancelConnectingToken", message =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Cancelling only closes the password window; the current page stays.
                    ViewLocator.SetPasswordWindow.Close();
                });
            });

            // 连接成功
            messenger.Register<bool>(this, "ConnectedToken", isPhone =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var parent = NavigationService;
                    // With no navigation service the whole message is ignored, metrics included.
                    if (parent != null)
                    {
                        // Metrics run before Navigate because CorrectConnectedMetrics reads the
                        // page shown now; after navigating, Content could already be the new page.
                        CorrectConnectedMetrics(isPhone);
                        ViewLocator.SettingWindow.Close();
                        if (isPhone)
                        {
                            parent.Navigate(new ConnectedPhone());
                        }
                        else
                        {
                            parent.Navigate(new ConnectedWindows());
                        }
                    }
                });
            });

            messenger.Register<bool>(this, "ConnectedPhoneToken",
                obj => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The event name depends on the page shown when the message is handled; on any
                    // other page nothing is recorded.
                    if (Content is ConnectedPhone)
                    {
                        MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_HotspotSuccess");
                    }
                    else if (Content is WaitScanQR)
                    {
                        MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_QRHotspotSuccess");
                    }
                }));

            Messenger.Default.Register<string>(this, "ConnectedPCToken", ssid => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Counts as a hotspot success only when the SSID is non-empty and equals the
                // discover view model's current network; an empty ssid always records the
                // same-network event.
                if (!string.IsNullOrEmpty(ssid)
                    && ServiceLocator.Current.GetInstance<DiscoverViewModel>()
                        .CurrentConnectedWirelessNetworkSSID == ssid)
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_HotspotSuccess");
                }
                else
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_SameNetworkSuccess");
                }
            }));
            // 断开连接
            messenger.Register<string>(this, "DisconnectedToken", message =>
            {
                // A disconnect closes the peer request window through its locator.
                DispatcherHelper.CheckBeginInvokeOnUI(() => { ViewLocator.PeerRequestWindow.Close(); });
            });

            messenger.Register<int>(this, "TCPListenerPortOccupiedToken", (port) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Window messageBox = new MessageWindow($"The Port {port} was occupied!", -1);
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    messageBox.ShowDialog();
                    // After the message box is dismissed the main window closes, which runs
                    // OnClosing.
                    Close();

                });
            });

            Messenger.Default.Register<string>(this, "Feedback_Success_Token", (message) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Both feedback tips windows are owned by the application's main window, so
                    // they open modally over it.
                    var win = new FeedbackTipsWindow(true) { Owner = Application.Current.MainWindow };
                    win.ShowDialog();
                });
            });

            Messenger.Default.Register<string>(this, "Feedback_Fail_Token", (message) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var win = new FeedbackTipsWindow(false) { Owner = Application.Current.MainWindow };
                    win.ShowDialog();
                });
            });

            ISharable sharableInstance = ServiceLocator.Current.GetInstance<ISharable>();
            // Close does not leave this method, so when the port is taken the record refresh below
            // still runs after the message box is dismissed.
            if (sharableInstance.IsPortOccupied)
            {
                Window messageBox =
                    new MessageWindow(string.Format(Text.Common.PortOcuppied, sharableInstance.PortOccupied), -1);
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.ShowDialog();
                Close();
            }
            BuddyViewModel buddyVM = ServiceLocator.Current.GetInstance<BuddyViewModel>();
            // Queues the background load of buddy records; the command takes no parameter.
            buddyVM.UpdateRecordsView.Execute(null);

            Logger.Trace("MainWindow_Loaded  End");
        }

        /// <summary>
        /// Picks one of four event names from isPhone and the current page type; for example
        /// isPhone true on WaitScanQR records UF_Main_ConnectedPhone. Any other page records
        /// nothing.
        /// </summary>
        private void CorrectConnectedMetrics(bool isPhone)
        {
            if (isPhone)
            {
                if (Content is WaitScanQR)
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_Main_ConnectedPhone");
                }
                else if (Content is Connecting)
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_Connecting_ConnectedPhone");
                }
            }
            else
            {
                if (Content is WaitScanQR)
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_Main_ConnectedPC");
                }
                else if (Content is Connecting)
                {
                    MetricsCollection.GetMetricsInstance().BtnClick("UF_Connecting_ConnectedPC");
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // The flag is cleared and saved on the first close only; later closes skip the save.
            // This runs whether or not e.Cancel was set.
            if (ConfigurationManager.CurrentConfiguration.IsFirstRunAfterInstalled)
            {
                ConfigurationManager.CurrentConfiguration.IsFirstRunAfterInstalled = false;
                ConfigurationManager.Save();
            }
        }
    }
}
