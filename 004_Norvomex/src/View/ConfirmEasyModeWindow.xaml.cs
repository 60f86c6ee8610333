using System.Windows;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// Asks a secured device whether to go on with a peer in easy (unencrypted) mode.
    /// </summary>
    public partial class ConfirmEasyModeWindow : DialogWindow
    {
        public ConfirmEasyModeWindow(string deviceName)
        {
            InitializeComponent();
            MessageText.Text = string.Format("{0} is in easy mode: files are not encrypted. Continue?", deviceName);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
