using Norvomex.ViewModels;

namespace Norvomex.Views.Windows
{
    /// <summary>
    /// Shows the transfer history kept by the HistoryViewModel.
    /// </summary>
    public partial class HistoryWindow
    {
        public HistoryWindow()
        {
            InitializeComponent();
            DataContext = new ViewModelLocator().HistoryViewModel;
        }
    }
}
