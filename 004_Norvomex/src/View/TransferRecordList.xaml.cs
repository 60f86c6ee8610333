using System.Windows;
using System.Windows.Controls;
using Norvomex.Extensions;
using Norvomex.Model;

namespace Norvomex.View
{
    /// <summary>
    /// The records panel of a session page: the files sent and received, grouped per batch.
    /// </summary>
    public partial class TransferRecordList : UserControl
    {
        public TransferRecordList()
        {
            InitializeComponent();
        }

        private static ItemInfo ItemOf(object sender)
        {
            return (sender as FrameworkElement)?.DataContext as ItemInfo;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            ItemOf(sender)?.Open();
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            ItemOf(sender)?.OpenFolder();
        }

        private void DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            ItemOf(sender)?.Delete();
        }
    }
}
