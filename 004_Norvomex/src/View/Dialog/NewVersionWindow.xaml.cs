using System;
using System.Windows;
using Norvomex.Resource.Controls;

namespace Norvomex.View.Dialog
{
    /// <summary>
    /// Offers the downloaded update package for installation.
    /// </summary>
    public partial class NewVersionWindow : DialogWindow
    {
        public Version newVersion;

        /// <summary>
        /// A forced update cannot be put off.
        /// </summary>
        public bool isForcedUpdate;

        /// <summary>
        /// Raised when the user chooses to install.
        /// </summary>
        public event Action InstallPackage;

        public NewVersionWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbVersion.Text = string.Format(Resource.Text.ScanPC.Can_Update, newVersion);
            btnLater.Visibility = isForcedUpdate ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            InstallPackage?.Invoke();
        }
    }
}
