/*
 * Keeps one process-wide object that drives a COM share channel and COM user managers, and turns
 * their callbacks into .NET events. The private constructor subscribes the init-failure handler,
 * then queues all setup on the thread pool. That setup reads the local device ID, initialises the
 * user manager, creates the channel with a download store, registers this object as send and
 * receive listener, and starts the server. Nearly every public method queues its work on the pool,
 * catches any exception and logs it. A call that arrives before setup finishes meets null fields,
 * so it either fails inside its catch block or is skipped by a null check. Channel callbacks are
 * raised on whatever thread delivers them, and remote user changes are turned into
 * ConnectionStatesChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.NetworkInformation;
using System.Linq;

using NorvomexSdk;
using EasyPlusDiscoveryComLib;
using Norvomex.Common.Log;

using Norvomex.Common;
using Norvomex.Common.Type;
using Norvomex.Common.Data;
using Norvomex.Share.Adapter;

using WrappedReaper;

namespace Norvomex.Foundation
{
    /// <summary>
    /// Implements the send, receive and user listener interfaces so the channel and user manager
    /// can call back into this single instance once the constructor's queued setup registers it.
    /// </summary>
    class AnyShare : IDisposable, ISendListener, IReceiveListener, IUserListener
    {
        static AnyShare()
        {
            // The constructor attaches the ComInitFail handler before it queues its work, so a
            // failure raised on the pool thread always finds the handler attached.
            Current = new AnyShare();
        }

        #region Public Properties
        /// <summary>
        /// Assigned once by the static constructor; the private setter stops any other code from
        /// replacing it.
        /// </summary>
        public static AnyShare Current { get; private set; }
        #endregion

        #region Public Events
        /// <summary>
        /// Each event is raised directly on the thread that invokes the matching listener method,
        /// so subscribers that touch UI must marshal the call themselves.
        /// </summary>
        public event System.Action<Array> Receive;
        public event System.Action<IRecord, ulong, ulong> ReceiveProgress;
        public event System.Action<IRecord, bool, int, bool> ReceiveResult;
        public event System.Action<Array> Send;
        public event System.Action<IRecord, ulong, ulong> SendProgress;
        public event System.Action<IRecord, bool, int> SendResult;
        public event System.Action<IRecord, ulong> SendStart;
        public event EventHandler<ConnectionExceptionReceivedEventArgs> SoftwareConnectionExceptionReceived;
        public event EventHandler<ConnectionStatesChangedEventArgs> ConnectionStatesChanged;
        #endregion

        #region Public Methods

        /// <summary>
        /// Follows the usual dispose pattern, but Dispose(bool) only queues the teardown, so this
        /// returns before the channel and user manager are released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads SoftAPSsid again on each call, so a failed device lookup passes an empty SSID
        /// along with the fixed soft-AP address.
        /// </summary>
        public void InitChannelAPSsid()
        {
            ThreadPool.QueueUserWorkItem(state => 
                {
                    try
                    {
                        _localUserMgr.SetLocalUserSsid(SoftAPSsid, _softAPIp);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                    }
                });
        }

        /// <summary>
        /// The local user status is set to file sharing before connecting. Timing starts just
        /// before ConnectToServer, which receives the peer address first and the local address
        /// second.
        /// </summary>
        public void ConnectAsync(string localIP, string peerIp)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var parameterHelper = new ParameterHelper(AnyShareAction.SoftwareConnect);
                try
                {
                    Logger.Log(string.Format("Call _channel.connectToServer(localIP, peerIp), localIp={0},serverIp={1}...", localIP, peerIp), LOGSEVERITY.DEBUG);
                    _localUserMgr.SetLocalUserStatus(ShareType.SHARE_TYPE_FILE);
                    parameterHelper.Start();
                    var result = _channel.ConnectToServer(peerIp, localIP);
                    // A false result is handled like an exception: the connection-exception event
                    // is raised, and the timing record is closed with code 1 instead of 0.
                    if (!result)
                    {
                        OnSoftwareConnectionException();
                    }
                    parameterHelper.Stop(result ? 0 : 1);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                    // A thrown exception also raises the event and closes the timing record with
                    // code 1 plus the full exception text.
                    OnSoftwareConnectionException();
                    parameterHelper.Stop(1, ex.ToString());
                }
            });
        }

        public void AcceptAsync(string userId)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Logger.Log(string.Format("Call _channel.AcceptUser(userId, true)."), LOGSEVERITY.DEBUG);
                    _channel.AcceptUser(userId, true);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }
        /// <summary>
        /// A null userId is skipped after the debug log, so nothing reaches the channel.
        /// </summary>
        public void RejectAsync(string userId)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Logger.Log(string.Format("Call _channel.AcceptUser(userId, false)."), LOGSEVERITY.DEBUG);
                    if (userId != null)
                    {
                        _channel.AcceptUser(userId, false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }
        /// <summary>
        /// Only a non-null userId reaches DisconnectFrom; a null one just produces a debug log
        /// entry.
        /// </summary>
        public void DisconnectAsync(string userId)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (userId != null)
                    {
                        Logger.Log(string.Format("Call _channeldisconnectFrom({0}).", userId), LOGSEVERITY.DEBUG);
                        _channel.DisconnectFrom(userId);
                    }
                    else
                    {
                        Logger.Log(string.Format("Call _channeldisconnectFrom userId is null."), LOGSEVERITY.DEBUG);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }
        /// <summary>
        /// The folder sequence is enumerated by ToArray on the pool thread, not when this method is
        /// called, so the caller should not change it afterwards.
        /// </summary>
        public void SendFoldersAsync(IEnumerable<string> folders, DeviceInfo device)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Logger.Log(string.Format("Call _channel.SendFolders(folders.ToArray(), receiverID)."), LOGSEVERITY.DEBUG);
                    // Keeps a field-by-field copy of the target device in _deviceInfo before the
                    // send starts.
                    _deviceInfo = new DeviceInfo(device.SSID, device.Name, device.DeviceID, device.Avatar, device.DeviceType, device.DeviceModel, device.OsType, device.OsVersion, device.DiscoveryType);
                    _channel.SendFolders(folders.ToArray(), device.DeviceID);
                }
                catch (Exception ex)
                {
                    // On failure a SyncFolder timing record is started and stopped at once with
                    // code 1, tagged by target. For example DeviceType "phone" and OsType
                    // "android" give "pc_to_phone_android".
                    ParameterHelper parameterHelper = new ParameterHelper(AnyShareAction.SyncFolder);
                    string param3 = "pc_to_" + device.DeviceType + "_" + device.OsType;
                    parameterHelper.Start(param3);

                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);

                    parameterHelper.Stop(1, ex.Message);
                }
            });
        }
        /// <summary>
        /// Mirrors SendFoldersAsync, but uses SendItems for plain files. The failure record also
        /// uses the SyncFolder action.
        /// </summary>
        public void SendFilesAsync(IEnumerable<string> files, DeviceInfo device)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Logger.Log(string.Format("Call _channel.SendItems(files.ToArray(), receiverID)."), LOGSEVERITY.DEBUG);
                    _deviceInfo = new DeviceInfo(device.SSID, device.Name, device.DeviceID, device.Avatar, device.DeviceType, device.DeviceModel, device.OsType, device.OsVersion, device.DiscoveryType);
                    _channel.SendItems(files.ToArray(), device.DeviceID);
                }
                catch (Exception ex)
                {
                    ParameterHelper parameterHelper = new ParameterHelper(AnyShareAction.SyncFolder);
                    string param3 = "pc_to_" + device.DeviceType + "_" + device.OsType;
                    parameterHelper.Start(param3);
                    parameterHelper.Stop(1, ex.Message);

                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Sends folders and files together under the fixed name "VirtualFolder". If the channel
        /// does not exist yet, nothing happens and nothing is logged. This method does not update
        /// _deviceInfo.
        /// </summary>
        public void SendVirtualFolderAsync(IEnumerable<string> folders, IEnumerable<string> files, DeviceInfo device)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (_channel != null)
                    {
                        Logger.Log(string.Format("Call _channel.SendVirtualFolder('VirtualFolder', folders.ToArray(), files.ToArray(), receiverID)."), LOGSEVERITY.DEBUG);
                        _channel.SendVirtualFolder("VirtualFolder", folders.ToArray(), files.ToArray(), device.DeviceID);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);

                    ParameterHelper parameterHelper = new ParameterHelper(AnyShareAction.SyncFolder);
                    string param3 = "pc_to_" + device.DeviceType + "_" + device.OsType;
                    parameterHelper.Start(param3);
                    parameterHelper.Stop(1, ex.Message);
                }
            });
        }

        /// <summary>
        /// Cancels an outgoing record by its unique id. A null or empty id, or a missing channel,
        /// makes the call do nothing.
        /// </summary>
        public void CancelSendFileAsync(string uniqueId)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (_channel != null && !string.IsNullOrEmpty(uniqueId))
                    {
                        Logger.Log(string.Format("Call _channel.CancelSendingShareRecord(uniqueId)."), LOGSEVERITY.DEBUG);
                        _channel.CancelSendingShareRecord(uniqueId);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// Same guards as CancelSendFileAsync, applied to an incoming record.
        /// </summary>
        public void CancelReceiveFileAsync(string uniqueId)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (_channel != null && !string.IsNullOrEmpty(uniqueId))
                    {
                        Logger.Log(string.Format("Call _channel.CancelReceivingShareRecord(uniqueId)."), LOGSEVERITY.DEBUG);
                        _channel.CancelReceivingShareRecord(uniqueId);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }

        public void SetDownloadStoragePath(DefaultRemoteStore store)
        {
            ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        // The store is saved before the channel is used. If this runs before setup
                        // reaches the default-store check, setup keeps this store instead of
                        // building one, even though SetRemoteFileStore fails here on the null
                        // channel.
                        _defaultRemoteStore = store;
                        _channel.SetRemoteFileStore(store);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("SetDownloadStoragePath Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                    }
                });
        }
        #endregion

        #region ISendListener & IReceiveListener Impliments

        public void OnReceive(Array ppRecords)
        {
            // Copies the delegate to a local first, so a subscriber removed between the null check
            // and the call cannot cause a null invoke; the other forwarders do the same.
            var handler = Receive;
            if (handler != null)
            {
                handler(ppRecords);
            }
        }

        /// <summary>
        /// Forwards the total and completed byte counts unchanged; no ratio is computed here.
        /// </summary>
        public void OnReceiveProgress(IRecord pRecord, ulong total, ulong COMPLETED)
        {
            var handler = ReceiveProgress;
            if (handler != null)
            {
                handler(pRecord, total, COMPLETED);
            }
        }

        /// <summary>
        /// isThumbnail is passed through so subscribers can tell thumbnail transfers apart from
        /// full items.
        /// </summary>
        public void OnReceiveResult(IRecord pRecord, bool succeeded, int errorCode, bool isThumbnail)
        {
            var handler = ReceiveResult;
            if (handler != null)
            {
                handler(pRecord, succeeded, errorCode, isThumbnail);
            }
        }

        public void OnSend(Array ppRecords)
        {
            var handler = Send;
            if (handler != null)
            {
                handler(ppRecords);
            }
        }

        public void OnSendProgress(IRecord pRecord, ulong total, ulong COMPLETED)
        {
            var handler = SendProgress;
            if (handler != null)
            {
                handler(pRecord, total, COMPLETED);
            }
        }

        public void OnSendResult(IRecord pRecord, bool succeeded, int errorCode)
        {
            var handler = SendResult;
            if (handler != null)
            {
                handler(pRecord, succeeded, errorCode);
            }
        }

        public void OnSendStart(IRecord pRecord, ulong total)
        {
            var handler = SendStart;
            if (handler != null)
            {
                handler(pRecord, total);
            }
        }

        #endregion



        #region Private Methods

        /// <summary>
        /// Teardown runs on the pool thread and only when disposing is true, so a call with false
        /// does nothing. Listeners are removed before StopServer so the stopping server does not
        /// call back into this object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ThreadPool.QueueUserWorkItem(state =>
                {
                    if (disposing)
                    {
                        try
                        {
                            if (_channel != null)
                            {
                                _channel.RemoveReceiveListener(this);
                                _channel.RemoveSendListener(this);
                                _channel.StopServer();
                                // Nulling the fields makes a second Dispose skip both blocks. It
                                // also makes later methods that check _channel for null do
                                // nothing.
                                _channel = null;
                            }

                            if (_userManager != null)
                            {
                                Logger.Log("Call _userManager.UnregisterUserListener.", LOGSEVERITY.DEBUG);
                                _userManager.UnregisterUserListener(this);
                                Logger.Log("Call _userManager.Exit.", LOGSEVERITY.DEBUG);
                                _userManager.Exit();
                                _userManager = null;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log("UserChannel Dispose Get Exception: " + e.Message, LOGSEVERITY.ERROR);
                        }
                    }
                });
        }

        /// <summary>
        /// Always reports code 1 with ConnectionStatesType.System. Handlers receive this instance
        /// as sender.
        /// </summary>
        private void OnSoftwareConnectionException()
        {
            var handler = SoftwareConnectionExceptionReceived;
            if (handler != null)
            {
                handler(this, new ConnectionExceptionReceivedEventArgs(1, ConnectionStatesType.System));
            }
        }

        #endregion

        #region Private Methods - Get Device Information

        /// <summary>
        /// Queries the discovery library on every read. The SSID is kept only when
        /// GetLocalDeviceInfo returns 0; any other return or an exception yields an empty string.
        /// </summary>
        private string SoftAPSsid
        {
            get
            {
                var ssid = string.Empty;
                try
                {
                    Logger.Log(string.Format("Call EPBaseDiscoveryCreator.GetLocalDeviceInfo(ref deviceInfo) to set softAPSsid."), LOGSEVERITY.DEBUG);
                    EPDeviceInfoCom deviceInfo = new EPDeviceInfoCom();
                    if (EPBaseDiscoveryCreator.GetLocalDeviceInfo(ref deviceInfo) == 0)
                    {
                        ssid = deviceInfo.ssid;
                    }

                    // This log runs even when the lookup returned non-zero, so it can show an
                    // unfilled device info.
                    Logger.Log("deviceInfo.DeviceName = " + deviceInfo.DeviceName + ", deviceInfo.ssid = " + deviceInfo.ssid , LOGSEVERITY.DEBUG);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                    ssid = string.Empty;
                }
                return ssid;
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Private event whose only subscriber in this file is AnyShareInitResult.OnFail, attached
        /// in the constructor.
        /// </summary>
        private event System.Action ComInitFail;

        /// <summary>
        /// Fixed soft-AP address sent with the SSID in each SetLocalUserSsid call.
        /// </summary>
        private string _softAPIp = "192.168.173.1";
        /// <summary>
        /// Stored as long but cast to int before being passed to the user manager.
        /// </summary>
        private long _avatarType = 1L;
        /// <summary>
        /// Starts as the machine name and is replaced by SetUserInfoAsync.
        /// </summary>
        private string _name = Environment.MachineName;
        private int _appVersion = 5010029;

        /// <summary>
        /// Null until the queued setup creates it, and null again after Dispose runs.
        /// </summary>
        private IShareChannel _channel;
        /// <summary>
        /// Either set by SetDownloadStoragePath or built from the configured download path during
        /// setup.
        /// </summary>
        private DefaultRemoteStore _defaultRemoteStore;

        //管理本地用户的实例
        private UserManager _userManager;
        /// <summary>
        /// Created first in setup. SetUserInfoAsync, SetLocalUserStatus and InitChannelAPSsid
        /// depend on it.
        /// </summary>
        private ILocalUserManager _localUserMgr;

        //用户连接的端类型
        private Norvomex.Common.Type.ConnectType _connectType;

        /// <summary>
        /// Holds a copy of the device most recently passed to SendFoldersAsync or SendFilesAsync.
        /// </summary>
        private DeviceInfo _deviceInfo;

        private void OnComInitFail()
        {
            System.Action handler = ComInitFail;
            if (handler != null)
            {
                ComInitFail();
            }
        }

        /// <summary>
        /// Only the logging, the subscription and the queuing run on the calling thread. The
        /// instance is returned before any COM object exists.
        /// </summary>
        private AnyShare()
        {
            Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
            ComInitFail += AnyShareInitResult.OnFail;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Logger.Log(string.Format("Create new LocalUserManager instance."), LOGSEVERITY.DEBUG);
                    _localUserMgr = new LocalUserManagerClass();

                    Logger.Log(string.Format("Create new UserManager instance."), LOGSEVERITY.DEBUG);
                    _userManager = new UserManagerClass();

                    EPDeviceInfoCom deviceInfo = new EPDeviceInfoCom();
                    // The return code is ignored here; success is judged only by whether DeviceID
                    // is non-empty.
                    EPBaseDiscoveryCreator.GetLocalDeviceInfo(ref deviceInfo);
                    if (!string.IsNullOrEmpty(deviceInfo.DeviceID))
                    {
                        Logger.Log(string.Format("EPBaseDiscoveryCreator.GetLocalDeviceInfo return SSID={0}.", deviceInfo.DeviceID), LOGSEVERITY.DEBUG);
                        // The device ID is saved as the application UID, so it persists in
                        // settings.
                        AppSetting.Default.AppUID = deviceInfo.DeviceID;
                        AppSetting.Default.Save();
                    }
                    else
                    {
                        Logger.Log("EPBaseDiscoveryCreator.GetLocalDeviceInfo return empty or null SSID.", LOGSEVERITY.ERROR);
                        // With no device ID the rest of setup is skipped and ComInitFail is
                        // raised, so the channel and listeners stay null and the failure is
                        // reported.
                        OnComInitFail();
                        return;
                    }

                    string id = deviceInfo.DeviceID;
                    Logger.Log(string.Format("Get local device info <id={0},name={1},avatar={2}> for intializing UserManager instance.", id, _name, (int)_avatarType), LOGSEVERITY.DEBUG);

                    Logger.Log(string.Format("Call _userManager.Init to initialize"), LOGSEVERITY.DEBUG);
                    // Uses the device ID, the current name and avatar, and fixed application and
                    // device values. A name or avatar set before this point is used only if
                    // SetUserInfoAsync has already stored it.
                    _userManager.Init(id, _name, (int)_avatarType, "com.evritra.anyshare.windows", _appVersion, 601, 960, 480, "pc", "pc_model", "evritra.NorvoMex.pc.dev");

                    Logger.Log(string.Format("Call _userManager.RegisterUserListener."), LOGSEVERITY.DEBUG);
                    // Registered before the channel exists, so user change callbacks can arrive
                    // while the channel is still null.
                    _userManager.RegisterUserListener(this);

                    Logger.Log(string.Format("Create new Channel instance."), LOGSEVERITY.DEBUG);
                    _channel = new ShareChannelClass();

                    _channel.InitLog((int)Logger.LogTypes);

                    Logger.Log(string.Format("Call _channel.Init(_softAPSsid, _softAPIp, _defaultRemoteStore)."), LOGSEVERITY.DEBUG);
                    // A default store is built from configuration only if SetDownloadStoragePath
                    // has not already supplied one.
                    if (_defaultRemoteStore == null)
                    {
                        IConfigure configure = new Configure();
                        var savePath = configure.GetDownloadStoragePath();
                        _defaultRemoteStore = new DefaultRemoteStore(savePath);
                    }

                    // The local SSID is set before channel Init, which then receives only the
                    // download store.
                    _localUserMgr.SetLocalUserSsid(SoftAPSsid, _softAPIp);
                    _channel.Init(_defaultRemoteStore);

                    Logger.Log(string.Format("Call _channel.AddSendListener(_sendListener)."), LOGSEVERITY.DEBUG);
                    // Both listeners are added before StartServer, so callbacks from the started
                    // server reach this instance.
                    _channel.AddSendListener(this);

                    Logger.Log(string.Format("Call _Channel.AddReceiveListener(_receiveListener)."), LOGSEVERITY.DEBUG);
                    _channel.AddReceiveListener(this);

                    Logger.Log(string.Format("Call _channel.StartServer(true)."), LOGSEVERITY.DEBUG);
                    _channel.StartServer(true);

                    Logger.Log(string.Format("Call _channel.SetControlEventListener(SetControlEventListener)."), LOGSEVERITY.DEBUG);
                    // Runs last, after the server has started; any earlier failure skips it.
                    Controller.Current.Prepare();
                }
                catch (Exception ex)
                {
                    // Any failure in the steps above raises ComInitFail, which the
                    // constructor wires to AnyShareInitResult.OnFail; steps after the failing one
                    // do not run.
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                    OnComInitFail();
                }
            });

            Logger.LogMethodExit(LOGSEVERITY.DEBUG);
        }

        #endregion

        #region Set User Information

        public void SetUserInfoAsync(string Name, long AvatarId)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // The fields are updated before the COM call, so a later setup run picks up
                    // the new name and avatar.
                    _avatarType = AvatarId;
                    _name = Name;

                    // Waits a single time for 100 ms if setup has not created the local user
                    // manager yet. If it is still null afterwards, the next call throws and only a
                    // log entry results.
                    if (_localUserMgr == null)
                    {
                        Thread.Sleep(100);
                    }

                    Logger.Log(string.Format("Call _userManager.SetLocalUserIcon."), LOGSEVERITY.DEBUG);
                    _localUserMgr.SetLocalUserIcon((int)_avatarType);

                    Logger.Log(string.Format("Call _userManager.SetLocalUserName."), LOGSEVERITY.DEBUG);
                    _localUserMgr.SetLocalUserName(_name);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// 设置本地用户的状态
        /// SHARE_TYPE_FILE = 1,
        /// SHARE_TYPE_SCRENSHARE,
        /// SHARE_TYPE_CALING
        /// </summary>
        public void SetLocalUserStatus(ShareType status)
        {
            // Before setup creates the local user manager the call throws, and the failure is only
            // logged.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    _localUserMgr.SetLocalUserStatus(status);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                }
            });
        }

        /// <summary>
        /// 本地用户信息发生变化时回调函数
        /// </summary>
        /// <param name="type">用户变化的类型</param>
        /// <param name="userInfo">本地用户的信息，UserManager类型的实例会管理此用户信息</param>
        public void OnLocalUserChanged(UserEventType type, IUserInfo userInfo)
        {
            // Only logs the change; local user events raise no event.
            try
            {
                Logger.Log(string.Format("type={0}, user={1}", type.ToString(), userInfo == null ? string.Empty : userInfo.UserName), LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// 远端用户信息发生变化时回调函数
        /// </summary>
        /// <param name="type">用户变化的类型</param>
        /// <param name="userInfo">远端用户的信息，UserManager类型的实例会管理此用户信息</param>
        public void OnRemoteUserChanged(UserEventType type, IUserInfo userInfo)
        {
            try
            {
                Logger.Log(string.Format("type={0}, user={1}", type.ToString(), userInfo == null ? "userInfo is null" : userInfo.UserName + "," + userInfo.UserId + "," + userInfo.Pending.ToString() ), LOGSEVERITY.DEBUG);
                // Four event types become ConnectionStatesChanged; all other types are ignored.
                // The event type is cast straight to UserStatesType, so the two enums must keep
                // matching values.
                switch (type)
                {
                    case UserEventType.USER_CONNECTED:
                    case UserEventType.USER_INFO_UPDATE:
                    case UserEventType.USER_AUTHED:
                    case UserEventType.USER_PENDING_AUTH:
                        var handler = ConnectionStatesChanged;
                        // Nothing is raised without a subscriber or with a null userInfo, although
                        // the log above still records the call.
                        if (handler != null && userInfo != null)
                        {
                            // The device is built without an SSID and with the not-exist discovery
                            // type, because these values come from the user manager and not from
                            // discovery.
                            var device = new DeviceInfo(null, userInfo.UserName, userInfo.UserId, (AvatarType)(userInfo.UserIcon), userInfo.DeviceType, userInfo.DeviceModel, userInfo.OsType, userInfo.OsVer.ToString(), StaticStrings.DiscoveryTypeNotExist);
                            handler(this, new ConnectionStatesChangedEventArgs(device, (UserStatesType)type, userInfo.Pending, _connectType));
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }
        #endregion

        #region shareChannelType
        /// <summary>
        /// Runs synchronously, unlike the other setters, and affects only events raised after it
        /// returns.
        /// </summary>
        public void SetConnectType(Norvomex.Common.Type.ConnectType type)
        {
            _connectType = type;
        }
        #endregion
    }
}
