/*
 * Runs the sender side of a device-to-device share. It scans for nearby receivers, connects to the
 * one the user picks and hands the chosen files to the share service. Reset starts a session: it
 * clears state, subscribes to the scanner, connector and sender events and starts a scan. Connect
 * opens the link, and the connector's state events then accept the peer's request or, once the
 * link is up, start sending. Cancel undoes all of this. Scanner and connector callbacks are moved
 * onto the UI thread before they touch bound collections and statuses, while data-sender callbacks
 * are forwarded to TransferViewModel on whatever thread raises them.
 */
namespace Norvomex.ViewModels
{
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using GalaSoft.MvvmLight.Threading;
    using CommonServiceLocator;
    using Norvomex.Assets.Strings;
    using Norvomex.Common.Data;
    using Norvomex.Common.Log;
    using Norvomex.Discovery.Adapter;
    using Norvomex.Helper;
    using Norvomex.Models;
    using Norvomex.Share.Adapter;
    using Norvomex.Updater.ViewModels;
    using Norvomex.Views.Windows;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;

    public class SenderViewModel : NorvomexViewModelBase
    {
        #region Fields

        /// <summary>
        /// Gates Cancel so its teardown runs at most once per session. It starts true, so Cancel
        /// before the first Reset does nothing. Reset sets it false, and the first Cancel after
        /// that sets it back to true.
        /// </summary>
        private bool _isWholeTransferCancelled = true;

        #endregion

        #region Constructor and Cleanup Methods

        /// <summary>
        /// Only resolves the collaborating view models. Scanning and event subscriptions wait until
        /// Reset runs.
        /// </summary>
        public SenderViewModel()
        {
            _Initialize();
        }

        /// <summary>
        /// _Cleanup runs Cancel first, so the event handlers are detached and the peer is
        /// disconnected before the child view models are cleaned up.
        /// </summary>
        public override void Cleanup()
        {
            _Cleanup();

            base.Cleanup();
        }

        #endregion

        #region Properties

        public HeaderViewModel HeaderViewModel
        {
            get
            {
                return this._headerViewModel;
            }

            private set
            {
                this._headerViewModel = value;
            }
        }

        /// <summary>
        /// Filled only by _OnScannedDeviceUpdated on the UI thread, and cleared by Reset and by the
        /// scan start and stop helpers. Entries are matched by UID.
        /// </summary>
        public ObservableCollection<Device> DevicesCollection { get; set; }

        /// <summary>
        /// Counts scanner updates, adding one per DeviceUpdated batch rather than per device.
        /// Raising the change notification lets a view react each time the list changes, even when
        /// the collection's own change events are not watched.
        /// </summary>
        public long DeviceUpdatedCount
        {
            get
            {
                return this._deviceUpdatedCount;
            }
            set
            {
                this._deviceUpdatedCount = value;
                this.CustomRaisePropertyChanged("DeviceUpdatedCount");
            }
        }

        public ConnectViewModel ConnectViewModel
        {
            get
            {
                return _connectViewModel;
            }

            private set
            {
                _connectViewModel = value;
            }
        }

