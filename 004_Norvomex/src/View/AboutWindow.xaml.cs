/*
 * Backs the about dialog: on load it shows the application assembly's version, it opens clicked
 * links with the system's default handler, and its update button opens an update-check dialog
 * owned by the main window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    public partial class AboutWindow : DialogWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // ProcessStartInfo with a bare URI lets the shell choose the program; marking the
                // event handled keeps WPF from navigating the link itself.
                Process.Start(new ProcessStartInfo(e.Uri.OriginalString));
                e.Handled = true;
            }
            catch
            {

            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("http://www.fileshare.example"));
                e.Handled = true;
            }
            catch
            {

            }
        }

        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Version.ToString gives all four parts, e.g. 1.2.0.0.
            runVersion.Text = App.ResourceAssembly.GetName().Version.ToString();
            
        }

       

        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            Window CheckingWindow = new CheckUpdateWindow();
            CheckingWindow.Owner = Application.Current.MainWindow;
            // ShowDialog blocks here until the update window closes.
            CheckingWindow.ShowDialog();
        }
    }
}
