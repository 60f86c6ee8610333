using System;
using System.Windows;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// Asks whether to restart now after the UI language changed.
    /// </summary>
    public partial class ConfirmLanguageWindow : DialogWindow
    {
        /// <summary>
        /// Raised when the user chooses to restart now.
        /// </summary>
        public event Action Restart;

        public ConfirmLanguageWindow()
        {
            InitializeComponent();
        }

        private void Restart_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Restart?.Invoke();
        }

        private void Later_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
