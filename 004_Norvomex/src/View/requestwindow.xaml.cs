/*
 * Code-behind for three modal dialogs, each closed by setting DialogResult from its buttons. The
 * two request windows show the requesting device's name in MessageText and record each button
 * press under the same "PeerRequest-…" metric names. The receive-file window also keeps the
 * device, so that accepting with the checkbox ticked can save it as a buddy through the
 * BuddyViewModel taken from the service locator. The password window needs SetData before it is
 * shown, because SetData supplies the DataContext its password binding validates against.
 */
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Norvomex.Foundation.Metrics;
using Norvomex.Model;
using Norvomex.Resource.Controls;
using Norvomex.Resource.Text;
using Norvomex.ViewModel;
using DialogText = Norvomex.Resource.Text.Dialog;
namespace Norvomex.View
{
    /// <summary>
    /// 请求查看远程桌面弹窗
    /// </summary>
    public partial class RemoteViewRequestWindow : DialogWindow
    {
        /// <summary>
        /// 请求查看远程桌面弹窗
        /// </summary>
        public RemoteViewRequestWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 请求设备
        /// </summary>
        public Device RequestDevice
        {
            // The setter only formats the message; the device is not stored, and null leaves the
            // text as the XAML set it.
            set
            {
                if (value != null)
                {
                    MessageText.Text = string.Format(DialogText.RemoteRequestMessage, value.Name);
                }
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it. Closing counts as
            // a refusal, just like Reject, but it logs its own metric name.
            DialogResult = false;
            MetricsCollection.GetMetricsInstance().BtnClick("PeerRequest-ShutDown");
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            MetricsCollection.GetMetricsInstance().BtnClick("PeerRequest-Accept");
        }

        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            MetricsCollection.GetMetricsInstance().BtnClick("PeerRequest-Reject");
        }
    }
    /// <summary>
    /// 接收文件弹窗
    /// </summary>
    public partial class PeerRequestWindow : DialogWindow
    {
        /// <summary>
        /// This field backs RequestDevice. It stays null until a non-null device is assigned, and
        /// assigning null later does not clear it.
        /// </summary>
        public Device _device = null;
        /// <summary>
        /// 接收文件弹窗
        /// </summary>
        public PeerRequestWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// RequestDevice
        /// </summary>
        public Device RequestDevice
        {
            get { return _device; }
            set
            {
                if (value != null)
                {
                    MessageText.Text = string.Format(DialogText.PeerRequestMessage, value.Name);
                    _device = value;
                }
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            MetricsCollection.GetMetricsInstance().BtnClick("PeerRequest-ShutDown");
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so an unchecked box and an indeterminate one both skip saving
            // the buddy.
            if (checkboxAlwaysSure.IsChecked == true)
            {
                var buddyViewModel = ServiceLocator.Current.GetInstance<BuddyViewModel>();
                var buddyRecord = new BuddyRecord();
                // This branch requires that RequestDevice was set and has a SourceDevice, since
                // both are read here.
                buddyRecord.Name = RequestDevice.Name;
                buddyRecord.Avatar = RequestDevice.Avatar;
                buddyRecord.Id = RequestDevice.SourceDevice.ID;
                // The record, with the name, avatar and source device ID, goes to the view model's
                // AddRecord command before the dialog closes.
                buddyViewModel.AddRecord.Execute(buddyRecord);
            }
            DialogResult = true;
            MetricsCollection.GetMetricsInstance().BtnClick("PeerRequest-Accept");
        }

        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            MetricsCollection.GetMetricsInstance().BtnClick("PeerRequest-Reject");
        }
    }

    /// <summary>
    /// 设置密码弹窗
    /// </summary>
    public partial class SetPasswordWindow : DialogWindow
    {
        /// <summary>
        /// 设置密码弹窗
        /// </summary>
        public SetPasswordWindow()
        {
            InitializeComponent();
            // The caret starts in the password field as soon as the window is built.
            PasswordBox.Focus();
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="secureInfo">secureInfo</param>
        /// <param name="initiative">initiative</param>
        public void SetData(SecureInfo secureInfo, bool initiative)
        {
            DataContext = secureInfo;
            // For example, initiative true shows the set-password text and the level tips. False
            // names secureInfo.TargetDevice in the prompt and hides the tips, so the target device
            // must be present in that case.
            MessageText.Text = initiative ? DialogText.SetPasswrod : string.Format(DialogText.InputPassword, secureInfo.TargetDevice.Name);
            LevelTips.Visibility = initiative ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The password's validation rule runs on what the field holds now, typed into or not;
            // while it refuses the entry the dialog stays open.
            PasswordBox.GetBindingExpression(Norvomex.Resource.Controls.PasswordBox.PasswordProperty).UpdateSource();
            if (!System.Windows.Controls.Validation.GetHasError(PasswordBox))
            {
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes without pushing the field's value to the bound SecureInfo.
            DialogResult = false;
        }
    }
}
