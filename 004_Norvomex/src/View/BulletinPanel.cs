/*
 * Code-behind for a panel and two item controls, each building its visuals through
 * InitializeComponent; both item controls toggle a content element on click, and the feature item
 * scrolls list selections into view.
 */
namespace Norvomex.View
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class BulletinPanel : UserControl
    {
        public BulletinPanel()
        {
            this.InitializeComponent();
        }
    }


    public partial class FeatureBulletinItem : UserControl
    {
        public FeatureBulletinItem()
        {
            this.InitializeComponent();
        }

        private void OnContentSwitcherClick(object sender, RoutedEventArgs e)
        {
            if (this.content != null)
            {
                // Only Visible becomes Collapsed, and any other state, Hidden included, becomes
                // Visible; Collapsed also frees the element's layout space.
                this.content.Visibility = (this.content.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox box = sender as ListBox;
            if (box != null)
            {
                // A sender that is not a ListBox is ignored; otherwise the new selection is
                // scrolled into view.
                box.ScrollIntoView(box.SelectedItem);
            }
        }
    }


    public partial class UrgentBulletinItem : UserControl
    {
        public UrgentBulletinItem()
        {
            this.InitializeComponent();
        }

        private void OnContentSwitcherClick(object sender, RoutedEventArgs e)
        {
            if (this.content != null)
            {
                // Toggles the same way as the feature item.
                this.content.Visibility = (this.content.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
