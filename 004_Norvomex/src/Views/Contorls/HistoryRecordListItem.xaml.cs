/*
 * A list row for one history record, taken from the control's DataContext. Double-clicking the row
 * or choosing the open menu entry calls the record's Open, passing true only for file records. The
 * operations button refreshes the context menu before showing it: entries are enabled, hidden or
 * disabled according to the record's item type, its share role and whether its item still exists
 * at its full path. Deletions go through the RemoveRecord command of the HistoryViewModel resolved
 * from the service locator, optionally after deleting the item itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Animation;

using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;

using Norvomex.Models;
using Norvomex.Utils;
using Norvomex.Share.Adapter;
using Norvomex.Assets.Strings;
using Norvomex.Assets.Images;
using Norvomex.ViewModels;
using Norvomex.Views.Windows;
using Norvomex.Helper;
using Norvomex.Helper.Converters;

namespace Norvomex.Views.Contorls
{
    using Resource = Norvomex.Assets.Strings.Resource;

    /// <summary>
    /// HistoryRecordListItem.xaml 的交互逻辑
    /// </summary>
    public partial class HistoryRecordListItem : UserControl
    {
        public HistoryRecordListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-read from DataContext on every access, so it always reflects the current binding; it
        /// is null when the DataContext is not a HistoryRecord.
        /// </summary>
        private HistoryRecord _Record
        {
            get
            {
                return DataContext as HistoryRecord;
            }
        }

        /// <summary>
        /// Resolved through the service locator on every access rather than cached, so each handler
        /// uses whatever instance the container returns at that moment.
        /// </summary>
        private HistoryViewModel _HistoryViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<HistoryViewModel>();
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // Unlike the Open menu handler, the string returned by Open is ignored here, so a
            // double-click never shows an error window.
            _Record.Open(_Record.ItemType == NorvoMexemType.File);
        }

        private void _OnItemOperateButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Button b = sender as Button;
                // Statuses are refreshed before IsOpen is set, so the menu appears already
                // matching the current record and file state.
                _UpdateContextMenuItemsStatus(b);
                b.ContextMenu.IsOpen = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Covers the menu being opened through the normal context-menu gesture rather than the
        /// click handler; a non-Button sender becomes null and the resulting exception is caught
        /// inside the update method.
        /// </summary>
        private void _OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                _UpdateContextMenuItemsStatus(sender as Button);
            }
            catch
            {

            }
        }

        private void _OnOpenMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string exceptionMessage = _Record.Open(_Record.ItemType == NorvoMexemType.File);
                // The message is shown only for file records; a non-empty message from a folder
                // record produces no window.
                if (!string.IsNullOrEmpty(exceptionMessage) && _Record.ItemType == NorvoMexemType.File)
                {
                    CustomInfoWindow.Show(exceptionMessage, Resource.AppTitle);
                }
            }
            catch
            {

            }
        }

        private void _OnOpenLocationMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing false opens the location instead of the item itself, matching the false
                // argument that double-click uses for non-file records.
                _Record.Open(false);
            }
            catch
            {

            }
        }

        private void _OnDeleteRecordMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _HistoryViewModel.RemoveRecord.Execute(_Record);
            }
            catch
            {

            }
        }

        private void _OnDeleteRecordAndItemMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The item is deleted before the record is removed; if Delete throws, the catch
                // skips RemoveRecord and the record stays in the list.
                _Record.Delete();
                _HistoryViewModel.RemoveRecord.Execute(_Record);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Enables and shows every item first, then disables or collapses those that do not apply,
        /// so each opening reflects the current record.
        /// </summary>
        private void _UpdateContextMenuItemsStatus(Button button)
        {
            try
            {
                // Existence is checked once before the loop and reused for every menu entry.
                bool itemExisity = TransferItemIconMultipleBindingConverter.IsItemExistent(_Record.ItemType, _Record.ItemFullPath);

                // Every entry in Items must be a MenuItem, because the foreach casts each one; any
                // other entry throws, and the catch ends the update at that point.
                foreach (MenuItem i in button.ContextMenu.Items)
                {
                    i.IsEnabled = true;
                    i.Visibility = Visibility.Visible;
                    switch (_Record.ItemType)
                    {
                    case NorvoMexemType.File:
                        // Entries are matched by comparing Header against the localized resource
                        // strings, so renaming a header or setting a non-string header stops that
                        // entry from matching.
                        if ((i.Header as string) == Resource.DeleteRecordAndFolder)
                        {
                            i.IsEnabled = false;
                            i.Visibility = Visibility.Collapsed;
                        }
                        // Example: a sender's file record hides both delete-with-item entries,
                        // leaving open, open location and delete record.
                        if (_Record.Role == ShareRole.Sender && (i.Header as string) == Resource.DeleteRecordAndFile)
                        {
                            i.IsEnabled = false;
                            i.Visibility = Visibility.Collapsed;
                        }

                        // A missing item disables the affected entries but leaves them visible,
                        // whereas type and role rules collapse them.
                        if (itemExisity == false)
                        {
                            if ((i.Header as string) == Resource.OpenLocation ||
                                (i.Header as string) == Resource.Open ||
                                (i.Header as string) == Resource.DeleteRecordAndFile)
                            {
                                i.IsEnabled = false;
                            }
                        }
                        break;
                    case NorvoMexemType.Folder:
                        // Folder records never show the file-delete or open-location entries.
                        // Example: a receiver's missing folder shows open and delete-with-folder
                        // disabled, while delete record stays enabled.
                        if ((i.Header as string) == Resource.DeleteRecordAndFile ||
                            (i.Header as string) == Resource.OpenLocation)
                        {
                            i.IsEnabled = false;
                            i.Visibility = Visibility.Collapsed;
                        }
                        if (_Record.Role == ShareRole.Sender && (i.Header as string) == Resource.DeleteRecordAndFolder)
                        {
                            i.IsEnabled = false;
                            i.Visibility = Visibility.Collapsed;
                        }

                        if (itemExisity == false)
                        {
                            if ((i.Header as string) == Resource.OpenLocation ||
                                (i.Header as string) == Resource.Open ||
                                (i.Header as string) == Resource.DeleteRecordAndFolder)
                            {
                                i.IsEnabled = false;
                            }
                        }
                        break;
                    }
                }
            }
            catch
            {

            }
        }
    }
}
