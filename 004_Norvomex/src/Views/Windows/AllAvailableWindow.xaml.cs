using System.Windows;
using Norvomex.ViewModels;

namespace Norvomex.Views.Windows
{
    /// <summary>
    /// Lists every device the sender has found; the chosen one becomes the connection target and
    /// the sender connects to it.
    /// </summary>
    public partial class AllAvailableWindow
    {
        public AllAvailableWindow()
        {
            InitializeComponent();
            DataContext = new ViewModelLocator().SenderViewModel;
        }

        //When user clicked OK or double-clicked a device
        private void OnConnectButtonClick(object sender, RoutedEventArgs e)
        {
            if (devices.SelectedItem == null)
            {
                return;
            }

            ((SenderViewModel)DataContext).Connect.Execute(null);
            DialogResult = true;
        }
    }
}
