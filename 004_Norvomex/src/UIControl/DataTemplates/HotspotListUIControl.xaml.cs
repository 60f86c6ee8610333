/*
 * Handles a click on a button in the hotspot list template and acts on the item bound to that
 * button. It first closes an open HotspotListWindow owned by the main window, then branches on the
 * button's DataContext. A Device goes to ShareViewModel's Connect command and is followed by a
 * null message on the "AutoConnectPreviousToken" token. A Network goes to DiscoverViewModel's
 * ConnectSoftAP command. Open networks connect at once, and other networks connect only after a
 * modal password window raises SubmitCompleted.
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
    /// HotspotListUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class HotspotListUIControl : UserControl
    {
        public HotspotListUIControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing happens unless the sender is a Button with a non-null DataContext, and the
        /// connect paths run only when that context is a Device or a Network.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            if (buttonSender != null)
            {
                object objectContext = buttonSender.DataContext;
                if (objectContext != null)
                {
                    // The list window is closed before the context type is checked, so it closes
                    // even when the context is neither a Device nor a Network. The exact type
                    // comparison skips subclasses, and the break stops after the first match.
                    foreach (Window ownedWindow in Application.Current.MainWindow.OwnedWindows)
                    {

                        Window tempWindow = (ownedWindow as Window);
                        if ((tempWindow != null) && (tempWindow.GetType() == typeof(HotspotListWindow)))
                        {
                            tempWindow.Close();
                            break;
                        }
                    }

                    Device deviceContext = objectContext as Model.Device;
                    if (deviceContext != null)
                    {
                        var next = ServiceLocator.Current.GetInstance<ShareViewModel>();
                        // Execute and the follow-up message both depend on this check, so a
                        // refused command leaves the connection untouched and sends nothing.
                        if (next.Connect.CanExecute(deviceContext))
                        {
                            next.Connect.Execute(deviceContext);
                            // The message is sent only after Execute returns. Its payload is null,
                            // so recipients act on the token alone.
                            ServiceLocator.Current.GetInstance<IMessenger>().Send<object>(null, "AutoConnectPreviousToken");
                        }
                    }
                    else
                    {
                        Network networkContext = objectContext as Network;
                        if (networkContext != null)
                        {
                            // The metrics click is recorded only for MacOS source devices, and the
                            // connection steps below run for every device type.
                            if (networkContext.SourceNetwork.DeviceType == Norvomex.Foundation.Core.CoreDeviceType.MacOS)
                            {
                                MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_ListHotspot");
                            }
                            DiscoverViewModel disCoverViewModel =ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                            // Open networks skip the password prompt entirely.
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
                                // SSIDs beginning with "F" hide the password tips, and every other
                                // SSID shows them.
                                if (networkContext.SourceNetwork.SSID.StartsWith("F"))
                                {
                                    inputPswWindow.isAllPCHotspotPasswordTipsShow = false;
                                }
                                else {
                                    inputPswWindow.isAllPCHotspotPasswordTipsShow = true;
                                }
                                inputPswWindow.Owner = Application.Current.MainWindow;
                                inputPswWindow.DataContext = networkContext;
                                // The handler connects with the object the window submits rather
                                // than networkContext, and it checks CanExecute again on that
                                // object.
                                inputPswWindow.SubmitCompleted += (obj) =>
                                {
                                    if (disCoverViewModel.ConnectSoftAP.CanExecute(obj))
                                    {
                                        disCoverViewModel.ConnectSoftAP.Execute(obj);
                                    }
                                };
                                // ShowDialog blocks until the window closes, and the owner setting
                                // keeps the window over the main window.
                                inputPswWindow.ShowDialog();
                            }
                        }
                    }
                }
            }
        }
    }

}
