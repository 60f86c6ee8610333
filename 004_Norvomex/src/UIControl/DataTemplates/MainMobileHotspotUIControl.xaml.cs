/*
 * Handles a click in the main mobile hotspot template and records a metrics click before doing
 * anything else. When the button's DataContext is a Network, the click connects through
 * DiscoverViewModel's ConnectSoftAP command. Open networks connect immediately, and other networks
 * connect only after a modal InputPasswordWindow raises SubmitCompleted with the value to connect.
 * Any other sender or context ends after the metric.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.View;
using Norvomex.Model;
using Norvomex.ViewModel;
using Norvomex.Foundation.Metrics;

namespace Norvomex.UIControl.DataTemplates
{
    /// <summary>
    /// MainMobileHotspotUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class MainMobileHotspotUIControl : UserControl
    {
        public MainMobileHotspotUIControl()
        {
            InitializeComponent();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // This metric is logged on every click, even when the sender is not a Button or the
            // context is not a Network.
            MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_MainHotspot");

            Button buttonSender = sender as Button;
            if (buttonSender != null)
            {
                object objectContext = buttonSender.DataContext;
                if (objectContext != null)
                {

                    Network networkContext = objectContext as Network;
                    if (networkContext != null)
                    {
                        DiscoverViewModel disCoverViewModel = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                        if (networkContext.SourceNetwork.IsOpen)
                        {
                            if (disCoverViewModel.ConnectSoftAP.CanExecute(networkContext))
                            {
                                disCoverViewModel.ConnectSoftAP.Execute(networkContext);
                            }
                        }
                        else
                        {

                            InputPasswordWindow inputPswWindow = new InputPasswordWindow();
                            // The tips flag is cleared only for SSIDs beginning with "F". For
                            // other SSIDs it is not assigned here, so the window's own initial
                            // value applies.
                            if (networkContext.SourceNetwork.SSID.StartsWith("F"))
                            {
                                inputPswWindow.isAllPCHotspotPasswordTipsShow = false;
                            }
                            inputPswWindow.Owner = Application.Current.MainWindow;
                            inputPswWindow.DataContext = networkContext;
                            // The handler checks CanExecute again on the submitted object before
                            // executing it.
                            inputPswWindow.SubmitCompleted += (obj) =>
                            {
                                if (disCoverViewModel.ConnectSoftAP.CanExecute(obj))
                                {
                                    disCoverViewModel.ConnectSoftAP.Execute(obj);
                                }
                            };
                            inputPswWindow.ShowDialog();
                        }
                    }
                }
            }
        }


    }

}