        public TransferViewModel TransferViewModel
        {
            get
            {
                return _transferViewModel;
            }

            private set
            {
                _transferViewModel = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with null args when scanning fails and after a transfer-side cancel request has
        /// torn the session down.
        /// </summary>
        public event EventHandler BackToChooseRolePhase;

        /// <summary>
        /// Raised with null args by Connect before any connection attempt.
        /// </summary>
        public event EventHandler CloseScanTips;

        #endregion

        #region Commands

        /// <summary>
        /// Starts a fresh sender session. Role and phase are set first so the header shows the
        /// receiver list. Both child view models are reset before the callbacks go live, so no
        /// event from the previous session lands on stale data.
        /// </summary>
        public RelayCommand Reset
        {
            get
            {
                return _reset ?? (_reset = new RelayCommand(() =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        HeaderViewModel.Role = ShareRole.Sender;
                        HeaderViewModel.Phase = SharePhase.ChooseReceiver;
                        DevicesCollection.Clear();

                        ConnectViewModel.ResetStatusAndData();
                        TransferViewModel.ResetStatusAndData();

                        // The subscriptions made here last until Cancel calls
                        // _UnregisterCallbacks. Reset itself never detaches them first.
                        _RegisterCallbacks();
                        _StartScanningSignal();

                        // Arms Cancel for this session. It is set last, so a failure earlier in
                        // the block leaves Cancel disabled.
                        _isWholeTransferCancelled = false;

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        /// <summary>
        /// Queues the chosen items without sending them. Sending starts later, in
        /// _OnDeviceConnectionStatesChanged, once the target reports DataTransferring without
        /// needing confirmation. The status moves Preparing to Pending only if every step succeeds.
        /// </summary>
        public RelayCommand<IEnumerable<NorvoMexemInformation>> SendItems
        {
            get
            {
                return _sendItems ?? (_sendItems = new RelayCommand<IEnumerable<NorvoMexemInformation>>((items) =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        TransferViewModel.Status = TransferStatus.Preparing;

                        // The List constructor copies the items, so later changes to the caller's
                        // sequence do not change what is sent. A null sequence throws here, which
                        // is caught below and leaves the status at Preparing.
                        TransferViewModel.TransferringItems = new List<NorvoMexemInformation>(items);
                        // update item records to show before data transfer
                        foreach (var item in TransferViewModel.TransferringItems)
                        {
                            // Each item gets a Pending, not-received record at once, so the list
                            // is visible before any data flows.
                            TransferViewModel.ItemsCollection.Add(new NorvoMexemRecord() { NorvoMexem = item, IsReceive = false, States = TransferStatesType.Pending });
                        }

                        TransferViewModel.Status = TransferStatus.Pending;

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        /// <summary>
        /// Moves to the SendFiles phase and closes the scan tips even when no device is selected.
        /// The connection attempt itself only starts when TargetDevice is set.
        /// </summary>
        public RelayCommand Connect
        {
            get
            {
                return _connect ?? (_connect = new RelayCommand(() =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        HeaderViewModel.Role = ShareRole.Sender;
                        HeaderViewModel.Phase = SharePhase.SendFiles;

                        // close scan tips to show connect items
                        EventHandler handler = this.CloseScanTips;
                        if (handler != null)
                        {
                            handler(this, null);
                        }

                        // fail to connect to the peer which doesn't selected
                        if (ConnectViewModel.TargetDevice != null)
                        {
                            // Connecting is set before the worker is queued. This is the state the
                            // Reject branch of _OnDeviceConnectionStatesChanged checks when
                            // deciding whether to show the rejection dialog.
                            ConnectViewModel.Status = ConnectionStatus.Connecting;
                            _ConnectToTargetDevice();
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        /// <summary>
        /// Tears the session down in a fixed order. Handlers are detached first, so events raised
        /// by the cancel, the scan stop and the disconnect below no longer reach this view model.
        /// </summary>
        public RelayCommand Cancel
        {
            get
            {
                return _cancel ?? (_cancel = new RelayCommand(() =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        if (!_isWholeTransferCancelled)
                        {
                            _isWholeTransferCancelled = true;

                            _UnregisterCallbacks();

                            // This only queues CancelAllOngoingItems on the thread pool. The scan
                            // stop, the disconnect and the ResetStatusAndData calls below can run
                            // before or during it.
                            _CancelOngoingTransfer();
                            _StopScanningSignal();
                            // Blocks the calling thread for about one to two seconds (see
                            // _DisconnectFromTargetDevice). A null TargetDevice is logged and
                            // skipped.
                            _DisconnectFromTargetDevice(ConnectViewModel.TargetDevice);

                            ConnectViewModel.ResetStatusAndData();
                            TransferViewModel.ResetStatusAndData();

                            // Role None with phase ChooseRole returns the header to its starting
                            // state.
                            HeaderViewModel.Role = ShareRole.None;
                            HeaderViewModel.Phase = SharePhase.ChooseRole;
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        /// <summary>
        /// Sends another batch to the same target after a transfer has finished. Both a successful
        /// file dialog and a TransferFinished status are required. If either fails, the else branch
        /// logs the same message for both cases.
        /// </summary>
        public RelayCommand ShareMore
        {
            get
            {
                return _shareMore ?? (_shareMore = new RelayCommand(() =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        FileDialogExtension fileDialog = new FileDialogExtension();
                        if (fileDialog.OpenFileDialog() && this.TransferViewModel.Status == TransferStatus.TransferFinished)
                        {
                            List<NorvoMexemInformation> itemInformations = new List<NorvoMexemInformation>();
                            // Folders are listed before files. A folder's size comes from
                            // GetLength on the directory entry, while a file uses its Length.
                            itemInformations.AddRange(fileDialog.Directorys.Select(item => new NorvoMexemInformation() { Name = item.Name, Path = item.FullName, Size = item.GetLength(), Type = NorvoMexemType.Folder }));
                            itemInformations.AddRange(fileDialog.Files.Select(item => new NorvoMexemInformation() { Name = item.Name, Path = item.FullName, Size = item.Length, Type = NorvoMexemType.File }));

                            // This replaces the transferring items, but records are appended to
                            // ItemsCollection without clearing it, so rows from earlier batches
                            // stay visible.
                            this.TransferViewModel.TransferringItems = itemInformations;

                            foreach (var item in this.TransferViewModel.TransferringItems)
                            {
                                this.TransferViewModel.ItemsCollection.Add(new NorvoMexemRecord() { NorvoMexem = item, IsReceive = false, States = TransferStatesType.Pending });
                            }

                            // A null TargetDevice throws here. The exception is caught below,
                            // after the new records have already been added.
                            DeviceInfo targetDeviceInfo = new DeviceInfo(ConnectViewModel.TargetDevice.UID, ConnectViewModel.TargetDevice.Name, ConnectViewModel.TargetDevice.DeviceID, ConnectViewModel.TargetDevice.Avatar);

                            // The outer condition already required TransferFinished, so this check
                            // passes whenever that branch is reached. The status is set to
                            // Transferring before SendFiles.
                            if (this.TransferViewModel.Status != TransferStatus.Transferring)
                            {
                                Logger.Log(string.Format("thread id:{0}, Status: {1}", Thread.CurrentThread.ManagedThreadId.ToString(), this.TransferViewModel.Status), LOGSEVERITY.DEBUG);

                                this.TransferViewModel.Status = TransferStatus.Transferring;
                                _DataSender.SendFiles(this.TransferViewModel.TransferringItems, targetDeviceInfo);
                            }
                        }
                        else
                        {
                            Logger.LogMethodException("Select files failed or cancelled", LOGSEVERITY.ERROR);
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        #endregion

        #region Common Private Methods

        /// <summary>
        /// Resolves the three collaborating view models from the service locator. If a lookup
        /// throws, the error is logged and the remaining properties stay null, so later commands
        /// fail inside their own try blocks.
        /// </summary>
        private void _Initialize()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                HeaderViewModel = ServiceLocator.Current.GetInstance<HeaderViewModel>();
                DevicesCollection = new ObservableCollection<Device>();
                ConnectViewModel = ServiceLocator.Current.GetInstance<ConnectViewModel>();
                TransferViewModel = ServiceLocator.Current.GetInstance<TransferViewModel>();

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Cancel runs first so subscriptions are removed and the connection is closed while the
        /// child view models are still usable. If no session was active, Cancel does nothing and
        /// only the cleanups run.
        /// </summary>
        private void _Cleanup()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                Cancel.Execute(null);

                HeaderViewModel.Cleanup();
                DevicesCollection.Clear();
                ConnectViewModel.Cleanup();
                TransferViewModel.Cleanup();

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion

        #region Register/Unregister Callback Private Methods

        /// <summary>
        /// Wires every scanner, connector, sender and transfer-view event to this view model. Each
        /// call adds the handlers again, so one handler instance is attached per Reset until
        /// _UnregisterCallbacks removes it.
        /// </summary>
        private void _RegisterCallbacks()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                // scanner device signal callback
                _DeviceSignalScanner.DeviceUpdated += _OnScannedDeviceUpdated;
                _DeviceSignalScanner.DiscoveryExceptionReceived += _OnScanningExceptionHappened;

                // hardware connector callback
                _DeviceConnector.ConnectionExceptionReceived += _OnDeviceConnectionExceptionReceived;
                _DeviceConnector.ConnectionStatesChanged += _OnDeviceConnectionStatesChanged;
                _DeviceConnector.DisconnectReceived += _OnHardwareDeviceDisconnected;

                // data sender events
                _DataSender.SendStatusChanged += _OnDataSendStatusChanged;
                _DataSender.ShareExceptionReceived += _OnDataTransferExceptionChanged;
                _DataSender.CancelTransferReceived += _OnDataTransferCancelled;
                _DataSender.NotEnoughSpaceReceived += _OnNotEnoughSpaceExceptionReceived;
                // Lets the transfer view ask for a full cancel, which _OnCancelTransfer turns into
                // Cancel plus a return to role selection.
                this.TransferViewModel.CancelTransfer += _OnCancelTransfer;

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Mirrors _RegisterCallbacks exactly. A handler added there but not removed here would
        /// keep firing after Cancel.
        /// </summary>
        private void _UnregisterCallbacks()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                // scanner device signal callback
                _DeviceSignalScanner.DeviceUpdated -= _OnScannedDeviceUpdated;
                _DeviceSignalScanner.DiscoveryExceptionReceived -= _OnScanningExceptionHappened;

                // hardware connector callback
                _DeviceConnector.ConnectionExceptionReceived -= _OnDeviceConnectionExceptionReceived;
                _DeviceConnector.ConnectionStatesChanged -= _OnDeviceConnectionStatesChanged;
                _DeviceConnector.DisconnectReceived -= _OnHardwareDeviceDisconnected;

                // data sender events
                _DataSender.SendStatusChanged -= _OnDataSendStatusChanged;
                _DataSender.ShareExceptionReceived -= _OnDataTransferExceptionChanged;
                _DataSender.CancelTransferReceived -= _OnDataTransferCancelled;
                _DataSender.NotEnoughSpaceReceived -= _OnNotEnoughSpaceExceptionReceived;
                this.TransferViewModel.CancelTransfer -= _OnCancelTransfer;

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion

        #region Wrapped Manager Private Methods

        /// <summary>
        /// Runs on a pool thread so the scanner start does not block the caller. The list clear is
        /// posted to the dispatcher before Start is called, so it is queued ahead of any
        /// device-update work the scan posts afterwards.
        /// </summary>
        private void _StartScanningSignal()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                    DispatcherHelper.CheckBeginInvokeOnUI(() => DevicesCollection.Clear());
                    // The local user's name and avatar type are passed to the scanner.
                    _DeviceSignalScanner.Start(HeaderViewModel.UserInfo.UserName, HeaderViewModel.UserInfo.AvatarType);

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Stops the scanner first and only then posts the clear. Updates already queued on the
        /// dispatcher are therefore cleared away rather than left behind.
        /// </summary>
        private void _StopScanningSignal()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                    _DeviceSignalScanner.Stop();
                    DispatcherHelper.CheckBeginInvokeOnUI(() => DevicesCollection.Clear());

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        #endregion

        #region Connection Private Methods

        /// <summary>
        /// TargetDevice is read on the pool thread when the work item runs, not when it is queued.
        /// A null target at that point throws, and the error is logged. The result of Connect
        /// arrives later through the connector's state and exception events.
        /// </summary>
        private void _ConnectToTargetDevice()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                    DeviceInfo targetDeviceInfo = new DeviceInfo(ConnectViewModel.TargetDevice.UID, ConnectViewModel.TargetDevice.Name, ConnectViewModel.TargetDevice.DeviceID, ConnectViewModel.TargetDevice.Avatar);
                    _DeviceConnector.Connect(targetDeviceInfo);

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Builds the DeviceInfo on the calling thread, sleeps one second, then runs Disconnect on
        /// a pool thread and waits up to one more second for it. The caller is blocked for roughly
        /// one to two seconds in total.
        /// </summary>
        private void _DisconnectFromTargetDevice(Device device)
        {
            if (device == null)
            {
                Logger.Log("device is null", LOGSEVERITY.DEBUG);
                return;
            }

            DeviceInfo targetDeviceInfo = new DeviceInfo(device.UID, device.Name, device.DeviceID, device.Avatar);

            Thread.Sleep(1000);
            // If Disconnect takes longer than the one-second wait, the using block disposes the
            // event before the worker's Set. The resulting ObjectDisposedException is caught and
            // ignored in the worker's finally block.
            using (AutoResetEvent are = new AutoResetEvent(false))
            {
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        // Disconnect is skipped when the connection status is already
                        // Disconnected. The status is read when the worker runs, not when it is
                        // queued.
                        if (ConnectViewModel.Status != ConnectionStatus.Disconnected)
                        {
                            _DeviceConnector.Disconnect(targetDeviceInfo, false);
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                    finally
                    {
                        if (are != null)
                        {
                            try
                            {
                                are.Set();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }
                    }
                });

                are.WaitOne(1000);
            }
        }

        /// <summary>
        /// Returns as soon as the work item is queued. Items are cancelled later on a pool thread,
        /// and failures there are only logged.
        /// </summary>
        private void _CancelOngoingTransfer()
        {
            try
            {
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        if (TransferViewModel != null)
                        {
                            TransferViewModel.CancelAllOngoingItems();
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                });
            }
            catch { }
        }

        #endregion

        #region Register Callbacks

        /// <summary>
        /// Applies one discovery batch on the UI thread in the order add, remove, update. For
        /// example, a batch with two new devices, one known device removed and one update for an
        /// unknown UID grows the list by two and raises DeviceUpdatedCount by one.
        /// </summary>
        private void _OnScannedDeviceUpdated(object sender, DeviceUpdatedEventArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    Logger.Log(string.Format("Device list updated: <{0}> added, <{1}> removed, <{2}> updated.", args.AddDeviceInfos.Count(), args.RemoveDeviceInfos.Count(), args.UpdateDeviceInfos.Count()), LOGSEVERITY.DEBUG);

                    foreach (DeviceInfo item in args.AddDeviceInfos)
                    {
                        DevicesCollection.Add(new Device(item));
                    }

                    foreach (DeviceInfo item in args.RemoveDeviceInfos)
                    {
                        // A removal for an unknown UID finds null, and Remove then removes
                        // nothing.
                        Device removedItem = DevicesCollection.FirstOrDefault(d => d.UID == item.UID);
                        DevicesCollection.Remove(removedItem);
                    }

                    foreach (DeviceInfo item in args.UpdateDeviceInfos)
                    {
                        Device updatedItem = DevicesCollection.FirstOrDefault(d => d.UID == item.UID);
                        // An update for a device not yet listed is treated as an add. Only Name
                        // and Avatar are copied onto a device that already exists.
                        if (updatedItem != null)
                        {
                            updatedItem.Name = item.Name;
                            updatedItem.Avatar = item.Avatar;
                        }
                        else
                        {
                            DevicesCollection.Add(new Device(item));
                        }

                    }

                    DeviceUpdatedCount += 1;
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// A scanning error is logged with its status, code and type. It shows one message box and
        /// then raises BackToChooseRolePhase. Scanning is not stopped and callbacks are not
        /// detached here.
        /// </summary>
        private void _OnScanningExceptionHappened(object sender, DiscoveryExceptionEventArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                    Logger.LogMethodException(string.Format("EasyPlus got exception = <status={0}, errorCode={1}, type={2}>.", args.DeviceStatus, args.ErrorCode, args.Type), LOGSEVERITY.ERROR);

                    string strInfo = Resource.ScanRecieverSignalError + " " + Resource.CheckWirelessNetwork;
                    string strTitle = Resource.AppTitle;
                    // The box is shown before BackToChooseRolePhase is raised, so the
                    // role-selection switch follows the message box.
                    CustomInfoWindow.Show(strInfo, strTitle);
                    EventHandler handler = this.BackToChooseRolePhase;
                    if (handler != null)
                    {
                        handler(this, null);
                    }

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread because it writes ConnectViewModel.Status, which the view binds
        /// to.
        /// </summary>
        private void _OnDeviceConnectionExceptionReceived(object sender, ConnectionExceptionReceivedEventArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                    Logger.LogMethodException(string.Format("connect error code is {0}, type is {1}", args.Error, args.Type.ToString()), LOGSEVERITY.ERROR);

                    // Every connection error marks the attempt as failed. Only the Failure type
                    // also shows a message.
                    ConnectViewModel.Status = ConnectionStatus.ConnectFailed;

                    if (args.Type == ConnectionStatesType.Failure)
                    {
                        string strInfo = Resource.ConnectReceiverError + " " + Resource.CheckWirelessNetwork;
                        string strTitle = Resource.AppTitle;
                        CustomInfoWindow.Show(strInfo, strTitle);
                    }

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Only updates the status. Transfer state and the device list are left as they are.
        /// </summary>
        private void _OnHardwareDeviceDisconnected(object obj, DisconnectReceivedEventArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                    ConnectViewModel.Status = ConnectionStatus.Disconnected;

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Handles the peer's state changes on the UI thread. With no target selected, the
        /// exception below is caught and logged, so the event changes nothing. Otherwise it accepts
        /// the target's confirmation request, starts sending once the target reports
        /// DataTransferring, tracks disconnects and handles a rejection. Events from other devices
        /// are only logged, and states other than the three cases are ignored.
        /// </summary>
        private void _OnDeviceConnectionStatesChanged(object obj, ConnectionStatesChangedEventArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                    Logger.Log(string.Format("userstates={0},needconfirm={1},device.uid={2},device.deviceId={3},device.avatar={4},device.name={5},targetdevice={6}",
                        args.UserStates.ToString(),
                        args.NeedConfirm.ToString(),
                        (args.DeviceInfo != null && args.DeviceInfo.UID != null) ? args.DeviceInfo.UID.ToString() : "N/A",
                        (args.DeviceInfo != null && args.DeviceInfo.DeviceID != null) ? args.DeviceInfo.DeviceID.ToString() : "N/A",
                        args.DeviceInfo != null ? args.DeviceInfo.Avatar.ToString() : "N/A",
                        (args.DeviceInfo != null && args.DeviceInfo.Name != null) ? args.DeviceInfo.Name.ToString() : "N/A",
                        (ConnectViewModel.TargetDevice != null) ? "valid" : "N/A"),
                        LOGSEVERITY.DEBUG);

                    // Throwing jumps straight to the catch at the end of this lambda, which logs
                    // the message.
                    if (ConnectViewModel.TargetDevice == null)
                    {
                        // Users can not connect to null device
                        // Received events before selecting any device
                        // need confirm true, datatransferring true, disconnect false

                        throw new Exception("All user state changed events are invalid before select any deivce.");
                    }

                    // fix bug that deviceId in device info is set to null from device ui layer
                    if (ConnectViewModel.TargetDevice.DeviceID == null && ConnectViewModel.TargetDevice.Name == args.DeviceInfo.Name)
                    {
                        ConnectViewModel.TargetDevice.DeviceID = args.DeviceInfo.DeviceID;
                    }

                    // The target is matched on DeviceID, which is why the ID may have been filled
                    // in from the event just above.
                    switch (args.UserStates)
                    {
                        case UserStatesType.DataTransferring:
                            // First handshake: the peer asks for confirmation, and only the
                            // selected target is accepted. Without confirmation the link is up, so
                            // the status becomes Connected and sending can begin.
                            if (args.NeedConfirm)
                            {
                                if (ConnectViewModel.TargetDevice.DeviceID == args.DeviceInfo.DeviceID)
                                {
                                    _DeviceConnector.Accept(args.DeviceInfo);
                                }
                                else
                                {
                                    Logger.Log(string.Format("another device which is <{0}:{1}> coming...", args.DeviceInfo.DeviceID, args.DeviceInfo.Name), LOGSEVERITY.DEBUG);
                                }
                            }
                            else if (ConnectViewModel.TargetDevice.DeviceID == args.DeviceInfo.DeviceID)
                            {
                                ConnectViewModel.Status = ConnectionStatus.Connected;

                                // Keeps repeated DataTransferring events from sending the batch
                                // twice. For example, a status of Pending starts SendFiles and
                                // becomes Transferring, while a later event with Transferring or
                                // TransferFinished only logs.
                                if (this.TransferViewModel.Status != TransferStatus.Transferring && this.TransferViewModel.Status != TransferStatus.TransferFinished)
                                {
                                    this.TransferViewModel.Status = TransferStatus.Transferring;
                                    _DataSender.SendFiles(this.TransferViewModel.TransferringItems, args.DeviceInfo);
                                }
                                else
                                {
                                    Logger.Log(string.Format("retry ongoing, should not trigger to send same files again..."), LOGSEVERITY.DEBUG);
                                }
                            }
                            else
                            {
                                Logger.Log(string.Format("another device which is <{0}:{1}> coming...", args.DeviceInfo.DeviceID, args.DeviceInfo.Name), LOGSEVERITY.DEBUG);
                            }

                            break;

                        // The target check here repeats the null guard above, which TargetDevice
                        // has already passed.
                        case UserStatesType.Disconnect:
                            if (ConnectViewModel.TargetDevice != null && ConnectViewModel.TargetDevice.DeviceID == args.DeviceInfo.DeviceID)
                            {
                                ConnectViewModel.Status = ConnectionStatus.Disconnected;
                            }
                            else
                            {
                                Logger.Log(string.Format("another device which is <{0}:{1}> coming...", args.DeviceInfo.DeviceID, args.DeviceInfo.Name), LOGSEVERITY.DEBUG);
                            }

                            break;

                        case UserStatesType.Reject:
                            // A rejection while Connecting disconnects, shows a modal dialog and
                            // returns to receiver choice with scanning restarted. A rejection in
                            // any other state only marks the link Disconnected.
                            if (ConnectViewModel.Status == ConnectionStatus.Connecting)
                            {
                                // Runs on the UI thread and blocks it for up to about two seconds
                                // before the dialog appears.
                                _DisconnectFromTargetDevice(ConnectViewModel.TargetDevice);
                                ConnectViewModel.Status = ConnectionStatus.ConnectRejected;

                                RejectRequestWindow window = new RejectRequestWindow(ConnectViewModel.TargetDevice.Name);
                                window.Owner = System.Windows.Application.Current.MainWindow;
                                // ShowDialog blocks this handler until the user closes the window.
                                // The status and phase changes below wait for that.
                                window.ShowDialog();

                                // Returning to Preparing lets a later DataTransferring event send
                                // the queued items again, because the guard above only skips
                                // Transferring and TransferFinished.
                                TransferViewModel.Status = TransferStatus.Preparing;
                                HeaderViewModel.Phase = SharePhase.ChooseReceiver;
                                _StartScanningSignal();
                            }
                            else
                            {
                                ConnectViewModel.Status = ConnectionStatus.Disconnected;
                            }

                            break;
                    }

                    Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Runs on the thread that raised the event. The UI-thread hop, if any, is left to
        /// TransferViewModel.
        /// </summary>
        private void _OnDataTransferExceptionChanged(object obj, ShareExceptionReceivedEventArgs args)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.TransferViewModel.OnTransferExceptionHappened(obj, args, true);

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// ShareList events update each record's unique id, and ShareData events update a record's
        /// progress and state. Other data types are ignored. The local user's avatar and name and
        /// the target's avatar and name are passed along, and a null TargetDevice throws and is
        /// logged.
        /// </summary>
        private void _OnDataSendStatusChanged(object obj, ITransfersStatusChangedEventArgs args)
        {
            try
            {
                if (args.DataType == TransferringDataType.ShareList)
                {
                    this.TransferViewModel.UpdateItemSendRecordUniqueId(args);
                }
                else if (args.DataType == TransferringDataType.ShareData)
                {
                    this.TransferViewModel.UpdateItemRecord(args, true,
                                                            this.HeaderViewModel.UserInfo.AvatarType,
                                                            this.HeaderViewModel.UserInfo.UserName,
                                                            this.ConnectViewModel.TargetDevice.Avatar,
                                                            this.ConnectViewModel.TargetDevice.Name);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// TransferViewModel.OnTransferFinished is called only from here, and _RegisterCallbacks
        /// attaches no event to this method.
        /// </summary>
        private void _OnDataTransferFinished(object obj, EventArgs args)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.TransferViewModel.OnTransferFinished(obj, args);

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// The sender reports that the transfer was cancelled. The item states are updated through
        /// TransferViewModel. The session is not torn down here, unlike in _OnCancelTransfer.
        /// </summary>
        private void _OnDataTransferCancelled(object obj, CancelTransferReceivedEventArgs args)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.TransferViewModel.OnTransferCancelled(obj, args, true);

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Runs Cancel, which detaches this same handler, and then asks the host to return to role
        /// selection. If the session was already cancelled, Cancel does nothing but the event is
        /// still raised.
        /// </summary>
        private void _OnCancelTransfer(object obj, EventArgs args)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                Cancel.Execute(null);

                if (this.BackToChooseRolePhase != null)
                {
                    this.BackToChooseRolePhase(this, null);
                }

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Forwards the sender's out-of-space report to TransferViewModel on the raising thread.
        /// </summary>
        private void _OnNotEnoughSpaceExceptionReceived(object obj, NotEnoughSpaceReceivedEventArgs args)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.TransferViewModel.OnNotEnoughSpaceExceptionReceived(obj, args, true);

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion

        #region Data Members

        // common
        private HeaderViewModel _headerViewModel;
        private ConnectViewModel _connectViewModel;
        private TransferViewModel _transferViewModel;
        private RelayCommand _reset;
        private RelayCommand _cancel;
        private RelayCommand _connect;
        private RelayCommand _shareMore;
        private RelayCommand<IEnumerable<NorvoMexemInformation>> _sendItems;

        /// <summary>
        /// Backs DeviceUpdatedCount. It is reset only when this view model is created, not by
        /// Reset.
        /// </summary>
        private long _deviceUpdatedCount = 0;

        /// <summary>
        /// Caches for the lazily resolved services below. Each stays null until its property is
        /// first read.
        /// </summary>
        private IDeviceDiscovery _deviceSignalScanner;
        private IConnector _deviceConnetor;
        private IShare _dataSender;

        #region Wrapped Manager Properties

        /// <summary>
        /// Resolved from SimpleIoc on first use and cached afterwards, so every later call reuses
        /// the same scanner. If resolution throws, nothing is cached and the next read tries again.
        /// </summary>
        private IDeviceDiscovery _DeviceSignalScanner
        {
            get
            {
                return _deviceSignalScanner ?? (_deviceSignalScanner = SimpleIoc.Default.GetInstance<IDeviceDiscovery>());
            }
        }

        /// <summary>
        /// Cached the same way as the scanner. Subscriptions and Connect, Accept and Disconnect
        /// calls all go to this one instance.
        /// </summary>
        private IConnector _DeviceConnector
        {
            get
            {
                return _deviceConnetor ?? (_deviceConnetor = SimpleIoc.Default.GetInstance<IConnector>());
            }
        }

        /// <summary>
        /// Cached the same way. SendFiles and all sender events use this one instance.
        /// </summary>
        private IShare _DataSender
        {
            get
            {
                return _dataSender ?? (_dataSender = SimpleIoc.Default.GetInstance<IShare>());
            }
        }

        #endregion

        #endregion        
    }
}
