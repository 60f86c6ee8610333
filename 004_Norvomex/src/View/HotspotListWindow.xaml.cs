using System.Windows;
using Norvomex.Resource.Controls;
using Norvomex.ViewModel;

namespace Norvomex.View
{
    /// <summary>
    /// All PCs and PC hotspots found (the radar's "More" tile), or all phone hotspots.
    /// </summary>
    public partial class HotspotListWindow : DialogWindow
    {
        /// <summary>
        /// True lists the PCs and PC hotspots; false the phone hotspots.
        /// </summary>
        public bool isAllPCShow = true;

        public HotspotListWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as DiscoverViewModel;
            if (vm != null)
            {
                list.ItemsSource = isAllPCShow ? (System.Collections.IEnumerable)vm.AllPCNetworks : vm.MobileNetworks;
            }
        }
    }
}
