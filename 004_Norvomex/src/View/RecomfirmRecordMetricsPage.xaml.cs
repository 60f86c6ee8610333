/*
 * A consent page for metrics collection, hosted in a NavigationWindow. Accept and Decline switch
 * collection on or off; each tells MetricsCollection and saves the configuration only when the
 * stored flag changes. When opened from the main dialog, accepting navigates to the guide page if
 * it hasn't been seen yet, or else to WaitScanQR, while declining shuts the application down.
 * Otherwise, each button just sets the host dialog's result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Metrics;
using System.Diagnostics;
namespace Norvomex.View
{
    /// <summary>
    /// RecomfirmRecordMetricsPage.xaml 的交互逻辑
    /// </summary>
    public partial class RecomfirmRecordMetricsPage : Page
    {
        private NavigationWindow parentWin;
        /// <summary>
        /// Set by the one-argument constructor; decides whether the buttons navigate or shut down,
        /// or only end the host dialog.
        /// </summary>
        private bool bStartFromMain = false;  // 是否从Main dialog弹出
        public RecomfirmRecordMetricsPage()
        {
            InitializeComponent();
        }

        public RecomfirmRecordMetricsPage(bool startFromMain)
        {
            InitializeComponent();
            bStartFromMain = startFromMain;
        }
        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.OriginalString));
                e.Handled = true;
            }
            catch
            {

            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationManager.CurrentConfiguration.IsCollectMetrics)
            {
                // Runs only on a false-to-true change, so accepting again sends no second status
                // change.
                MetricsCollection.GetMetricsInstance().MetricStatusChange(true);
                ConfigurationManager.CurrentConfiguration.IsCollectMetrics = true;
                ConfigurationManager.Save();
            }
            if (bStartFromMain)
            {
                parentWin = this.Parent as NavigationWindow;
                NavigationService navigationService = parentWin.NavigationService;
                if (navigationService != null)
                {
                    parentWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Same one-shot centring as on the guide page: the handler places the window
                    // for its first new size after navigation, then detaches.
                    parentWin.SizeChanged += parentWin_SizeChanged;
                    // Passing true makes the guide page continue on to WaitScanQR itself instead
                    // of closing the dialog.
                    if (!ConfigurationManager.CurrentConfiguration.IsGuide)
                        navigationService.Navigate(new GuidePageWindow(true));
                    else
                        navigationService.Navigate(new WaitScanQR());

                }
            }
            else
            {
                // This local hides the field; setting DialogResult ends the host's ShowDialog call
                // with true.
                NavigationWindow parentWin = this.Parent as NavigationWindow;
                parentWin.DialogResult = true;
            }
        }

        void parentWin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            double top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
            parentWin.WindowStartupLocation = WindowStartupLocation.Manual;
            parentWin.Top = (double)((top > 0) ? top : 0);
            parentWin.Left = (double)((left > 0) ? left : 0);
            parentWin.SizeChanged -= parentWin_SizeChanged;
        }

        private void Decline_Click(object sender, RoutedEventArgs e)
        {

            if (ConfigurationManager.CurrentConfiguration.IsCollectMetrics)
            {
                MetricsCollection.GetMetricsInstance().MetricStatusChange(false);
                ConfigurationManager.CurrentConfiguration.IsCollectMetrics = false;
                ConfigurationManager.Save();
            }
            if (bStartFromMain)
            {
                // Declining when started from the main dialog ends the whole application rather
                // than returning to it.
                Application.Current.Shutdown();
            }
            else
            {
                NavigationWindow parentWin = this.Parent as NavigationWindow;
                parentWin.DialogResult = false;
            }
        }
    }
}
