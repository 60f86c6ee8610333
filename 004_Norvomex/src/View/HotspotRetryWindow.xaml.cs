using System;
using System.ComponentModel;
using System.Windows;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// Offered when connecting times out: retry, or go back.
    /// </summary>
    public partial class HotspotRetryWindow : DialogWindow
    {
        private bool retry;

        /// <summary>
        /// Raised when the user chooses to retry.
        /// </summary>
        public event Action Retry;

        /// <summary>
        /// Raised when the window closes any other way than by Retry.
        /// </summary>
        public event Action WindowClosing;

        public HotspotRetryWindow()
        {
            InitializeComponent();
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            retry = true;
            Retry?.Invoke();
            Close();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!retry)
            {
                WindowClosing?.Invoke();
            }
        }
    }
}
