using System.Windows;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// Tells the user that this PC's wireless adapter cannot host a hotspot.
    /// </summary>
    public partial class SoftAPUnspportWindow : DialogWindow
    {
        public SoftAPUnspportWindow()
        {
            InitializeComponent();
            MessageText.Text = Resource.Text.ScanPC.Tips_hotspot_not_sup;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
