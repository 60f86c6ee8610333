/*
 * Hosts a confirmation page in a navigation window and uses the secondConfirm flag to choose
 * between two pages; the parameterless constructor always uses ConfrmRecordMetricsPage. Refresh,
 * back and forward navigations are cancelled. On load, the window is centred on the primary screen
 * using a fixed 540 by 445 size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Interop;

namespace Norvomex.View
{
    /// <summary>
    /// ConfrmRecordMetricWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfrmRecordMetricWindow : NavigationWindow
    {
        public ConfrmRecordMetricWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Window_Loaded);

            Navigating += Window_Navigating;

            this.Content = new ConfrmRecordMetricsPage();
        }

        public ConfrmRecordMetricWindow(bool secondConfirm)
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Window_Loaded);

            Navigating += Window_Navigating;

            if (secondConfirm)
                this.Content = new RecomfirmRecordMetricsPage();
            else
                this.Content = new ConfrmRecordMetricsPage();
        }

        private void Window_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Only these three modes are cancelled, so navigations of any other mode still go
            // ahead.
            if (e.NavigationMode == NavigationMode.Refresh
                || e.NavigationMode == NavigationMode.Back
                || e.NavigationMode == NavigationMode.Forward)
            {
                e.Cancel = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;

            double screenHeight = SystemParameters.PrimaryScreenHeight;

            double windowWidth = 540;

            double windowHeight = 445;

            // On a 1920 by 1080 screen, top is (1080 - 445) / 2 = 317.5 and left is (1920 - 540) /
            // 2 = 690; a negative result on a smaller screen is clamped to 0 below.
            double top = (screenHeight - windowHeight) / 2;

            double left = (screenWidth - windowWidth) / 2;

            // Manual placement makes the Top and Left values set next decide the position.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;

            this.Top = top > 0 ? top : 0;

            this.Left = left > 0 ? left : 0;
        }
    }
}
