/*
 * Code-behind for an item control whose click handler shows or hides its content element.
 */
namespace Norvomex.View
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class NormalBulletinItem : UserControl
    {
        public NormalBulletinItem()
        {
            this.InitializeComponent();
        }

        private void OnContentSwitcherClick(object sender, RoutedEventArgs e)
        {
            if (this.content != null)
            {
                // Visible turns Collapsed; Hidden or Collapsed turns Visible.
                this.content.Visibility = (this.content.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
