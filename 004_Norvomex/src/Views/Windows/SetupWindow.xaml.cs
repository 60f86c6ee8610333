using System.Windows;
using Norvomex.ViewModels;

namespace Norvomex.Views.Windows
{
    /// <summary>
    /// Changes the user's name and avatar through the SetupViewModel.
    /// </summary>
    public partial class SetupWindow
    {
        public SetupWindow()
        {
            InitializeComponent();
            DataContext = new ViewModelLocator().SetupViewModel;
        }

        //When user clicked Save; the command has already saved the changes
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
