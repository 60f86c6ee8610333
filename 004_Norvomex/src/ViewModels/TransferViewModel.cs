/*
 * Tracks the items of one share session for the transfer screen. Records live in ItemsCollection,
 * which ItemsViewSource wraps for the UI. The share layer's events arrive through the public
 * Update and On methods. UpdateItemSendRecordUniqueId first matches records by Path and assigns
 * their UniqueId, and every later event uses that id to find the record, update its state and
 * progress, and then recompute the overall Status. Completed items are written to the shared
 * HistoryViewModel. Finishes, errors, cancellations and lack of space are all reported to
 * MetricsCollection, measured from a startTime that the first status event for each item stamps.
 * The bNewNorvoMexemStart flag ties these together: each finish, error, cancel or not-enough-space
 * event sets it, so the next status event restarts the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CommonServiceLocator;
using Norvomex.Updater.ViewModels;

using Norvomex.Common.Log;
using Norvomex.Common.Type;
using Norvomex.Helper;
using Norvomex.Models;
using Norvomex.Models.Utility;
using Norvomex.Share.Adapter;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Ioc;
using System.Threading;
using System.Windows.Data;

namespace Norvomex.ViewModels
{
    /// <summary>
    /// Keeps one NorvoMexemRecord per shared item in ItemsCollection. Later status events find their
    /// record by UniqueId, taking the last match.
    /// </summary>
    public class TransferViewModel : NorvomexViewModelBase
    {
        #region Constructors
        public TransferViewModel()
        {
            this._Initialize();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears this view model's own state first, then runs the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            this._Cleanup();

            base.Cleanup();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Starts as Preparing at construction and after ResetStatusAndData. Only
        /// _UpdateWholeTransferStatus moves it on, to TransferFinished or TransferFailed.
        /// </summary>
        public TransferStatus Status
        {
            get
            {
                return this._status;
            }
            set
            {
                if (this.Set<TransferStatus>(ref this._status, value))
                {
                    this.CustomRaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// _Initialize sets this same instance as ItemsViewSource.Source. Assigning a different
        /// collection here later would not change what the view source shows.
        /// </summary>
        public ObservableCollection<NorvoMexemRecord> ItemsCollection { get; set; }

        public CollectionViewSource ItemsViewSource { get; set; }

        /// <summary>
        /// Never created in this class. ResetStatusAndData and _Cleanup skip clearing it when it is
        /// null.
        /// </summary>
        public IList<NorvoMexemInformation> TransferringItems { get; set; }

        public HistoryViewModel HistoryViewModel
        {
            get
            {
                return this._histroyViewModel;
            }
            set
            {
                this._histroyViewModel = value;
            }
        }

        /// <summary>
        /// Raised with null event args when a cancel in the Pending or Preparing state leaves
        /// ItemsCollection empty.
        /// </summary>
        public event EventHandler CancelTransfer;

        /// <summary>
        /// What a cancel does depends on Status. In Pending and Preparing the record is simply
        /// dropped from the list. In any other status a completed item has its file deleted, and an
        /// unfinished one is cancelled through the share layer.
        /// </summary>
        public RelayCommand<NorvoMexemRecord> CancelTransferringItem
        {
            get
            {
                return this._cancelTransferringItem ??
                   (this._cancelTransferringItem = new RelayCommand<NorvoMexemRecord>(item =>
                   {
                       try
                       {
                           Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                           if (this.Status == TransferStatus.Pending)
                           {
                               if (item != null)
                               {
                                   this.ItemsCollection.Remove(item);
                               }

                               // The pending list is matched by Path, not UniqueId. Only the last
                               // entry with that path is removed, so if the same path was queued
                               // twice, one entry remains.
                               var transferringItem = this.TransferringItems.LastOrDefault(share => share.Path == item.NorvoMexem.Path);

                               if (transferringItem != null)
                               {
                                   this.TransferringItems.Remove(transferringItem);
                               }

                               if (this.ItemsCollection.Count <= 0)
                               {
                                   if (this.CancelTransfer != null)
                                   {
                                       this.CancelTransfer(this, null);
                                   }
                               }
                           }
                           else if (this.Status == TransferStatus.Preparing)
                           {
                               // In Preparing only the visible record is removed, and
                               // TransferringItems is left untouched.
                               if (item != null)
                               {
                                   this.ItemsCollection.Remove(item);
                               }

                               if (this.ItemsCollection.Count <= 0)
                               {
                                   if (this.CancelTransfer != null)
                                   {
                                       this.CancelTransfer(this, null);
                                   }
                               }
                           }
                           else
                           {
                               // A completed item is deleted and marked CompletedButDelete, so a
                               // second cancel on it does nothing. Any other state except
                               // CompletedButDelete is cancelled in the share layer. The record's
                               // state is not changed here; OnTransferCancelled sets Cancel when
                               // that event arrives.
                               if (item.States == TransferStatesType.Completed)
                               {
                                   item.NorvoMexem.Delete();

                                   item.States = TransferStatesType.CompletedButDelete;
                               }
                               else if (item.States != TransferStatesType.CompletedButDelete)
                               {
                                   // The first argument is true when this side sends the item,
                                   // that is, when IsReceive is false.
                                   this._Share.CancelFile(item.IsReceive == false, new NorvoMexemInformation[] { item.NorvoMexem });
                               }
                           }
                           
                           Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                       }
                       catch (Exception ex)
                       {
                           Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
                       }
                   }));

            }
        }

        public void CancelAllOngoingItems()
        {
            // Iterates a ToList copy because the command removes items from ItemsCollection while
            // Status is Pending or Preparing. Completed items are skipped, so finished files are
            // not deleted. Items in CompletedButDelete, Error or Cancel state are still passed to
            // the command.
            foreach (var item in this.ItemsCollection.ToList())
            {
                if (item.States != TransferStatesType.Completed)
                {
                    this.CancelTransferringItem.Execute(item);
                }
            }
        }

        /// <summary>
        /// Returns to Preparing with empty lists. HistoryViewModel, bNewNorvoMexemStart and
        /// startTime are left as they are.
        /// </summary>
        public void ResetStatusAndData()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.Status = TransferStatus.Preparing;
                this.ItemsCollection.Clear();
                if (this.TransferringItems != null) 
                {
                    this.TransferringItems.Clear(); 
                }

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Copies each UniqueId from the list event onto the last record with the same Path, so
        /// later events keyed by UniqueId can find that record. Only file records on the sending
        /// side also take their size from the event; folders and received items keep their size.
        /// </summary>
        public void UpdateItemSendRecordUniqueId(ITransfersStatusChangedEventArgs args)
        {
            var eventArgs = args as ShareListTransfersStatusChangedEventArgs;
            foreach (var it in eventArgs.NorvoMexems)
            {
                var itemRecord = this.ItemsCollection.LastOrDefault(item => item.NorvoMexem.Path == it.Path);
                if (itemRecord != null)
                {
                    itemRecord.NorvoMexem.UniqueId = it.UniqueId;
                    if (itemRecord.NorvoMexem.Type == NorvoMexemType.File && !itemRecord.IsReceive)
                    {
                        itemRecord.UpdateSize(it.Size);
                    }
                }
            }
        }

        /// <summary>
        /// Handles one progress or finished event for a single item. The device and avatar
        /// arguments are used only to build the history entry written when the item completes.
        /// </summary>
        public void UpdateItemRecord(ITransfersStatusChangedEventArgs args, bool isSender, 
            AvatarType localDeviceAvatar, string localDeviceName, AvatarType peerDeviceAvatar, string peerDeviceName)
        {
            try
            {
                var eventArgs = args as ShareDataTransfersStatusChangedEventArgs;
                
                var itemRecord = this.ItemsCollection.LastOrDefault(item => item.NorvoMexem.UniqueId == eventArgs.UniqueId);

                // The first event after construction, or after the previous item finished, failed
                // or was cancelled, stamps startTime for metrics. It also makes this record
                // current in the view. MoveCurrentTo is dispatched to the UI thread because a WPF
                // collection view belongs to the thread that created it.
                if (bNewNorvoMexemStart)
                {
                    startTime = DateTime.Now;
                    bNewNorvoMexemStart = false;

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                       this.ItemsViewSource.View.MoveCurrentTo(itemRecord);
                    });
                }

                if (itemRecord != null)
                {
                    if (eventArgs.IsFinished)
                    {
                        // A record already in Error still triggers the status update, metrics and
                        // flag reset below, but it gets no Completed state and no history entry.
                        if (itemRecord.States != TransferStatesType.Error)
                        {
                            itemRecord.DeviceName = eventArgs.DeviceName;
                            itemRecord.States = TransferStatesType.Completed;
                            // TransmissionSize is a percentage, so 100 means fully transferred.
                            itemRecord.TransmissionSize = 100;
                            // On the receiving side the record path is replaced by the event's
                            // FileName before UpdateIcon runs. History is written afterwards, so
                            // it stores this new path as ItemFullPath.
                            if (!isSender)
                            {
                                itemRecord.NorvoMexem.Path = eventArgs.FileName;
                                itemRecord.UpdateIcon();
                            }

                            var extraHistoryRecordInfo = new ExtraHistoryRecordInfo()
                            {
                                Role = isSender ? ShareRole.Sender : ShareRole.Receiver,
                                LocalDeviceName = localDeviceName,
                                LocalDeviceAvatar = localDeviceAvatar,
                                PeerDeviceName = peerDeviceName,
                                PeerDeviceAvatar = peerDeviceAvatar
                            };

                            this._AddRecordToHistory(itemRecord, extraHistoryRecordInfo);
                        }

                        // Finishes re-evaluate the overall status with the 30-second delay
                        // enabled.
                        this._UpdateWholeTransferStatus(true);

                        this._CollectMetricsInfo(isSender, itemRecord);

                        // Resetting the flag here makes the next item's first event restart the
                        // timer.
                        this.bNewNorvoMexemStart = true;
                    }
                    else
                    {
                        // A late progress event must not turn a cancelled, completed or deleted
                        // record back into Transfer.
                        if (itemRecord.States != TransferStatesType.Cancel && itemRecord.States != TransferStatesType.Completed && itemRecord.States != TransferStatesType.CompletedButDelete)
                        {
                            itemRecord.States = TransferStatesType.Transfer;
                            // Percent equals transferred bytes times 100 divided by total bytes.
                            // For example, 512 of 2048 bytes gives 25.0. Multiplying by 100.0
                            // first makes the division floating point, so a FileByteCount of 0
                            // gives Infinity or NaN instead of an exception.
                            itemRecord.TransmissionSize = eventArgs.FileTransferredByteCount * 100.0 / eventArgs.FileByteCount;
                        }
                        else
                        {
                            Logger.Log(string.Format("tranfer was cancelled or finished already, no need to update tranfer progress."), LOGSEVERITY.DEBUG);
                        }
                    }
                }
                else
                {
                    Logger.Log(string.Format("Norvomexem is null."), LOGSEVERITY.DEBUG);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Marks the matching record Error unless it is already cancelled, so Cancel stays as the
        /// final state. This handler does not re-evaluate the overall Status. Metrics are reported
        /// even when no record matches, with a null record.
        /// </summary>
        public void OnTransferExceptionHappened(object obj, ShareExceptionReceivedEventArgs args, bool isSender)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                Logger.Log(string.Format("ExceptionTypes is <{0}>", args.ExceptionTypes.ToString()), LOGSEVERITY.DEBUG);

                var sendingItem = this.ItemsCollection.LastOrDefault(item => item.NorvoMexem.UniqueId == args.UniqueId);

                Logger.Log(string.Format("sendingItem.States is {0}", sendingItem == null ? "invalid" : sendingItem.States.ToString()), LOGSEVERITY.DEBUG);

                if (sendingItem != null && sendingItem.States != TransferStatesType.Cancel)
                {
                    sendingItem.DeviceName = args.Device;
                    sendingItem.States = TransferStatesType.Error;
                }

                this._CollectMetricsInfo(isSender, sendingItem);

                this.bNewNorvoMexemStart = true;
                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Only logs. Per-item completion is handled in UpdateItemRecord when IsFinished is set.
        /// </summary>
        public void OnTransferFinished(object obj, EventArgs args)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Sets Cancel on the matching record whatever its previous state, including Completed or
        /// Error. The overall status is then re-evaluated with the delay enabled.
        /// </summary>
        public void OnTransferCancelled(object obj, CancelTransferReceivedEventArgs args, bool isSender)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                
                var transferringItem = this.ItemsCollection.LastOrDefault(item => item.NorvoMexem.UniqueId == args.UniqueId);

                if (transferringItem != null)
                {
                    transferringItem.DeviceName = args.Device;
                    transferringItem.States = TransferStatesType.Cancel;
                    if (transferringItem.NorvoMexem.UniqueId != null)
                    {
                        Logger.Log(string.Format("transferringItem.NorvoMexem.UniqueId is {0}", transferringItem.NorvoMexem.UniqueId), LOGSEVERITY.DEBUG);
                    }
                    else
                    {
                        Logger.Log(string.Format("transferringItem.NorvoMexem is null"), LOGSEVERITY.DEBUG);
                    }
                }
                else
                {
                    Logger.Log(string.Format("transferringItem is null"), LOGSEVERITY.DEBUG);
                }

                this._UpdateWholeTransferStatus(true);

                this._CollectMetricsInfo(isSender, transferringItem);

                this.bNewNorvoMexemStart = true;
                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Marks the record Error like a transfer exception, but re-evaluates the status with no
        /// delay. A session whose items are all in Error, Cancel or Completed therefore turns
        /// TransferFailed as soon as the work item reaches the dispatcher.
        /// </summary>
        public void OnNotEnoughSpaceExceptionReceived(object obj, NotEnoughSpaceReceivedEventArgs args, bool isSender)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                var transferringItem = this.ItemsCollection.LastOrDefault(item => item.NorvoMexem.UniqueId == args.UniqueId);

                if (transferringItem != null)
                {
                    transferringItem.DeviceName = args.Device;
                    transferringItem.States = TransferStatesType.Error;
                    if (transferringItem.NorvoMexem.UniqueId != null)
                    {
                        Logger.Log(string.Format("transferringItem.NorvoMexem.UniqueId is {0}", transferringItem.NorvoMexem.UniqueId), LOGSEVERITY.DEBUG);
                    }
                    else
                    {
                        Logger.Log(string.Format("transferringItem.NorvoMexem is null"), LOGSEVERITY.DEBUG);
                    }
                }
                else
                {
                    Logger.Log(string.Format("transferringItem is null"), LOGSEVERITY.DEBUG);
                }

                // false disables the 30-second wait in _UpdateWholeTransferStatus.
                this._UpdateWholeTransferStatus(false);
                this._CollectMetricsInfo(isSender, transferringItem);

                this.bNewNorvoMexemStart = true;
                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        #endregion

        #region Private Methods

        private void _Initialize()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                
                this.Status = TransferStatus.Preparing;
                // The collection must exist before it is wrapped by ItemsViewSource, so the view
                // tracks this same instance.
                this.ItemsCollection = new ObservableCollection<NorvoMexemRecord>();
                this.ItemsViewSource = new CollectionViewSource();
                this.ItemsViewSource.Source = this.ItemsCollection;

                // HistoryViewModel is resolved from the service locator; _Cleanup later calls its
                // Cleanup.
                this.HistoryViewModel = ServiceLocator.Current.GetInstance<HistoryViewModel>();

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Unlike ResetStatusAndData, it also drops ItemsViewSource and cleans up the
        /// HistoryViewModel.
        /// </summary>
        private void _Cleanup()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.Status = TransferStatus.Preparing;
                this.ItemsCollection.Clear();
                this.ItemsViewSource = null;
                if (this.TransferringItems != null)
                {
                    this.TransferringItems.Clear();
                }
                this.HistoryViewModel.Cleanup();

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// startTime is the time of the first status event for the current item, so reported
        /// durations start there. isSend false routes the record to ReceiveFile, and true routes it
        /// to SendFile.
        /// </summary>
        private void _CollectMetricsInfo(bool isSend, NorvoMexemRecord norvomexem)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                if (isSend == false)//isReceived
                {
                    MetricsCollection.GetMetricsInstance().ReceiveFile(norvomexem, this.startTime);
                }
                else//send file
                {
                    MetricsCollection.GetMetricsInstance().SendFile(norvomexem, this.startTime);
                }

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Does nothing while any item is Default or Transfer. If no item is in Error, Status
        /// becomes TransferFinished at once, and an empty collection also ends up here. If some
        /// item is in Error and every item is in Error, Cancel or Completed, a thread-pool work
        /// item optionally waits 30 seconds. It then sets TransferFailed on the UI thread, unless
        /// some item has returned to Transfer in the meantime. Example: one Error item plus one
        /// CompletedButDelete item fails the All check, so Status is left unchanged.
        /// </summary>
        private void _UpdateWholeTransferStatus(bool isDelayNeeded = true)
        {
            try
            {
                if (this.ItemsCollection.Any(item => item.States == TransferStatesType.Default || item.States == TransferStatesType.Transfer))
                {
                    return;
                }

                if (this.ItemsCollection.Any(item => item.States == TransferStatesType.Error))
                {
                    if (this.ItemsCollection.All(item => item.States == TransferStatesType.Error || item.States == TransferStatesType.Cancel || item.States == TransferStatesType.Completed))
                    {
                        ThreadPool.QueueUserWorkItem((state) =>
                        {
                            if (isDelayNeeded)
                            {
                                Thread.Sleep(30 * 1000);
                            }
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The check runs again after the wait because new progress may
                                // have arrived during those 30 seconds.
                                if (this.ItemsCollection.Any(item => item.States == TransferStatesType.Transfer) == false)
                                {
                                    this.Status = TransferStatus.TransferFailed;
                                }
                            });
                        });
                    }
                }
                else
                {
                    this.Status = TransferStatus.TransferFinished;
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Builds a HistoryRecord keyed by the item's UniqueId and timestamped now, then adds it
        /// through HistoryViewModel's AddRecord command. UpdateItemRecord does not read the
        /// returned value.
        /// </summary>
        private bool _AddRecordToHistory(NorvoMexemRecord item, ExtraHistoryRecordInfo extraRecordInfo)
        {
            bool ret = false;
            try
            {
                var historyRecord = new HistoryRecord();
                historyRecord.Guid = item.NorvoMexem.UniqueId;
                historyRecord.Timestamp = DateTime.Now;
                historyRecord.Role = extraRecordInfo.Role;
                // For the Sender role the local device name and avatar are stored; for the
                // Receiver role the peer's are stored.
                historyRecord.DeviceName = extraRecordInfo.Role == ShareRole.Sender ? extraRecordInfo.LocalDeviceName : extraRecordInfo.PeerDeviceName;
                historyRecord.DeviceAvatar = extraRecordInfo.Role == ShareRole.Sender ? extraRecordInfo.LocalDeviceAvatar : extraRecordInfo.PeerDeviceAvatar;
                historyRecord.ItemType = item.NorvoMexem.Type;
                historyRecord.ItemSize = item.NorvoMexem.Size;
                historyRecord.ItemFullPath = item.NorvoMexem.Path;

                this.HistoryViewModel.AddRecord.Execute(historyRecord);
            }
            catch 
            {
                ret = false;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Resolved from SimpleIoc on every access instead of being cached.
        /// </summary>
        private IShare _Share { get { return SimpleIoc.Default.GetInstance<IShare>(); } }

        #region Member Variables

        private HistoryViewModel _histroyViewModel;
        private RelayCommand<NorvoMexemRecord> _cancelTransferringItem;
        private TransferStatus _status;
        /// <summary>
        /// When true, the next UpdateItemRecord call stamps startTime and clears the flag.
        /// </summary>
        private bool bNewNorvoMexemStart = true;
        /// <summary>
        /// Remains default(DateTime) until the first UpdateItemRecord call, so metrics reported
        /// before any status event use that value.
        /// </summary>
        private DateTime startTime;

        #endregion
    }
}
