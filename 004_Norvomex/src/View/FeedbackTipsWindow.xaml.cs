/*
 * Window that shows a success or failure panel and closes itself two seconds after loading. After
 * a success it also sends a string message under "Feedback_Close_Token", which FeedbackWindow
 * listens for so that it closes too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Norvomex.View
{
    /// <summary>
    /// FeedbackTipsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackTipsWindow : Window
    {
        private bool feedBackResult;
        private DispatcherTimer timer;
        public FeedbackTipsWindow(bool result = true)
        {
            feedBackResult = result;
            InitializeComponent();
            if (result)
                successStackPanel.Visibility = Visibility.Visible;
            else
                failStackPanel.Visibility = Visibility.Visible;

            this.Loaded += FeedbackTipsWindow_Loaded;
        }

        void FeedbackTipsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A new timer is created on each Loaded and ticks every two seconds.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer is detached and dropped on the first tick, so it does not tick again.
            if (null != timer)
            {
                timer.Tick -= Timer_Tick;
                timer.Stop();
                timer = null;
            }
            this.Close();

            if (feedBackResult)
            {
                // The message is sent only after a success, so a failure leaves the feedback form
                // open.
                Messenger.Default.Send<string>("", "Feedback_Close_Token");
            }
        }
    }
}
