namespace Norvomex.View
{
    using MetricsCollection = Norvomex.Foundation.Metrics.MetricsCollection;
    using System;
    using System.Windows;
    using System.Windows.Navigation;
    using NLog;
    using Norvomex.Foundation.Core;
    using Norvomex.Foundation.Metrics;
    using Norvomex.Foundation.WaitFile;
    using Norvomex.Helper;

    /// <summary>
    /// ConfrmRecordMetricsPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConfrmRecordMetricsPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// true if the page was opened from the main window and the next pages need to be navigated.
        /// </summary>
        private bool bStartFromMain;

        /// <summary>
        /// The navigation window hosting this page.
        /// </summary>
        private NavigationWindow parentWin;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfrmRecordMetricsPage" /> class.
        /// </summary>
        public ConfrmRecordMetricsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfrmRecordMetricsPage" /> class.
        /// </summary>
        /// <param name="startFromMain">true if the program is startup from main window and the pages needs to be navigated.</param>
        public ConfrmRecordMetricsPage(bool startFromMain)
        {
            this.InitializeComponent();
            this.bStartFromMain = startFromMain;
        }

        /// <summary>
        /// Handles the RequestNavigate event of the Hyperlink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs" /> instance containing the event data.</param>
        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link is handed to the shell; any failure is ignored and the event then stays
                // unhandled.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.OriginalString));
                e.Handled = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the Click event of the Accept control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            //send metrics
            if (!ConfigurationManager.CurrentConfiguration.IsCollectMetrics)
            {
                // Runs only while collection is off, so a repeated Accept does not resend the
                // launch and secure-mode events; the status change is reported before the flag is
                // saved.
                MetricsCollection.GetMetricsInstance().MetricStatusChange(true);
                ConfigurationManager.CurrentConfiguration.IsCollectMetrics = true;
                ConfigurationManager.Save();

                //send LaunchApp and SecureMode.
                MetricsCollection.GetMetricsInstance().LaunchApp();
                MetricsCollection.GetMetricsInstance().SecureModeSetting("Launching", ConfigurationManager.CurrentConfiguration.IsSecured ? "Secure" : "Easy");
            }

            if (this.bStartFromMain)
            {
                //navigate to next page.
                this.parentWin = this.Parent as NavigationWindow;
                // parentWin is kept in a field because parentWin_SizeChanged repositions the same
                // window later.
                NavigationService parent = this.parentWin.NavigationService;

                if (parent != null)
                {
                    this.parentWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The next page resizes the window; the handler recentres it on that change
                    // and then detaches.
                    this.parentWin.SizeChanged += new SizeChangedEventHandler(parentWin_SizeChanged);

                    // The guide is shown until IsGuide is set; after that the flow goes straight
                    // to WaitScanQR.
                    if (!ConfigurationManager.CurrentConfiguration.IsGuide)
                    {
                        parent.Navigate(new GuidePageWindow(true));
                    }
                    else
                    {
                        parent.Navigate(new WaitScanQR());
                    }

                }
            }
            else
            {
                var parentWin = this.Parent as NavigationWindow;
                // This path needs a host opened with ShowDialog, since WPF throws when
                // DialogResult is set on a non-modal window; setting it also closes the window.
                parentWin.DialogResult = true;
            }
        }

        /// <summary>
        /// Windows Size Change.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
        private void parentWin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Centres on the primary screen. Example: 1920 wide screen and 800 wide window give
            // Left 560; a window larger than the screen is clamped to 0 so its top-left stays
            // visible.
            double left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            double top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
            parentWin.WindowStartupLocation = WindowStartupLocation.Manual;
            parentWin.Top = top > 0 ? top : 0;
            parentWin.Left = left > 0 ? left : 0;
            // A new delegate for the same method and target removes the earlier subscription, so
            // this runs once per Accept.
            parentWin.SizeChanged -= new SizeChangedEventHandler(parentWin_SizeChanged);
        }

        /// <summary>
        /// Handles the Click event of the Decline control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Decline_Click(object sender, RoutedEventArgs e)
        {
            NavigationService parent = (this.Parent as NavigationWindow).NavigationService;

            if (parent != null)
            {
                // bStartFromMain is passed on so the re-confirm page continues the same flow.
                parent.Navigate(new RecomfirmRecordMetricsPage(this.bStartFromMain));
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching makes the channel post happen at most once per page instance, even if the
            // page is loaded again.
            this.Loaded -= Page_Loaded;
            // Posts only for this one install channel, matched case-insensitively, and only when
            // an internet connection is available.
            if(Norvomex.Foundation.Core.ConfigurationManager.CurrentConfiguration.Channel.ToLowerInvariant().Equals("ironsrc")
                && Norvomex.Helper.InternetConnctionHelper.IsInternetConnctionAvailable())
            {
                Foundation.Metrics.ChannelInstallCollection.PostData();
            }
        }
    }
}
