/*
 * List control for history records, fed through a bindable CollectionViewSource; pressing Enter
 * opens the selected record.
 */
using Norvomex.Helper;
using Norvomex.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// Interaction logic for HistoryRecordList.xaml
    /// </summary>
    public partial class HistoryRecordList : UserControl
    {
        public HistoryRecordList()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The registered name matches the CLR wrapper's spelling, HistroyRecordsViewSource, and
        /// bindings must use it.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("HistroyRecordsViewSource", typeof(CollectionViewSource), typeof(HistoryRecordList));

        public CollectionViewSource HistroyRecordsViewSource
        {
            get { return (CollectionViewSource)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        private void records_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Unlike the transfer list, no direction or state check is made: any selected
                // HistoryRecord is opened, with a flag telling whether it is a file.
                if (e.Key == Key.Return)
                {
                    var record = (sender as ListBox).SelectedItem as HistoryRecord;
                    if (record != null)
                    {
                        record.Open(record.ItemType == Share.Adapter.NorvoMexemType.File);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
