/*
 * Turns a WLAN connection result into user feedback: once loaded, the dialog listens for string
 * messages sent with the connected-network token. Each such message closes the dialog and shows a
 * notice containing the network name, and closing unregisters the listener.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using NLog;
using Norvomex.Model;
using Norvomex.Policy;
using Norvomex.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using Norvomex.Wlan.Module;


namespace Norvomex.View
{
    using Resource.Controls;
    using Resource.Text;

    /// <summary>
    /// ManageWlanWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ManageWlanWindow : DialogWindow  
    {
        public ManageWlanWindow()
        {
            InitializeComponent();
            // Unregistering on Closed stops the messenger from calling back into a closed window,
            // and it also runs when the handler itself closes the dialog.
            this.Closed += delegate
            {
                ServiceLocator.Current.GetInstance<IMessenger>().Unregister<string>(this);
            };
        }

        private void Onloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ServiceLocator.Current.GetInstance<IMessenger>().Register<string>(this, "ConnectedNetworkNameToken", delegate(string result)
                {
                    // The message may arrive off the UI thread, so window work is sent to the
                    // dispatcher.
                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(delegate
                    {
                        try
                        {
                            // The notice is owned by the main window, not this dialog, so it still
                            // shows after this dialog closes.
                            this.Close();
                            string content = string.Format(WlanConnection.ConnectedTips, result);
                            MessageWindow messageWindow = new MessageWindow(content, 10)
                            {
                                Owner = Application.Current.MainWindow,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            messageWindow.ShowDialog();
                        }
                        catch
                        {
                        }
                    }));
                });
            }
            catch
            {
            }
        }
    }
}
