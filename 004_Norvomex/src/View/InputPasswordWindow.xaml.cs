using System;
using System.Windows;
using Norvomex.Model;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// Asks for the password of a secured hotspot. The DataContext is the Network to join.
    /// </summary>
    public partial class InputPasswordWindow : DialogWindow
    {
        /// <summary>
        /// Whether the tip about where a PC hotspot's password is found is shown.
        /// </summary>
        public bool isAllPCHotspotPasswordTipsShow = true;

        /// <summary>
        /// Raised with the network, its Password set, when the user submits.
        /// </summary>
        public event Action<Network> SubmitCompleted;

        public InputPasswordWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbTips.Visibility = isAllPCHotspotPasswordTipsShow ? Visibility.Visible : Visibility.Collapsed;
            PasswordBox.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var network = DataContext as Network;
            if (network == null || string.IsNullOrEmpty(PasswordBox.Password))
                return;
            network.Password = PasswordBox.Password;
            DialogResult = true;
            SubmitCompleted?.Invoke(network);
        }
    }
}
