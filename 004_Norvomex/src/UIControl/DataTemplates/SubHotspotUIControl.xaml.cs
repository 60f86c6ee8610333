/*
 * A WPF user control whose single click handler decides what to do from the type of the clicked
 * button's DataContext. A Device is connected through the shared view model, and a message is then
 * broadcast. A Network is connected at once if it is open; otherwise a modal password dialog is
 * shown, and its submit callback connects. A ScanMoreModel opens a modal hotspot list window. View
 * models and the messenger are fetched from the service locator on every click.
 */
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Metrics;
using Norvomex.Model;
using Norvomex.View;
using Norvomex.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.UIControl.DataTemplates
{
    /// <summary>
    /// SubHotspotUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class SubHotspotUIControl : UserControl
    {
        public SubHotspotUIControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the DataContext as Device, then Network, then ScanMoreModel. A null or any other
        /// type does nothing.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (null == btn)
                return;

            object obj = btn.DataContext;
            if (null == obj)
                return;

            Device device = obj as Device;
            if (null != device)
            {
                ShareViewModel vm = ServiceLocator.Current.GetInstance<ShareViewModel>();
                // The message on the next lines is sent only when Connect's CanExecute passes and
                // the command runs.
                if (vm.Connect.CanExecute(device))
                {
                    vm.Connect.Execute(device);
                    // Sends a null payload under this token, so it reaches recipients registered
                    // for object messages with that token.
                    ServiceLocator.Current.GetInstance<IMessenger>().Send<object>(null, "AutoConnectPreviousToken");
                }
            }
            else
            {
                Network network = obj as Network;
                if (null != network)
                {
                    // The metric is recorded for Android Wi-Fi AP sources before connecting,
                    // whatever the connect outcome.
                    if (network.SourceNetwork.DeviceType == Norvomex.Foundation.Core.CoreDeviceType.ANDROID_WIFIAP)
                    {
                        MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_ListHotspot");
                    }
                    DiscoverViewModel vm = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                    // Open networks connect directly with no password prompt.
                    if (network.SourceNetwork.IsOpen)
                    {
                        if (vm.ConnectSoftAP.CanExecute(network))
                        {
                            vm.ConnectSoftAP.Execute(network);
                        }
                    }
                    else
                    {
                        InputPasswordWindow inputPasswordWindow = new InputPasswordWindow();
                        // An SSID starting with uppercase "F" hides the password tips; any other
                        // SSID shows them.
                        if (network.SourceNetwork.SSID.StartsWith("F"))
                        {
                            inputPasswordWindow.isAllPCHotspotPasswordTipsShow = false;
                        }
                        else
                        {
                            inputPasswordWindow.isAllPCHotspotPasswordTipsShow = true;
                        }
                        inputPasswordWindow.Owner = Application.Current.MainWindow;
                        inputPasswordWindow.DataContext = network;
                        // Subscribed before ShowDialog because ShowDialog blocks until the dialog
                        // closes. The callback checks CanExecute again on the submitted network.
                        inputPasswordWindow.SubmitCompleted += new System.Action<Network>((submitted) =>
                        {
                            if (vm.ConnectSoftAP.CanExecute(submitted))
                            {
                                vm.ConnectSoftAP.Execute(submitted);
                            }
                        });
                        inputPasswordWindow.ShowDialog();
                    }
                }
                else
                {
                    var scanmore = obj as ScanMoreModel;
                    if (scanmore != null)
                    {
                        var win = new View.HotspotListWindow();
                        // ToLower makes the match case-insensitive, so an id like "Mobile-01" sets
                        // isAllPCShow to false.
                        if (scanmore.SourceUniqueId.ToLower().Contains("mobile"))
                        {
                            win.isAllPCShow = false;
                        }
                        else
                        {
                            win.isAllPCShow = true;
                        }
                        win.Owner = Application.Current.MainWindow;
                        win.ShowDialog();
                    }
                }
            }
        }
    }

}
