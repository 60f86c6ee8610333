/*
 * Code-behind for one row of a transfer list, which reads its record from DataContext and routes
 * one command button and a context menu to it. A button click first refreshes which menu items are
 * shown and enabled. It then either opens the menu for a completed record or hands the record to
 * CancelCommand while the record is waiting or transferring. The menu items either call the item's
 * Open or pass the completed record to that same CancelCommand, so one bound command serves both
 * cancelling and deleting. Every handler swallows its exceptions and leaves the control as it was.
 */
using Norvomex.Share.Adapter;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Norvomex.Models;
using Norvomex.Helper.Converters;
using Norvomex.Services;
using Norvomex.Assets.Strings;
using Norvomex.Assets.Images;
using Norvomex.Helper.AppSystem;
using Norvomex.Helper.AppSystem.DataBase;
using Norvomex.Helper;
using Norvomex.Views.Windows;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// NorvomexRecordItem.xaml 的交互逻辑
    /// </summary>
    public partial class NorvomexRecordItem : UserControl
    {
        #region 命令依赖属性
        
        /// <summary>
        /// 取消（传输）的绑定命令依赖属性
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(NorvomexRecordItem), new PropertyMetadata(null));

        /// <summary>
        /// 获取或设置绑定命令对象
        /// </summary>
        public ICommand CancelCommand
        {
            // Null unless bound; the handlers test for null before executing, so an unbound
            // control does nothing on cancel or delete.
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        #endregion

        public NorvomexRecordItem()
        {
            InitializeComponent();
            Initialize();
        }

        private void CommandButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu state is rebuilt on each click because the record's state and the
                // result of the existence check can change between clicks.
                UpdateContextMenuStatus((ViewModel.States == TransferStatesType.Completed),
                        (ViewModel.NorvoMexem.Type == NorvoMexemType.File),
                        TransferItemIconMultipleBindingConverter.IsItemExistent(ViewModel.NorvoMexem.Type, ViewModel.NorvoMexem.Path));

                // Only completed records get a menu. For waiting or transferring records the
                // button acts as cancel, and any other state does nothing.
                if (ViewModel.States == TransferStatesType.Completed)
                {
                    CommandButtonMenu.IsOpen = true;
                }
                else if (ViewModel.States == TransferStatesType.Wait || ViewModel.States == TransferStatesType.Transfer)
                {
                    if (CancelCommand != null && ViewModel != null)
                    {
                        CancelCommand.Execute(ViewModel);
                    }
                }
            }
            catch
            {

            }
        }

        private void CommandButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // This is the same refresh as a click, so a right-click shows items that match the
                // current state. For records that are not completed, the menu is collapsed.
                UpdateContextMenuStatus((ViewModel.States == TransferStatesType.Completed),
                        (ViewModel.NorvoMexem.Type == NorvoMexemType.File),
                        TransferItemIconMultipleBindingConverter.IsItemExistent(ViewModel.NorvoMexem.Type, ViewModel.NorvoMexem.Path));

                if (ViewModel.States == TransferStatesType.Completed)
                {
                    CommandButtonMenu.IsOpen = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 打开当前传输项
        /// </summary>
        private void CommandButtonMenuOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open receives true for files. The returned string is shown in an info window
                // only for files, and a null or empty result shows nothing.
                string fileUrl = ViewModel.NorvoMexem.Open(ViewModel.NorvoMexem.Type == NorvoMexemType.File);
                if (!string.IsNullOrEmpty(fileUrl))
                {
                    if (ViewModel.NorvoMexem.Type == NorvoMexemType.File)
                    {
                        CustomInfoWindow.Show(fileUrl, Norvomex.Assets.Strings.Resource.AppTitle);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 删除当前传输项
        /// </summary>
        private void CommandButtonMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Delete acts only on completed records, so a running transfer is never cancelled
                // through this item.
                if (ViewModel.States != TransferStatesType.Completed)
                {
                    return;
                }

                if (CancelCommand != null && ViewModel != null)
                {
                    CancelCommand.Execute(ViewModel);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 定位当前传输项
        /// </summary>
        private void CommandButtonMenuOpenLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes false whatever the item's type, unlike the open item, which passes true
                // for files.
                ViewModel.NorvoMexem.Open(false);
            }
            catch
            {

            }
        }

        private void Initialize()
        {
        }

        #region 帮助方法

        /// <summary>
        /// When canBeVisible is false, only the whole menu is collapsed and the item settings are
        /// left as they were. The location item is shown only for files, and all three items are
        /// enabled only when the existence check passes. For example, a completed folder that fails
        /// the check shows open and delete disabled and no location item.
        /// </summary>
        private void UpdateContextMenuStatus(bool canBeVisible, bool isFile,bool isItemExistent)
        {
            try
            {
                if (canBeVisible)
                {
                    CommandButtonMenu.Visibility = Visibility.Visible;  //上下文菜单可见

                    CommandButtonMenuOpen.Visibility = Visibility.Visible;
                    CommandButtonMenuOpenLocation.Visibility = isFile ? Visibility.Visible : Visibility.Collapsed;
                    CommandButtonMenuDelete.Visibility = Visibility.Visible;

                    CommandButtonMenuOpen.IsEnabled = isItemExistent;
                    CommandButtonMenuOpenLocation.IsEnabled = isItemExistent;
                    CommandButtonMenuDelete.IsEnabled = isItemExistent;
                }
                else
                {
                    CommandButtonMenu.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {

            }
        }

        #endregion

        private NorvoMexemRecord ViewModel
        {
            get
            {
                // This is null when DataContext is not a NorvoMexemRecord; the handlers then end in
                // their empty catch and do nothing.
                return this.DataContext as NorvoMexemRecord;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // Only received and completed records open on double-click, and the base handler runs
            // first in every case.
            try
            {
                //接收的任务项已经成功的，双击打开
                if (ViewModel.IsReceive
                    && ViewModel.States == TransferStatesType.Completed)
                {
                    ViewModel.NorvoMexem.Open(ViewModel.NorvoMexem.Type == NorvoMexemType.File);
                }
            }
            catch
            {

            }
        }
    }
}
