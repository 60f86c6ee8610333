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

        //When user clicked Save; the button runs the bound save command right after this handler
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
