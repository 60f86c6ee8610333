/*
 * Code-behind for a dialog whose data context is a BuddyViewModel; once the window has loaded, it
 * runs that model's UpdateRecordsView command to fill the record view.
 */
using System.Windows;
using System.Windows.Controls;

using Norvomex.Foundation.Core;
using Norvomex.Resource.Controls;
using Norvomex.ViewModel;

namespace Norvomex.View
{
    public partial class BuddyListWindow : DialogWindow
    {

        public BuddyListWindow()
            : base()
        {
            InitializeComponent();
        }

        private BuddyViewModel _ViewModel
        {
            get
            {
                // The cast yields null when the data context is of another type.
                return base.DataContext as BuddyViewModel;
            }
        }

        private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _ViewModel.UpdateRecordsView.Execute(null);
            }
            catch { }
        }
    }
}
