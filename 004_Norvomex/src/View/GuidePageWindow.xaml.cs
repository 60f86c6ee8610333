/*
 * A guide page hosted in a NavigationWindow. Enter records in the saved configuration that the
 * guide has been seen. When opened from the main dialog, it then moves the host on to a WaitScanQR
 * page; otherwise it ends the host dialog with a true result. On that navigation, a one-shot
 * SizeChanged handler centres the host once against its new size.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Norvomex.Foundation.Core;
using Norvomex.Foundation.Metrics;
using Norvomex.ViewModel;

namespace Norvomex.View
{
    /// <summary>
    /// GuidePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuidePageWindow : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set only by the one-argument constructor; Enter_Click uses it to choose between
        /// navigating onward and ending the dialog.
        /// </summary>
        private bool bStartFromMain = false;  // 是否从Main dialog弹出
        private NavigationWindow parentWin;
        public GuidePageWindow()
        {
            InitializeComponent();
        }
        /// <param name="startFromMain">是否从Main Dialog弹出</param>
        public GuidePageWindow(bool startFromMain)
        {
            InitializeComponent();
            bStartFromMain = startFromMain;
            // Only this constructor records a metrics click for the page being shown.
            MetricsCollection.GetMetricsInstance().BtnClick("GuidePageWindow-Show");            
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            // Saves only when the flag actually changes, so later clicks write nothing.
            if (!ConfigurationManager.CurrentConfiguration.IsGuide)
            {
                ConfigurationManager.CurrentConfiguration.IsGuide = true;
                ConfigurationManager.Save();
            }
            if (bStartFromMain)
            {//FromMain
                parentWin = this.Parent as NavigationWindow;
                NavigationService navigationService = parentWin.NavigationService;
                if (navigationService != null)
                {
                    parentWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    parentWin.SizeChanged += parentWin_SizeChanged;
                    navigationService.Navigate(new WaitScanQR());
                }
            }
            else
            {
                (this.Parent as NavigationWindow).DialogResult = true;
            }
        }

        void parentWin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Centres on the primary screen from the new size, e.g. a 1920-wide screen and an
            // 800-wide window give left 560; negative results clamp to 0 so an oversized window
            // starts at the corner.
            double left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            double top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
            parentWin.WindowStartupLocation = WindowStartupLocation.Manual;
            parentWin.Top = (double)((top > 0) ? top : 0);
            parentWin.Left = (double)((left > 0) ? left : 0);
            // Detaching makes the centring happen once, so later resizes by the user don't move
            // the window.
            parentWin.SizeChanged -= parentWin_SizeChanged;
        }
        private void Skip_Click(object sender, RoutedEventArgs e)
        {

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
    }
}
