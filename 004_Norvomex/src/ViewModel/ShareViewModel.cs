/*
 * Connects a file-sharing engine (ISharable) to a WPF view. Engine events become list updates,
 * property changes and messenger messages, and commands and user answers become engine calls. One
 * CoreContext at a time stands for the active connection: outgoing connects, incoming peer
 * requests and secure requests set it, while rejection, failure and disconnect paths clear it.
 * Choices such as accepting a peer, allowing unsecured mode, allowing remote view or entering a
 * password go to the view as NotificationMessageAction<bool> messages on named tokens, and the
 * work goes on in their callbacks. Items that share a batch are grouped under one title, and
 * status, rate and byte events find the matching item by ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Interface;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.Utilities;
using Norvomex.Model;
using Norvomex.Resource.Text;
using Norvomex.UIControl.UserControls;
using VideoGuideHelpNoticeUICtrl = Norvomex.UIControl.UserControls.VideoGuideHelpNoticeUICtrl;

namespace Norvomex.ViewModel
{
    /// <summary>
    /// Derives from MVVM Light's ViewModelBase, so MessengerInstance is the messenger passed to the
    /// constructor, and Set and RaisePropertyChanged notify the bindings.
    /// </summary>
    public class ShareViewModel : ViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so it is shared by every instance: it counts QR reconnect attempts. Values 0 to
        /// 3 allow another attempt, and the first failure seen at 4 resets it to 0 instead of
        /// retrying.
        /// </summary>
        private static int retryCount = 0;

        // 发送接收的对象
        private ISharable _Share;
        
        /// <summary>
        /// The one active connection, or null when idle; incoming requests are turned away while it
        /// is set, and Connect is ignored.
        /// </summary>
        private CoreContext _CurrentContext;
        private Device _TargetDevice;
        private Device _Oneself;
        private CoreSecurityTransferMode _SecurityTransferMode;

        /// <summary>
        /// Assigning subscribes every engine event; the constructor assigns it once.
        /// OnItemListReceived and OnContextStatusChanged move their work to the UI thread
        /// themselves, while the other handlers run on whichever thread raises the event.
        /// </summary>
        private ISharable Share
        {
            get { return this._Share; }
            set
            {
                this._Share = value;
                this._Share.PeerRequested += this.OnPeerRequested;
                this._Share.PeerResponsed += this.OnPeerResponsed;
                this._Share.RemoteViewRequested += this.OnRemoteViewRequest;
                this._Share.RemoteViewPhoneCanceled += this.OnRemoteViewPhoneCancel;
                this._Share.ItemBytesTransferredChanged += this.OnItemBytesTransferredUpdated;
                this._Share.ItemStatusChanged += this.OnItemStatusChanged;
                this._Share.ItemTransferRateChanged += this.OnItemTransferRateChanged;
                this._Share.BrowseImagesRequested += this.OnBrowseImagesRequested;
                this._Share.BrowseImagesIndexChanged += this.OnBrowseImagesIndexChanged;
                // 处理安全校验事件
                this._Share.PeerSecureRequested += this.OnPeerSecureRequested;
                this._Share.PeerSecureChallenged += this.OnPeerSecureChallenged;
                this._Share.PeerSecureCanceled += this.OnPeerSecureCanceled;

                // A listener port conflict reported by the engine goes straight to the view
                // through OnTCPListenerPortOccupiedReported.
                this._Share.TCPListenerPortOccupiedReported += this.OnTCPListenerPortOccupiedReported;
            }
        }

        private CoreLocalDevice localDevice;
        /// <summary>
        /// The same reference is ignored, so the lambdas below are not attached twice. A new device
        /// is wrapped as Oneself, and its later info changes re-raise Oneself and QRText so the
        /// bindings read them again; an internet availability change re-raises QRText only.
        /// </summary>
        private CoreLocalDevice LocalDevice
        {
            get { return this.localDevice; }
            set
            {
                if (value == this.localDevice) return;
                this.localDevice = value;
                this.Oneself = new Device(this.localDevice);
                this.localDevice.DeviceInfoChanged += (sender, args) =>
                {
                    this.RaisePropertyChanged("Oneself");
                    this.RaisePropertyChanged("QRText");
                };
                this.localDevice.InternetAvailabilityChanged += (sender, args) =>
                {
                    this.RaisePropertyChanged("QRText");
                };
            }
        }

        /// <summary>
        /// Moves the status and item-list subscriptions from the old context to the new one, so
        /// only the active context's events reach this view model. Assigning null just detaches,
        /// and assigning the same reference does nothing, which avoids double subscription.
        /// </summary>
        private CoreContext CurrentContext
        {
            get { return _CurrentContext; }
            set
            {
                if (!ReferenceEquals(_CurrentContext, value))
                {
                    if (_CurrentContext != null)
                    {
                        _CurrentContext.ContextStatusChanged -= this.OnContextStatusChanged;
                        _CurrentContext.ItemListReceived -= this.OnItemListReceived;
                    }
                    _CurrentContext = value;
                    if (_CurrentContext != null)
                    {
                        _CurrentContext.ContextStatusChanged += this.OnContextStatusChanged;
                        _CurrentContext.ItemListReceived += this.OnItemListReceived;
                    }
                }
            }
        }

        /// <summary>
        /// Not cached: it reads QuickScanText on every get, so raising PropertyChanged("QRText") is
        /// how callers make bindings refresh it. Any exception is logged and null is returned, so
        /// the binding shows nothing instead of the getter throwing.
        /// </summary>
        public string QRText
        {
            get
            {
                try
                {
                    return LocalDevice.QuickScanText;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "LocalDevice get QRCode fail.");
                    return null;
                }
            }
        }

        
        /// <summary>
        /// Set raises PropertyChanged only when the new reference differs from the stored one.
        /// </summary>
        public Device TargetDevice
        {
            get { return this._TargetDevice; }
            set
            {
                this.Set(() => this.TargetDevice, ref this._TargetDevice, value);
            }
        }
        
        public Device Oneself
        {
            get { return this._Oneself; }
            set
            {
                // Set returns true only when the value really changed, so QRText is re-raised only
                // then.
                if (this.Set(() => this.Oneself, ref this._Oneself, value))
                {
                    // 信息改变后，重新计算字符串
                    this.RaisePropertyChanged("QRText");
                }
            }
        }
        
        public CoreSecurityTransferMode SecurityTransferMode
        {
            get { return this._SecurityTransferMode; }
            set { this.Set(() => this.SecurityTransferMode, ref this._SecurityTransferMode, value); }
        }

        /// <summary>
        /// 判断当前context连接是否使用加密模式
        /// </summary>
        public bool IsSecured
        {
            // False whenever there is no active connection.
            get { return this.CurrentContext != null && this.CurrentContext.IsSecured; }
        }
        
        /// <summary>
        /// Holds every sent and received item. Handlers look items up here by ID, and Disconnect
        /// and Disconnected clear it.
        /// </summary>
        public ObservableCollection<ItemInfo> Items { get; set; }
        
        /// <summary>
        /// A grouped view over Items (see the constructor); each send or receive batch shares one
        /// GroupType title.
        /// </summary>
        public CollectionViewSource ItemsSource { get; set; }
        
        /// 临时存放播放中的文件信息
        public ItemInfo PlaytoItem { get; set; }

        private RelayCommand<object> _VideoGuideNoticeMouseEnter;
        public RelayCommand<object> VideoGuideNoticeMouseEnter
        {
            get
            {
                // Created lazily and cached. CanExecute allows only a non-null parameter.
                // Mouse.GetPosition gives the pointer relative to the button, and PointToScreen
                // turns it into screen coordinates. Subtracting p gives the button's top-left
                // corner on screen: with the button at (500,300) and the mouse at (10,5), the
                // target is (510,305), so the notice is shown at (500,273).
                return this._VideoGuideNoticeMouseEnter ?? (this._VideoGuideNoticeMouseEnter = new RelayCommand<object>(
                  (o) =>
                  {
                      Button btn = o as Button;
                      if (btn != null)
                      {
                          // get element coordinate 获取元素屏幕坐标
                          Point p = Mouse.GetPosition(btn);
                          Point target = btn.PointToScreen(p);
                          VideoGuideHelpNoticeUICtrl.VideoGuideHelpNoticeBox.ShowVideoGuideHelpNotice(
                              target.X - p.X, target.Y - p.Y - 27);
                      }
                  }, (o) =>
                  {
                      if (o != null)
                          return true;
                      return false;
                  }));
            }
        }

        private RelayCommand _VideoGuideNoticeMouseLeave;
        public RelayCommand VideoGuideNoticeMouseLeave
        {
            get
            {
                // Hides the notice box that VideoGuideNoticeMouseEnter showed.
                return this._VideoGuideNoticeMouseLeave ?? (this._VideoGuideNoticeMouseLeave = new RelayCommand(
                   () =>
                   {
                       VideoGuideHelpNoticeUICtrl.VideoGuideHelpNoticeBox.HideVideoGuideHelpNotice();
                   }));
            }
        }

        private RelayCommand<ChevronVi> _ListViewScrollCommand;
        public RelayCommand<ChevronVi> ListViewScrollCommand
        {
            get
            {
                // Sends the parameter on the messenger taken from the service locator, not on
                // MessengerInstance, under its token for whichever view has registered for it.
                return this._ListViewScrollCommand ?? (this._ListViewScrollCommand = new RelayCommand<ChevronVi>(
                     (o) =>
                     {
                         IMessenger messenger = ServiceLocator.Current.GetInstance<IMessenger>();
                         messenger.Send(o, "Decide_Chevronw_Visibility_Token");
                     }));
            }
        }

        private RelayCommand<Device> _Connect;
        public RelayCommand<Device> Connect
        {
            get
            {
                // Ignored while a connection exists or when no device is given. TargetDevice is
                // set before connecting so the view shows the target at once. When the peer is
                // unsecured but this machine is secured, the user must confirm on
                // EasyModeDetectedToken first: yes connects, and no clears TargetDevice again.
                return this._Connect ?? (this._Connect = new RelayCommand<Device>(
                    (device) =>
                    {
                        try
                        {
                            if (this.CurrentContext != null || device == null)
                                return;
                            this.TargetDevice = device;
                            if (!device.SourceDevice.IsSecured && this.LocalDevice.IsSecured)
                            {
                                // 让用户确认下发送文件的加密问题
                                var notification = new NotificationMessageAction<bool>(device, null, (result) =>
                                {
                                    if (result)
                                    {
                                        DeviceConnect(device);
                                    }
                                    else
                                    {
                                        this.TargetDevice = null;
                                    }
                                });
                                this.MessengerInstance.Send(notification, "EasyModeDetectedToken");
                            }
                            else
                            {
                                DeviceConnect(device);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }));
            }
        }

        private RelayCommand _CancelConnect;
        public RelayCommand CancelConnect
        {
            get
            {
                // Asks the engine to cancel the pending connection and leaves CurrentContext
                // unchanged here; the status handlers and the other paths are what clear it.
                return this._CancelConnect ?? (this._CancelConnect = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            if (this.CurrentContext == null)
                                return;
                            this.Share.CancelConnect(this.CurrentContext);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }));
            }
        }

        private RelayCommand _Disconnect;
        public RelayCommand Disconnect
        {
            get
            {
                // Confirms on ConfirmDisconnectToken. The callback checks the state again because
                // the connection may have ended while the dialog was open. On yes it starts the
                // disconnect and clears local state at once through OnDisconnected, so a later
                // Disconnected status from that context no longer reaches OnContextStatusChanged.
                return this._Disconnect ?? (this._Disconnect = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var notification = new NotificationMessageAction<bool>(this.TargetDevice, null, (result) =>
                            {
                                if (this.CurrentContext == null || this.TargetDevice == null)
                                    return;
                                if (result)
                                {
                                    this.Share.BeginDisconnect(this.CurrentContext, null, null);
                                    this.OnDisconnected();
                                }
                            });
                            this.MessengerInstance.Send(notification, "ConfirmDisconnectToken");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }));
            }
        }

        private RelayCommand<ItemInfo> _Cancel;
        /// 右键菜单取消的功能
        public RelayCommand<ItemInfo> Cancel
        {
            get
            {
                // Starts an asynchronous cancel and marks the item Cancelled right away, without
                // waiting for a status event from the engine.
                return this._Cancel ?? (this._Cancel = new RelayCommand<ItemInfo>(
                    (itemInfo) =>
                    {
                        try
                        {
                            if (this.CurrentContext == null || itemInfo == null)
                                return;
                            this.Share.BeginCancel(this.CurrentContext, itemInfo.SourceItem, null, null);
                            itemInfo.Status = CoreItemStatus.Cancelled;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }));
            }
        }

        private RelayCommand<ItemInfo> _Delete;
        public RelayCommand<ItemInfo> Delete
        {
            get
            {
                // Only removes the entry from the list and makes no engine call; removing an item
                // that is not in the list just returns false.
                return this._Delete ?? (this._Delete = new RelayCommand<ItemInfo>(
                    (itemInfo) =>
                    {
                        try
                        {
                            this.Items.Remove(itemInfo);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }));
            }
        }

        /// <summary>
        /// Share is assigned first so engine events are wired, and LocalDevice so Oneself exists.
        /// The group description goes on ItemsSource.View, which exists only after Source is set.
        /// Messenger registration comes last, once Items is ready for incoming sends.
        /// </summary>
        public ShareViewModel(ISharable share, CoreLocalDevice localDevice, IMessenger messenger)
            : base(messenger)
        {
            this.Share = share;
            this.LocalDevice = localDevice;
            // 文件集合：支持分组
            this.Items = new ObservableCollection<ItemInfo>();
            this.ItemsSource = new CollectionViewSource();
            this.ItemsSource.Source = this.Items;
            this.ItemsSource.View.GroupDescriptions.Add(new PropertyGroupDescription("GroupType"));

            this.RegisterMessenger();
        }

        private void RegisterMessenger()
        {
            // 发送文件请求
            this.MessengerInstance.Register<IEnumerable<CoreItemInfo>>(this, "SendFilesToken", (items) =>
            {
                try
                {
                    // 归类设置GroupType,插入集合，开始发送文件
                    string historySendTitle = string.Format(Dialog.HistorySendTitle, this.TargetDevice.Name, DateTime.Now.ToLongTimeString());
                    foreach (var item in items)
                    {
                        item.Context = this.CurrentContext;
                        var itemModel = ItemInfo.FromCoreItemInfo(item);
                        itemModel.Sender = this.Oneself;
                        itemModel.GroupType = historySendTitle;
                        this.Items.Add(itemModel);
                    }
                    this.Share.BeginSend(this.CurrentContext, items, null, null);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
            // The string payload is ignored; closing the window starts a disconnect of the current
            // context.
            this.MessengerInstance.Register<string>(this, "WindowCloseToken", (str) =>
            {
                try
                {
                    this.Share.BeginDisconnect(this.CurrentContext, null, null);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
            // The payload is ignored; Esc from the photo viewer stops play-to in the engine.
            this.MessengerInstance.Register<string>(this, "EscPlayPhotoToken", (str) =>
            {
                try
                {
                    this.Share.StopPlayto();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// The work runs on the UI thread because Items is bound to the view. Received items get
        /// TargetDevice as sender and a receive-group title, and the view is then told how many
        /// items arrived.
        /// </summary>
        private void OnItemListReceived(CoreContext context, IEnumerable<CoreItemInfo> coreItems)
        {
            // 将ItemInfo转化为ItemInfoViewModel，并添加到集合中
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    string historyReceiveTitle = string.Format(Dialog.HistoryReceiveTitle, this.TargetDevice.Name, DateTime.Now.ToLongTimeString());
                    foreach (var coreItem in coreItems)
                    {
                        var itemModel = ItemInfo.FromCoreItemInfo(coreItem);
                        itemModel.Sender = this.TargetDevice;
                        itemModel.GroupType = historyReceiveTitle;
                        this.Items.Add(itemModel);
                    }
                    this.MessengerInstance.Send<int>(coreItems.Count(), "RecievedFilesToken");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread. Events for a context other than the current one, matched by
        /// target device ID, are ignored. Rejected and FailClose release the context; ConnectFailed
        /// releases it, notifies and may schedule a QR retry; Disconnected runs the full cleanup;
        /// Connected tells the view whether the peer is a phone. Statuses not listed here are
        /// ignored.
        /// </summary>
        private void OnContextStatusChanged(CoreContext context, CoreContextStatus status)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    // 当前的context与解决处理的Context不是同一个context
                    if (this.CurrentContext == null || this.CurrentContext.TargetDevice.ID != context.TargetDevice.ID)
                        return;
                    switch (status)
                    {
                        // 对方不同意
                        case CoreContextStatus.Rejected:
                            {
                                this.MessengerInstance.Send<string>(null, "RejectedToken");
                                this.CurrentContext = null;
                                break;
                            }
                        // 关闭断开连接
                        case CoreContextStatus.Disconnected:
                            {
                                this.OnDisconnected();
                                break;
                            }
                        // 双方对接成功
                        case CoreContextStatus.Connected:
                            {
                                this.MessengerInstance.Send<bool>(context.TargetDevice.IsPhone, "ConnectedToken");
                                break;
                            }
                        case CoreContextStatus.ConnectFailed:
                            {
                                this.CurrentContext = null;
                                this.MessengerInstance.Send<string>(string.Empty, "ConnectFailedToken");
                                RetryConnectForQRScan();
                                break;
                            }
                        // 连接超时
                        case CoreContextStatus.FailClose:
                            {
                                this.CurrentContext = null;
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Uses PlayPhotoToken like OnBrowseImagesRequested, but MVVM Light routes by message type
        /// as well as token, so CoreFileInfo receivers and bool receivers stay separate.
        /// </summary>
        private void OnBrowseImagesIndexChanged(CoreContext context, Foundation.Core.CoreFileInfo file)
        {
            this.MessengerInstance.Send<CoreFileInfo>(file, "PlayPhotoToken");
        }

        /// <summary>
        /// Sends the show or hide flag as a bool on PlayPhotoToken.
        /// </summary>
        private void OnBrowseImagesRequested(bool show)
        {
            this.MessengerInstance.Send<bool>(show, "PlayPhotoToken");
        }

        /// <summary>
        /// ToList takes a snapshot so the lookup does not enumerate the bound collection directly.
        /// SingleOrDefault throws if two entries share an ID, and that case is caught and logged
        /// below. For Receiving, the view's current item moves to the changed entry on the UI
        /// thread.
        /// </summary>
        private void OnItemStatusChanged(CoreItemInfo coreItem, CoreItemStatus status)
        {
            try
            {
                // 在ItemInfo集合中找到相同的item
                ItemInfo changedItem = this.Items.ToList().SingleOrDefault(item => item.ID == coreItem.ID);
                if (changedItem != null)
                {
                    // 改变状态、计算速度
                    changedItem.Status = status;
                    // 滚动的动作
                    if (status == CoreItemStatus.Receiving)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            this.ItemsSource.View.MoveCurrentTo(changedItem);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Updates the matching list item. A raw image that is not in the list updates PlaytoItem
        /// only when the IDs match; unlike the byte handler, this handler never creates PlaytoItem.
        /// </summary>
        private void OnItemTransferRateChanged(CoreItemInfo coreItem, long speed)
        {
            try
            {
                ItemInfo changedItem = this.Items.ToList().SingleOrDefault(item => item.ID == coreItem.ID);
                if (changedItem != null)
                {
                    // 计算速度
                    changedItem.TransferSpeed = speed;
                }
                if (changedItem == null && coreItem is CoreRawImageFileInfo)
                {
                    if (this.PlaytoItem != null && this.PlaytoItem.ID == coreItem.ID)
                    {
                        this.PlaytoItem.TransferSpeed = speed;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A raw image that is not in the list is play-to data. A new ID, or no PlaytoItem yet,
        /// starts a fresh record built from the core item itself, and later events with the same ID
        /// update BytesTransferred. Progress is then sent on PlayPhotoTransferRate each time.
        /// </summary>
        private void OnItemBytesTransferredUpdated(CoreItemInfo coreItem, long size)
        {
            try
            {
                ItemInfo changedItem = this.Items.ToList().SingleOrDefault(item => item.ID == coreItem.ID);
                if (changedItem != null)
                {
                    changedItem.BytesTransferred = size;
                }
                if (changedItem == null && coreItem is CoreRawImageFileInfo)
                {
                    if (this.PlaytoItem == null || this.PlaytoItem.ID != coreItem.ID)
                    {
                        this.PlaytoItem = ItemInfo.FromCoreItemInfo(coreItem);
                    }
                    else
                    {
                        this.PlaytoItem.BytesTransferred = size;
                    }
                    this.MessengerInstance.Send<ItemInfo>(this.PlaytoItem, "PlayPhotoTransferRate");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Acts only when a context already exists. It replaces that context with the one that
        /// responded (the setter moves the subscriptions), sets TargetDevice from that context's
        /// device and tells the view with ConnectedPhoneToken.
        /// </summary>
        private void OnPeerResponsed(CoreContext context)
        {
            try
            {
                if (this.CurrentContext != null)
                {
                    this.CurrentContext = context;
                    var device = new Device(this.CurrentContext.TargetDevice);
                    // 处理连接的目标设备
                    this.TargetDevice = new Device(this.CurrentContext.TargetDevice);
                    this.MessengerInstance.Send<bool>(true, "ConnectedPhoneToken");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A request for a different context while one is active is rejected; the same context
        /// passes through. The checks then run in order. First comes an unsecured peer meeting a
        /// secured local device with no SecurityInfo, which needs user confirmation. Next, QR-code
        /// or secured connections are accepted directly, with QR connections counted in metrics.
        /// Last, the trust list decides whether to accept at once or ask on
        /// NeedConfirmRequestToken.
        /// </summary>
        private void OnPeerRequested(CoreContext context)
        {
            try
            {
                if (this.CurrentContext != null && this.CurrentContext != context)
                {
                    this.Share.BeginReject(context, null, null);
                    return;
                }
                this.CurrentContext = context;
                var device = new Device(this.CurrentContext.TargetDevice);

                //  加密模式的接收回复
                if (!this.CurrentContext.TargetDevice.IsSecured && this.localDevice.IsSecured && this.CurrentContext.SecurityInfo == null)
                {
                    // 让用户确认下发送文件的加密问题
                    var notification = new NotificationMessageAction<bool>(device, null, (result) =>
                    {
                        this.HandlerUserChoose(device, result);
                    });
                    this.MessengerInstance.Send(notification, "EasyModeDetectedToken");
                    return;
                }

                // 通过扫描二维码或者对方是加密模式，则直接进入连接
                if (this.CurrentContext.TargetDevice.ConnectedFromQRCode || this.CurrentContext.IsSecured)
                {
                    this.Share.BeginAccept(this.CurrentContext, null, null);
                    this.TargetDevice = device;
                    if (this.CurrentContext.TargetDevice.ConnectedFromQRCode)
                        MetricsHandler.SendMetrics("WayOfConnection", this, "Connected_from_QRCode");
                    return;
                }

                // 验证信任名单
                var buddyViewModel = ServiceLocator.Current.GetInstance<BuddyViewModel>();
                // In trust-all mode every peer is accepted; a peer already trusted first has its
                // stored name, avatar and ID refreshed through UpdateRecord.
                if (buddyViewModel.ToTrustAllDeivces)
                {
                    if (buddyViewModel.IsTrusted(device.SourceDevice.ID))
                    {
                        var buddyRecord = new BuddyRecord();
                        buddyRecord.Name = device.Name;
                        buddyRecord.Avatar = device.Avatar;
                        buddyRecord.Id = device.SourceDevice.ID;
                        buddyViewModel.UpdateRecord.Execute(buddyRecord);
                    }
                    this.HandlerUserChoose(device, true);
                }
                else
                {
                    if (buddyViewModel.IsTrusted(device.SourceDevice.ID))
                    {
                        this.HandlerUserChoose(device, true);
                        return;
                    }
                    // 询问用户是否接收连接
                    var notification = new NotificationMessageAction<bool>(device, device.Name, (result) =>
                    {
                        this.HandlerUserChoose(device, result);
                    });
                    this.MessengerInstance.Send(notification, "NeedConfirmRequestToken");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        // 处理用户选择
        private void HandlerUserChoose(Device device, bool result)
        {
            if (this.CurrentContext == null)
                return;
            if (result)
            {
                this.Share.BeginAccept(this.CurrentContext, null, null);
                this.TargetDevice = device;
            }
            else
            {
                this.Share.BeginReject(this.CurrentContext, null, null);
                this.CurrentContext = null;
            }
        }

        /// <summary>
        /// Forwards the peer's cancellation of the secure exchange to the view on
        /// CancelConnectingToken.
        /// </summary>
        private void OnPeerSecureCanceled(CoreContext context)
        {
            this.MessengerInstance.Send<string>(string.Empty, "CancelConnectingToken");
        }

        /// <summary>
        /// The view fills model.Password on the shared SecureInfo before it calls back. If
        /// EndSecureResponse reports failure, the handler calls itself again and shows a fresh
        /// prompt. This repeats until a response succeeds or the user declines, which cancels the
        /// secure exchange.
        /// </summary>
        private void OnPeerSecureChallenged(CoreContext context)
        {
            var model = new SecureInfo {TargetDevice = context.TargetDevice};
            var notification = new NotificationMessageAction<bool>(model, null, (result) =>
            {
                if (result)
                {
                    this.Share.BeginSecureResponse(context, model.Password, asyncResult =>
                    {
                        if (!this.Share.EndSecureResponse(asyncResult))
                        {
                            this.OnPeerSecureChallenged(context);
                        }
                    }, null);
                }
                else
                {
                    this.Share.BeginSecureCancel(context, null, null);
                }
            });
            // 请求对方输入密码
            this.MessengerInstance.Send(notification, "PasswordRequestToken");
        }

        /// <summary>
        /// A secure request that arrives while any connection is active is cancelled. Otherwise
        /// this context is claimed, and the user sets the local password on SetLocalPasswordToken.
        /// Yes starts the challenge with that password, and no cancels the exchange and releases
        /// the context.
        /// </summary>
        private void OnPeerSecureRequested(CoreContext context)
        {
            if (this.CurrentContext != null)
            {
                // 非同一个Context
                this.Share.BeginSecureCancel(context, null, null);
                return;
            }
            this.CurrentContext = context;
            var model = new SecureInfo {TargetDevice = context.TargetDevice};
            var notification = new NotificationMessageAction<bool>(model, null, (result) =>
            {
                if (result)
                {
                    this.Share.BeginSecureChallenge(context, model.Password, null, null);
                }
                else
                {
                    this.Share.BeginSecureCancel(context, null, null);
                    this.CurrentContext = null;
                }
            });
            // 添加LocalPasswordToken监听，显示本机密码窗体
            this.MessengerInstance.Send(notification, "SetLocalPasswordToken");
        }

        /// <summary>
        /// Passes the occupied port number to the view.
        /// </summary>
        private void OnTCPListenerPortOccupiedReported(int port)
        {
            this.MessengerInstance.Send<int>(port, "TCPListenerPortOccupiedToken");
        }

        /// 手机取消投屏
        private void OnRemoteViewPhoneCancel(CoreContext context)
        {
            this.MessengerInstance.Send<string>(null, "CancelRemoteViewRequestToken");
        }

        /// <summary>
        /// The device shown to the user and the IsRemoteViewAllowed flag come from CurrentContext,
        /// while the allow and reject calls use the context that was passed in. When the flag is
        /// set, the request is allowed without a prompt.
        /// </summary>
        private void OnRemoteViewRequest(CoreContext context)
        {
            try
            {
                if (context == null)
                {
                    return;
                }
                var model = new Device(this.CurrentContext.TargetDevice);
                if (this.CurrentContext.IsRemoteViewAllowed)
                {
                    this.Share.BeginAllowRemoteView(context, null, null);
                    return;
                }
                var notification = new NotificationMessageAction<bool>(model, model.Name, (result) =>
                {
                    if (result)
                    {
                        this.Share.BeginAllowRemoteView(context, null, null);
                    }
                    else
                    {
                        this.Share.BeginRejectRemoteView(context, null, null);
                    }
                });
                this.MessengerInstance.Send(notification, "RemoteViewRequestToken");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 二维码投屏时候手机与PC不在同一网络情况下，进行二次连接
        /// </summary>
        private void RetryConnectForQRScan()
        {
            if (retryCount <= 3)
            {
                DiscoverViewModel discoverView = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                if (discoverView != null && discoverView.IsQRShow && discoverView.curConnectedNetworkForHotspot != null)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(
                    (state) =>
                    {
                        Thread.Sleep(2000);
                        discoverView.ConnectViaQR(discoverView.curConnectedNetworkForHotspot.SourceNetwork);
                        retryCount++;
                    }));
                }
            }
            else
            {
                retryCount = 0;
            }
        }

        /// <summary>
        /// IsPCLAN is copied onto the source device before Initialize so the engine gets it. The
        /// new context is stored, which subscribes its events, before BeginConnect, so status
        /// events from the connect attempt reach OnContextStatusChanged.
        /// </summary>
        void DeviceConnect(Device device)
        {
            device.SourceDevice.IsPCLAN = device.IsPCLAN;
            this.CurrentContext = this.Share.Initialize(device.SourceDevice);
            this.Share.BeginConnect(this.CurrentContext, null, null);
        }

        /// <summary>
        /// Clearing the context detaches its events, and the item list is emptied before the view
        /// is told through DisconnectedToken.
        /// </summary>
        private void OnDisconnected()
        {
            try
            {
                this.CurrentContext = null;
                // 情况文件列表
                this.Items.Clear();
                this.MessengerInstance.Send<string>(null, "DisconnectedToken");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// base.Cleanup unregisters this instance from the messenger. An active connection is then
        /// disconnected before the engine is closed.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            try
            {
                if (this.CurrentContext != null)
                {
                    this.Share.BeginDisconnect(this.CurrentContext, null, null);
                }
                this.Share.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
