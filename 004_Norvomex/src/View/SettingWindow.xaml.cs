/*
 * Code-behind for the settings dialog. On Loaded it copies the current personal-network password
 * from the DiscoverViewModel into the SettingViewModel, syncs the default-password toggle,
 * preselects the language matching the saved culture string, and registers two messenger handlers;
 * Unloaded removes them. The window can be dragged from anywhere. Validation-error popups are
 * hidden while dragging and shown again, at the new position, on release. Close and Save set
 * DialogResult and log a metrics click.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.Foundation.Metrics;
using Norvomex.ViewModel;
using CommonServiceLocator;
using Norvomex.Resource.Controls;
using Norvomex.UIControl.UserControls.InvalidePasswordUICtrl;
using Norvomex.Model;
using System.Windows.Input;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using Norvomex.UIControl.UserControls.UserNameCautionUICtrl;
using Norvomex.UIControl.UserControls;
using Norvomex.Properties;

namespace Norvomex.View
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : DialogWindow
    {
        private IMessenger messenger;
        /// <summary>
        /// Set when a drag starts so that only the first move after release shows the hidden popups
        /// again.
        /// </summary>
        private bool isPress = false;

        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as a press on the
        /// title bar, which starts the system window move.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [DllImportAttribute("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        public SettingWindow()
        {
            InitializeComponent();

            // The same messenger instance is needed in Unloaded, because unregistering must target
            // the instance the handlers were registered on.
            messenger = ServiceLocator.Current.GetInstance<IMessenger>();

            this.Loaded += new RoutedEventHandler(SettingWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(SettingWindow_Unloaded);
        }
        
        private void SettingWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering on unload keeps the messenger from opening a folder dialog for a
            // closed window or updating its toggle.
            messenger.Unregister<bool>(this, "TempPasswordChanged", OnTempPasswordChanged);
            messenger.Unregister<NotificationMessageAction<string>>(this, "SetPathToken", OnFolderBrowserShow);
        }

        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as SettingViewModel;
            if (vm != null)
            {
                var discoverViewModel = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                vm.TempPassword = discoverViewModel.PersonalNetworkPWD;
                // The toggle reads as on whenever the password equals the default, even if the
                // user never pressed it.
                toggleBtnDefaultPassword.IsChecked = (vm.TempPassword == vm.DefaultHotspotPassword);

                // Takes the first entry whose LeftTag contains the saved culture string. If none
                // matches, the current selection is left unchanged.
                var language = vm.LanguageCollection.Where(item => item.LeftTag.Contains(Properties.Settings.Default.CultureInfoStr)).FirstOrDefault();
                if (language != null)
                {
                    vm.SelectedLanguageDisplayName = language.DisplayName;
                    vm.SelectedLanguageInfo = language;
                }
            }

            messenger.Register<bool>(this, "TempPasswordChanged", OnTempPasswordChanged);
            messenger.Register<NotificationMessageAction<string>>(this, "SetPathToken", OnFolderBrowserShow);
        }

        private void OnTempPasswordChanged(bool isChanged)
        {
            var vm = DataContext as SettingViewModel;
            // The bool payload is ignored. The toggle is recomputed from the view model's current
            // values each time the message arrives.
            toggleBtnDefaultPassword.IsChecked = (vm.TempPassword == vm.DefaultHotspotPassword);
        }

        private void OnFolderBrowserShow(NotificationMessageAction<string> message)
        {
            // Opens a WinForms folder picker starting at the path carried in the message. The
            // callback runs only on OK, so Cancel keeps the old path.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = message.Notification;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    message.Execute(fbd.SelectedPath);
                }
            }
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog. False reports a cancel
            // to the caller.
            this.DialogResult = false;
            MetricsCollection.GetMetricsInstance().BtnClick("Setting-ShutDown");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            MetricsCollection.GetMetricsInstance().BtnClick("Setting-Saved");
        }

        private void btnLanguage_Click(object sender, RoutedEventArgs e)
        {
            // p is the button's offset in the window. PointToScreen on the button maps that offset
            // from the button's own origin, so pp minus p is the button's top-left corner in
            // screen coordinates.
            Point p = btnLanguage.TranslatePoint(new Point(0, 0), this);
            Point pp = btnLanguage.PointToScreen(p);
            LanguageBox.ShowLanguageList(btnLanguage.ActualWidth, btnLanguage.ActualHeight, pp.X - p.X, pp.Y - p.Y);
        }
        
        private void DialogWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                isPress = true;
                // The popups sit at fixed screen coordinates and would not follow the window as it
                // moves, so they are hidden first.
                if (tbPasswordError.Visibility == Visibility.Visible)
                {
                    InvalidePasswordBox.HideInvalidePassword();
                }

                if (tbUserNameError.Visibility == Visibility.Visible)
                {
                    UserNameCautionBox.HideUserNameCaution();
                }

                IntPtr intPtr = new WindowInteropHelper(this).Handle;
                Point p = this.PointToScreen(System.Windows.Input.Mouse.GetPosition(this));
                // Convert.ToInt16 rounds and throws OverflowException beyond ±32767. The ushort
                // cast keeps a negative X from sign-extending into Y's word. For example, X=300
                // and Y=200 pack to 300 | (200<<16) = 13107500.
                short h1 = Convert.ToInt16(p.X);
                short h2 = Convert.ToInt16(p.Y);
                int ms = (ushort)h1 | (h2 << 16);
                // SendMessage does not return while Windows runs the move loop, so the next
                // MouseMove normally sees the button released.
                SendMessage(intPtr, WM_NCLBUTTONDOWN, HT_CAPTION, ms);
            }
            else
            {
                if(e.LeftButton == MouseButtonState.Released && isPress)
                {
                    isPress = false;
                    if (tbPasswordError.Visibility == Visibility.Visible)
                    {
                        // The popup's position is recomputed here, so it reappears beside the
                        // field at the window's new location.
                        ShowInvalidePassword();
                    }

                    if (tbUserNameError.Visibility == Visibility.Visible)
                    {
                        ShowUserNameCaution();
                    }
                }
            }
        }
        
        private void toggleBtnDefaultPassword_Click(object sender, RoutedEventArgs e)
        {
            var toggleBtn = sender as ToggleButton;
            if (toggleBtn != null)
            {
                var vm = this.DataContext as SettingViewModel;
                if (vm != null)
                {
                    var discoverViewModel = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                    // Checked switches to the default password. Unchecked restores the password
                    // taken from DiscoverViewModel.
                    vm.TempPassword = toggleBtn.IsChecked.Value ? vm.DefaultHotspotPassword : discoverViewModel.PersonalNetworkPWD;

                    // For passwords of seven characters or fewer, the view model is asked to raise
                    // its change notification explicitly.
                    if (PasswordBox.Password.Length <= 7)
                    {
                        vm.ManualNotifyTempPassword();
                    }

                    // The toggle is re-derived after the change. If the restored password equals
                    // the default, unchecking snaps back to checked.
                    toggleBtn.IsChecked = vm.TempPassword == vm.DefaultHotspotPassword;
                }
            }
        }

        private void PasswordBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // The error text's visibility serves as the validation state. Collapsed means the
            // error has cleared, so the typed text becomes the new password and the toggle is
            // resynced. Otherwise the popup is shown and the toggle is cleared.
            if (this.tbPasswordError.Visibility == Visibility.Collapsed)
            {
                InvalidePasswordBox.HideInvalidePassword();

                var vm = this.DataContext as SettingViewModel;
                vm.TempPassword = PasswordBox.Text;
                toggleBtnDefaultPassword.IsChecked = (vm.TempPassword == vm.DefaultHotspotPassword);
            }
            else
            {
                ShowInvalidePassword();
                toggleBtnDefaultPassword.IsChecked = false;
            }
        }

        private void DeviceName_Error(object sender, ValidationErrorEventArgs e)
        {
            if (this.tbUserNameError.Visibility == Visibility.Collapsed)
            {
                UserNameCautionBox.HideUserNameCaution();
            }
            else
            {
                ShowUserNameCaution();
            }
        }

        private void ShowInvalidePassword()
        {
            Point p = Mouse.GetPosition(PasswordBox);
            Point pp = PasswordBox.PointToScreen(p);

            // pp minus p is the box's screen origin. The popup goes 14 pixels left of the right
            // edge and 33 above the top. For example, an origin of (500,300) with width 200 gives
            // (686,267).
            InvalidePasswordBox.ShowInvalidePassword(pp.X - p.X + PasswordBox.ActualWidth - 14, pp.Y - p.Y - 33);
        }

        private void ShowUserNameCaution()
        {
            Point p = Mouse.GetPosition(DeviceName);
            Point pp = DeviceName.PointToScreen(p);

            // The same placement as the password popup, but 27 pixels above the name box.
            UserNameCautionBox.ShowUserNameCaution(pp.X - p.X + DeviceName.ActualWidth - 14, pp.Y - p.Y - 27);
        }

        protected override void OnWindowClosing(object sender, RoutedEventArgs e)
        {
            base.OnWindowClosing(sender, e);
            // The popups are separate from the dialog, so they are hidden here or they would stay
            // on screen after it closes.
            InvalidePasswordBox.HideInvalidePassword();
            UserNameCautionBox.HideUserNameCaution();
        }
    }
}
