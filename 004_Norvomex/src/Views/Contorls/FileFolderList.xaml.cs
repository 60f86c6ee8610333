/*
 * List control for transfer items, fed through a bindable CollectionViewSource. It keeps the
 * selected entry scrolled into view. Pressing Enter opens an item only when it was received and
 * has completed.
 */
using Norvomex.Helper;
using Norvomex.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// Interaction logic for FileFolderList.xaml
    /// </summary>
    public partial class FileFolderList : UserControl
    {
        public FileFolderList()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Bindings use the registered name "NorvoMexemsViewSource", not the field name, and it
        /// must keep matching the CLR wrapper below.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("NorvoMexemsViewSource", typeof(CollectionViewSource), typeof(FileFolderList));

        public CollectionViewSource NorvoMexemsViewSource
        {
            get { return (CollectionViewSource)this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Runs on each selection change so that a selection made in code or by keyboard stays
        /// visible.
        /// </summary>
        private void listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            listbox.ScrollIntoView(listbox.SelectedItem);
        }

        private void listbox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return is handled. The item must be a received NorvoMexemRecord in the
                // Completed state, and Open is told whether the item is a file. Errors from Open
                // are swallowed.
                if (e.Key == Key.Return)
                {
                    var record = (sender as ListBox).SelectedItem as NorvoMexemRecord;
                    if (record != null && record.IsReceive && record.States == TransferStatesType.Completed)
                    {
                        record.NorvoMexem.Open(
                            record.NorvoMexem.Type == Share.Adapter.NorvoMexemType.File);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
