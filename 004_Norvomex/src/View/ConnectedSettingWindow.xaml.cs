/*
 * Settings dialog that reloads its SettingViewModel on load and registers with the messenger for
 * folder-picker requests sent under the "SetPathToken" token. A request carries a starting path
 * and a callback; the window shows a folder browser and passes the chosen path back through that
 * callback. The registration is removed on unload, and Save sets DialogResult to true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Norvomex.Resource.Controls;
using Norvomex.Resource.Text;
using Microsoft.Win32;

namespace Norvomex.View
{
    /// <summary>
    /// ConnectedSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectedSettingWindow : DialogWindow
    {
        IMessenger messenger;

        public ConnectedSettingWindow()
        {
            InitializeComponent();

            // The messenger is resolved once and used for both Register and Unregister, so both
            // calls act on the same instance.
            messenger = ServiceLocator.Current.GetInstance<IMessenger>();

            Loaded += SettingWindow_Loaded;
            Unloaded += SettingWindow_Unloaded;
        }

        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            messenger.Register<NotificationMessageAction<string>>(this, "SetPathToken", OnFolderBrowserShow);
            // Save stores every setting, so it starts from the current ones.
            var vm = DataContext as ViewModel.SettingViewModel;
            // If DataContext is not a SettingViewModel, the load steps are skipped.
            if (vm != null)
            {
                vm.Load.Execute(null);
                // The password is copied from the DiscoverViewModel's PersonalNetworkPWD.
                vm.TempPassword = ServiceLocator.Current.GetInstance<ViewModel.DiscoverViewModel>().PersonalNetworkPWD;
                // Picks the language whose LeftTag equals the saved culture string; with no match,
                // the current selection is kept.
                vm.SelectedLanguageInfo = vm.LanguageCollection.FirstOrDefault(
                    item => item.LeftTag == Properties.Settings.Default.CultureInfoStr) ?? vm.SelectedLanguageInfo;
            }
        }

        private void SettingWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            messenger.Unregister<NotificationMessageAction<string>>(this, "SetPathToken", OnFolderBrowserShow);
        }

        private void OnFolderBrowserShow(NotificationMessageAction<string> message)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = message.Notification;
                // On cancel nothing changes: the buttons stay as they are and the callback is not
                // run.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    BorwseButton.Visibility = Visibility.Hidden;
                    SaveButton.Visibility = Visibility.Visible;
                    // The selected path goes back to the sender through the action carried in the
                    // message.
                    message.Execute(dialog.SelectedPath);
                }
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller.
            this.DialogResult = true;
        }
    }
}
