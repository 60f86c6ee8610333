/*
 * Tracks nearby peer devices and wireless networks, runs the local hosted network (soft AP), and
 * connects to networks the user picks or a QR scan names. The constructor subscribes to events
 * from the discovery, network-management and service-status objects. Device and network events are
 * marshalled to the UI thread and sorted into observable collections, and each arrival or
 * departure is announced through messenger tokens. Hosted-network startup goes through
 * StartHostedNetwork, which uses the isStartingHostedNetwork flag to block repeat starts and does
 * the start on a thread-pool thread. The SoftAPStatus setter turns each status into visibility
 * flags. Connection-status events update the shown SSID and each network's Status, and when a
 * connection succeeds they can start an auto-connect to a device.
 */
namespace Norvomex.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using CommonServiceLocator;
    using NLog;
    using Norvomex.Foundation.Core;
    using Norvomex.Foundation.Helper;
    using Norvomex.Foundation.Helper.Wlan;
    using Norvomex.Foundation.Interface;
    using Norvomex.Foundation.Metrics;
    using Norvomex.Foundation.Network;
    using Norvomex.Model;
    using Norvomex.Resource;
    using Norvomex.View;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using System.Windows;

    /// <summary>
    /// 发现设备界面VM数据
    /// </summary>
    public class DiscoverViewModel : ViewModelBase
    {
        #region Fields
        
        /// <summary>
        /// 是否正在启动WIFI
        /// </summary>
        private bool isStartingHostedNetwork;
        /// <summary>
        /// 网络连接切换
        /// </summary>
        private bool autoConnectionFlag = false;
        /// <summary>
        /// 是否正在连接
        /// </summary>
        private bool connecting = false;
        /// <summary>
        /// 当前连接的个人热点
        /// </summary>
        public Network curConnectedNetworkForHotspot;

        #endregion Fields

        #region properties

        /// <summary>
        /// Source of device presence events for OnDeviceStatusChanged. EnableDiscover starts and
        /// stops its broadcast, search and listen.
        /// </summary>
        private IDiscovery Discovery { get; set; }

        private IBroadcastable Broadcastable { get; set; }

        /// <summary>
        /// Does the hosted-network start and stop, network connect and disconnect, and raises
        /// availability and connection events. Several getters (CanCreateSoftAP,
        /// PersonalNetwrokName) read it directly, so it must be set before any binding reads them,
        /// which the constructor does.
        /// </summary>
        private IManageNetwork ManageNetwork { get; set; }

        /// <summary>
        /// Used only to learn when the service has started, which triggers the first hosted-network
        /// start.
        /// </summary>
        private IServiceStatus ServiceStatus { get; set; }

        #region property networks info

        /// <summary>
        /// 已连接的无线网络名称
        /// </summary>
        public string CurrentConnectedWirelessNetworkSSID
        {
            get
            {
                return _CurrentConnectedWirelessNetworkSSID;
            }
            set
            {
                // MVVM Light's Set stores the value and raises PropertyChanged only when it
                // differs from the current one.
                this.Set("CurrentConnectedWirelessNetworkSSID", ref _CurrentConnectedWirelessNetworkSSID, value);
            }
        }

        /// <summary>
        /// 是否正在连接网络
        /// </summary>
        public bool IsAlreadyOrConnectingWirelessNetwork
        {
            get
            {
                return _IsAlreadyOrConnectingWirelessNetwork;
            }
            set
            {
                // Each write also drives PCNetworkDescSubfix: true gives ":" and false gives "",
                // so the colon after the PC network description shows only while a connection is
                // present or in progress.
                this.Set("IsAlreadyOrConnectingWirelessNetwork", ref _IsAlreadyOrConnectingWirelessNetwork, value);

                if (value)
                {
                    this.PCNetworkDescSubfix = ":";
                }
                else
                {
                    this.PCNetworkDescSubfix = "";
                }
            }
        }
        #region 这条虽然判断是否连接网络，但依然需要显示描述

        /// <summary>
        /// 为了可点击的网络出现冒号( ":")做的特定设置，非冒号时为空
        /// </summary>
        public string PCNetworkDescSubfix
        {
            get
            {
                return _PCNetworkDescSubfix;

            }
            set
            {
                this.Set("PCNetworkDescSubfix", ref _PCNetworkDescSubfix, value);
            }
        }

        #endregion

        /// <summary>
        /// A plain auto-property, so a change here raises no PropertyChanged.
        /// </summary>
        public bool IsQRShow { get; set; }

        /// <summary>
        /// 当前连接的个人热点
        /// </summary>
        public Network CurrentNetwork
        {
            get
            {
                return _CurrentNetwork;
            }
            set
            {
                // Set by ConnectSoftAP and by a Connected status in UpdateNetwordStatus. Cleared
                // to null by DisconnectSoftAP and TryConnectNetworkAgain.
                this.Set("CurrentNetwork", ref _CurrentNetwork, value);
            }
        }

        /// <summary>
        /// VM的VIEW里使用的字段
        /// </summary>
        public string PersonalNetwrokName
        {
            get
            {
                // Built on every read from ManageNetwork.HostedNetworkName, with no backing field.
                // Bindings see a new name only when "PersonalNetwrokName" is raised by hand, as
                // the hosted-network start and stop paths do. For example, the name "Desk" gives
                // "Desk's network".
                return string.Format("{0}'s network", ManageNetwork.HostedNetworkName);
            }
        }

        public bool IsSoftAPNomadic
        {
            get
            {
                return _IsSoftAPNomadic;
            }
            set
            {
                this.Set("IsSoftAPNomadic", ref _IsSoftAPNomadic, value);
            }
        }

        /// <summary>
        /// 个人热点状态
        /// </summary>
        public SoftAPStatusType SoftAPStatus
        {
            get
            {
                return _SoftAPStatus;
            }
            set
            {
                // Runs only when the status actually changes. It first puts the flags back to
                // their defaults (unsupported hidden, status visible, nomadic true) and then
                // applies one override. If WLAN is unsupported, that branch wins whatever the
                // value. Creating shows the initializing text and clears IsSoftAPNomadic. Failed
                // with WLAN supported hides the status area. Idle and Created keep the defaults.
                if (this.Set("SoftAPStatus", ref _SoftAPStatus, value))
                {
                    IsSoftAPUnsupportedVisible = false;
                    IsSoftAPStatusVisible = true;
                    IsSoftAPNomadic = true;

                    {

                        if (!ManageNetwork.IsWlanSupported)
                        {
                            IsSoftAPUnsupportedVisible = true;
                            PersonalNetworkSSID = Resource.Text.ScanPC.Tips_hotspot_not_sup;
                            MetricsCollection.GetMetricsInstance().BtnClick("UF_UnSupportHotspot");
                        }
                        else if (value == SoftAPStatusType.Creating)
                        {
                            PersonalNetworkSSID = Resource.Text.ScanPC.Tips_Initializing;
                            IsSoftAPNomadic = false;
                        }
                        else if (value == SoftAPStatusType.Failed)
                        {
                            IsSoftAPStatusVisible = false;
                            MetricsCollection.GetMetricsInstance().BtnClick("UF_CreateHotspotFailed");
                        }
                    }
                    // Raised even when PersonalNetworkSSID itself did not change. CanCreateSoftAP
                    // is computed from SoftAPStatus, so its bindings must be told to read it again
                    // here.
                    this.RaisePropertyChanged("PersonalNetworkSSID");
                    this.RaisePropertyChanged("CanCreateSoftAP");
                }
            }
        }

        /// <summary>
        /// Cleared only by the SoftAPStatus setter for a Failed status while WLAN is supported.
        /// Every other status change sets it back to true.
        /// </summary>
        public bool IsSoftAPStatusVisible
        {
            get
            {
                return _IsSoftAPStatusVisible;
            }
            set
            {
                if (this.Set("IsSoftAPStatusVisible", ref _IsSoftAPStatusVisible, value))
                {
                    this.RaisePropertyChanged("IsSoftAPStatusVisible");
                }
            }
        }

        public bool IsSoftAPUnsupportedVisible
        {
            get
            {
                return _IsSoftAPUnsupportedVisible;
            }
            set
            {
                // IsSoftAPNomadic always mirrors the inverse of this flag, and it is assigned
                // before the change check, so it is reapplied even when the value is unchanged. In
                // the SoftAPStatus setter, writing false here turns nomadic true, and writing true
                // for unsupported WLAN turns it false again.
                IsSoftAPNomadic = !value;
                if (this.Set("IsSoftAPUnsupportedVisible", ref _IsSoftAPUnsupportedVisible, value))
                {
                    this.RaisePropertyChanged("IsSoftAPUnsupportedVisible");
                }
            }
        }

        /// <summary>
        /// NorvoMex设备列表
        /// </summary>
        public ObservableCollection<Device> Devices { get; set; }

        /// <summary>
        /// PC热点
        /// </summary>
        public ObservableCollection<Network> Networks { get; set; }

        /// <summary>
        /// 电脑网络和PC热点的集合
        /// </summary>
        public ObservableCollection<object> AllPCNetworks { get; set; }

        /// <summary>
        /// 手机热点
        /// </summary>
        public ObservableCollection<Network> MobileNetworks { get; set; }

        /// <summary>
        /// 手机热点和PC热点的集合
        /// </summary>
        public ObservableCollection<Network> MobileAndPCTempNetworks { get; set; }

        /// <summary>
        /// Reads are computed: true only when WLAN is supported and SoftAPStatus is Idle. A value
        /// written through the setter goes into _CanCreateSoftAP and does not change what the
        /// getter returns.
        /// </summary>
        public bool CanCreateSoftAP
        {
            get
            {
                return ManageNetwork.IsWlanSupported && SoftAPStatus == SoftAPStatusType.Idle;
            }
            set
            {
                if (this.Set("CanCreateSoftAP", ref _CanCreateSoftAP, value))
                {
                    this.RaisePropertyChanged("CanCreateSoftAP");
                }
            }
        }

        /// <summary>
        /// 实际上存放了热点字典中的密码
        /// </summary>
        public string PersonalNetworkPWD
        {
            // Starts as the device's stored hotspot password (field initializer) and is replaced
            // after a successful start in CreateSoftAP or StartHostedNetwork.
            get
            {
                return _PersonalNetworkPWD;
            }
            set
            {
                this.Set("PersonalNetworkPWD", ref _PersonalNetworkPWD, value);
            }
        }

        /// <summary>
        /// 实际上存放了热点字典中的SSID
        /// </summary>
        public string PersonalNetworkSSID
        {
            get
            {
                return _PersonalNetworkSSID;
            }
            set
            {
                // Written from thread-pool work items in StartHostedNetwork, so its notification
                // can be raised off the UI thread.
                if (this.Set("PersonalNetworkSSID", ref _PersonalNetworkSSID, value))
                {
                    this.RaisePropertyChanged("PersonalNetworkSSID");
                }
            }
        }

        #endregion

        #endregion properties

        #region commands

        private RelayCommand _UpdateStatus;

        public RelayCommand UpdateStatus
        {
            get
            {
                // Lets the view make bindings read CanCreateSoftAP again, since its
                // IsWlanSupported input raises no notification in this class.
                return _UpdateStatus ?? (_UpdateStatus = new RelayCommand(() =>
                {
                    this.RaisePropertyChanged(() => CanCreateSoftAP);
                }));
            }
        }

        private RelayCommand<bool> _EnableDiscover;

        public RelayCommand<bool> EnableDiscover
        {
            get
            {
                // With true it starts broadcast, search and listen, then acts on the three-state
                // IsHostedNetworkAvailable: null (not known yet) arms a one-shot recheck, true
                // starts the hosted network at once, false does nothing. With false it stops the
                // three and the hosted-network search but leaves a running hosted network up,
                // which only CloseSoftAP stops.
                return _EnableDiscover ?? (_EnableDiscover = new RelayCommand<bool>((enable) =>
                {
                    if (enable)
                    {
                        Discovery.StartBroadcast();
                        Discovery.StartSearch();
                        Discovery.StartListen();
                        if (!HostedNetworkHelper.IsHostedNetworkAvailable.HasValue)
                        {
                            // AutoReset false makes Elapsed fire once, 10 * 1000 = 10,000 ms
                            // later, on a thread-pool thread. time_Elapsed then rechecks
                            // availability.
                            System.Timers.Timer time = new System.Timers.Timer() { Interval = 10 * 1000, AutoReset = false };
                            time.Elapsed += time_Elapsed;
                            time.Start();
                        }
                        else if (HostedNetworkHelper.IsHostedNetworkAvailable.HasValue == true && HostedNetworkHelper.IsHostedNetworkAvailable.Value == true)
                        {
                            StartHostedNetwork(string.Empty);
                        }
                    }
                    else
                    {
                        Discovery.StopBroadcasting();
                        Discovery.StopSearching();
                        Discovery.StopListening();
                        ManageNetwork.StopSearchNorvomexHostedNetwork();
                    }
                }));
            }
        }

        private RelayCommand<string> _CreateSoftAP;

        public RelayCommand<string> CreateSoftAP
        {
            get
            {
                // Sets Creating at once on the calling thread, so the UI shows progress before the
                // slow start runs on the thread pool. This path does not go through
                // StartHostedNetwork or its isStartingHostedNetwork guard.
                return _CreateSoftAP ?? (_CreateSoftAP = new RelayCommand<string>((password) =>
                {
                    SoftAPStatus = SoftAPStatusType.Creating;

                    ThreadPool.QueueUserWorkItem((status) =>
                    {
                        // The second argument is true unless the password equals the SecureCode
                        // resource text. SoftAPStatus is assigned on the worker thread, so its
                        // setter, metrics call and notifications run there too.
                        SoftAPStatus = ManageNetwork.StartHostedNetworkWith(password,
                            !Resource.Text.WlanConnection.SecureCode.Equals(password)) ? SoftAPStatusType.Created : SoftAPStatusType.Failed;

                        if (SoftAPStatus == SoftAPStatusType.Created)
                        {
                            // Only a successful start replaces the shown password. A failed start
                            // leaves the previous one.
                            PersonalNetworkPWD = password;
                        }
                        else
                        {
                            SoftAPStatus = SoftAPStatusType.Failed;
                        }

                        this.RaisePropertyChanged("PersonalNetwrokName");
                        this.RaisePropertyChanged("PersonalNetworkSSID");
                    });
                }));
            }
        }

        private RelayCommand<string> _RestartSoftAP;
        public RelayCommand<string> RestartSoftAP
        {
            get
            {
                return _RestartSoftAP ?? (_RestartSoftAP = new RelayCommand<string>((password) =>
                {
                    // Clears the in-progress guard first. Only StartHostedNetwork sets it and only
                    // this command clears it, so without this line a restart after the first start
                    // would return early. An empty password makes StartHostedNetwork fall back to
                    // the stored hotspot password.
                    isStartingHostedNetwork = false;
                    StartHostedNetwork(password);

                }));
            }
        }

        private RelayCommand _CloseSoftAP;

        public RelayCommand CloseSoftAP
        {
            get
            {
                return _CloseSoftAP ?? (_CloseSoftAP = new RelayCommand(() =>
                {
                    // Idle is set first so CanCreateSoftAP turns true at once. The stop runs in
                    // the background, and the name and SSID notifications are raised after it
                    // finishes.
                    SoftAPStatus = SoftAPStatusType.Idle;
                    ThreadPool.QueueUserWorkItem((status) =>
                    {
                        ManageNetwork.StopHostedNetwork();

                        this.RaisePropertyChanged("PersonalNetwrokName");
                        this.RaisePropertyChanged("PersonalNetworkSSID");
                    });
                }));
            }
        }

        private RelayCommand<Network> _ConnectSoftAP;

        public RelayCommand<Network> ConnectSoftAP
        {
            get
            {
                return _ConnectSoftAP ?? (_ConnectSoftAP = new RelayCommand<Network>((network) =>
                {
                    // Marks the chosen entry as current and Connecting, and returns SoftAPStatus
                    // to Idle. The connect itself runs on the thread pool and is not awaited. Its
                    // real outcome arrives later through OnNetworkConnectionStatusChanged.
                    CurrentNetwork = network;
                    network.Status = NetWorkStatusType.Connecting;

                    SoftAPStatus = SoftAPStatusType.Idle;
                    ThreadPool.QueueUserWorkItem((status) =>
                    {
                        ManageNetwork.ConnectNetwork(network.SourceNetwork, network.Password);

                    });

                    // Meanwhile it builds a device from the network's avatar, name and IsPCLAN,
                    // hands it to the share page as its target, and sends null on
                    // "AutoConnectPreviousToken".
                    var sharePage = ServiceLocator.Current.GetInstance<ShareViewModel>();
                    var tmpDevice = new CoreDevice
                    {
                        Avatar = network.Avatar,
                        Name = network.SourceNetwork.Name,
                        IsPCLAN = network.IsPCLAN
                    };

                    sharePage.TargetDevice = new Device(tmpDevice);
                    // The flag is copied onto the wrapper explicitly, so the share page sees the
                    // same IsPCLAN as the chosen network.
                    sharePage.TargetDevice.IsPCLAN = tmpDevice.IsPCLAN;
                    this.MessengerInstance.Send<object>(null, "AutoConnectPreviousToken");

                }));
            }
        }

        private RelayCommand<Network> _DisconnectSoftAP;

        public RelayCommand<Network> DisconnectSoftAP
        {
            get
            {
                return _DisconnectSoftAP ?? (_DisconnectSoftAP = new RelayCommand<Network>((network) =>
                {
                    // The UI state is cleared at once. The actual disconnect runs in the
                    // background and is not awaited.
                    CurrentNetwork = null;
                    network.Status = NetWorkStatusType.Idle;
                    ThreadPool.QueueUserWorkItem((status) =>
                    {
                        ManageNetwork.DisconnectNetwork(network.SourceNetwork);
                    });
                }));
            }
        }

        private RelayCommand _TryConnectNetworkAgain;

        public RelayCommand TryConnectNetworkAgain
        {
            get
            {
                return _TryConnectNetworkAgain ?? (_TryConnectNetworkAgain = new RelayCommand(() =>
                {
                    // Only clears the current network so the view leaves the connecting state. It
                    // makes no network call and changes no entry's Status.
                    CurrentNetwork = null;
                }));
            }
        }

        private RelayCommand _TryCreateSoftAPAgain;

        public RelayCommand TryCreateSoftAPAgain
        {
            get
            {
                return _TryCreateSoftAPAgain ?? (_TryCreateSoftAPAgain = new RelayCommand(() =>
                {
                    // Going back to Idle makes the SoftAPStatus setter restore the default
                    // visibility flags, and CanCreateSoftAP becomes true if WLAN is supported.
                    SoftAPStatus = SoftAPStatusType.Idle;
                }));
            }
        }

        private RelayCommand _OpenDownloadFolder;

        public RelayCommand OpenDownloadFolder
        {
            get
            {
                return _OpenDownloadFolder ?? (_OpenDownloadFolder = new RelayCommand(() =>
                {
                    // Starts the configured save path directly. No existence check is made, so a
                    // missing path makes Process.Start throw.
                    Process.Start(new ProcessStartInfo(ConfigurationManager.CurrentConfiguration.SavePath));
                }));
            }
        }

        private RelayCommand _OpenAdapterNCPA;
        public RelayCommand OpenAdapterNCPA
        {
            get
            {
                return _OpenAdapterNCPA ?? (_OpenAdapterNCPA = new RelayCommand(() =>
                    {
                        // A modal dialog owned by the main window. ShowDialog blocks this command
                        // until the dialog closes.
                        Window window = new SoftAPUnspportWindow();
                        window.Owner = Application.Current.MainWindow;
                        window.ShowDialog();
                    }));
            }
        }

        #endregion commands

        #region variable temperary

        /// <summary>
        /// Name of the network last reported Connected. OnDeviceStatusChanged compares arriving
        /// device names with it to pick the auto-connect target.
        /// </summary>
        private string connectedNetworkName = string.Empty;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private string _CurrentConnectedWirelessNetworkSSID = "";
        private bool _IsAlreadyOrConnectingWirelessNetwork;
        private string _PCNetworkDescSubfix = "";
        private Network _CurrentNetwork;
        private bool _IsSoftAPNomadic = true;
        private SoftAPStatusType _SoftAPStatus;
        private bool _IsSoftAPStatusVisible = true;
        private bool _IsSoftAPUnsupportedVisible;
        private bool _CanCreateSoftAP = true;
        /// <summary>
        /// Read once from the local device singleton when the view model is built.
        /// </summary>
        private string _PersonalNetworkPWD = CoreLocalDevice.Instance.HotspotPWD;
        /// <summary>
        /// The initializing text is shown until the first hosted-network start sets a real SSID.
        /// </summary>
        private string _PersonalNetworkSSID = Resource.Text.ScanPC.Tips_Initializing;

        #endregion variable temperary

        /// <summary>
        /// Hooks all four event sources, then creates the collections. CheckWirelessConnected runs
        /// after the collections exist because it feeds OnNetworkConnectionStatusChanged, which
        /// searches MobileAndPCTempNetworks.
        /// </summary>
        public DiscoverViewModel(IDiscovery discovery, IManageNetwork manageNetwork, IServiceStatus serviceStatus, IMessenger messenger)
            : base(messenger)
        {
            Discovery = discovery;
            ManageNetwork = manageNetwork;
            ServiceStatus = serviceStatus;
            Discovery.DeviceStatusChanged += OnDeviceStatusChanged;
            ManageNetwork.NetworkAvailabilityChanged += OnNetworkChanged;
            ManageNetwork.NetworkConnectionStatusChanged += OnNetworkConnectionStatusChanged;
            ServiceStatus.ServiceStartedCompleted += OnServiceStartedCompleted;
            Devices = new ObservableCollection<Device>();
            Networks = new ObservableCollection<Network>();
            MobileNetworks = new ObservableCollection<Network>();
            MobileAndPCTempNetworks = new ObservableCollection<Network>();
            AllPCNetworks = new ObservableCollection<object>();

            CheckWirelessConnected();
            // When device info changes and WLAN is unsupported, the hotspot is marked unsupported.
            // _SoftAPStatus is written directly, skipping the setter, so its flag resets run and
            // no SoftAPStatus notification is raised. CanCreateSoftAP still reads false because
            // IsWlanSupported is false.
            CoreLocalDevice.Instance.DeviceInfoChanged += (object sender, EventArgs args) =>
                {
                    if (!ManageNetwork.IsWlanSupported)
                    {
                        IsSoftAPUnsupportedVisible = true;
                        PersonalNetworkSSID = Resource.Text.ScanPC.Tips_hotspot_not_sup;
                        _SoftAPStatus = SoftAPStatusType.Failed;
                        MetricsCollection.GetMetricsInstance().BtnClick("UF_UnSupportHotspot");
                    }
                };
        }

        /// <summary>
        /// Seeds the connection state at startup by replaying a Connected event for the adapter's
        /// current profile when the adapter is already connected.
        /// </summary>
        private void CheckWirelessConnected()
        {
            var wlanInterface = CoreLocalDevice.Instance.WirelessAdapter;
            if (wlanInterface != null && wlanInterface.InterfaceState == WlanInterfaceState.Connected)
            {
                // The profile name is passed as the SSID. The lookup in
                // OnNetworkConnectionStatusChanged matches on SSID, so an entry is found only when
                // the profile name equals the SSID, and the list may still be empty at this point.
                OnNetworkConnectionStatusChanged(wlanInterface.CurrentConnection.profileName, CoreNetworkConnectionStatus.Connected);
            }
        }

        #region data changed handler

        private void OnDeviceStatusChanged(CoreDevice device, CoreDeviceStatus status)
        {
            // Runs on the UI thread. Devices are matched by ID. Any exception is logged, and that
            // event is dropped.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        IMessenger messenger = ServiceLocator.Current.GetInstance<IMessenger>();
                        var existed = Devices.FirstOrDefault(d => d.SourceDevice.ID == device.ID);
                        // Absence removes the entry from both lists and sends the leave token. The
                        // value may be null if the device was never listed.
                        if (status == CoreDeviceStatus.Absence)
                        {
                            Devices.Remove(existed);
                            this.AllPCNetworks.Remove(existed);
                            messenger.Send(existed, "Hotspot_Leaved_Token");
                            return;
                        }

                        // A new device is wrapped and listed as a PC LAN entry. The exception is
                        // the device whose name matches the network just connected while
                        // autoConnectionFlag is armed: it is marked non-LAN and sent on
                        // "AutoConnectToken".
                        if (existed == null)
                        {
                            var newItem = new Device(device);
                            Devices.Add(newItem);
                            newItem.IsPCLAN = true;

                            // The flag is armed by a Connected status in UpdateNetwordStatus and
                            // cleared here, so only the first matching device triggers
                            // auto-connect. For example, after "Lab" connects, a device named
                            // "Lab" arriving next gets auto-connected. CompareTo(...) == 0 uses a
                            // culture-aware comparison.
                            if (autoConnectionFlag && connectedNetworkName.CompareTo(device.Name) == 0)
                            {
                                newItem.IsPCLAN = false;
                                autoConnectionFlag = false;
                                MessengerInstance.Send<Device>((Device)newItem, "AutoConnectToken");
                            }

                            this.AllPCNetworks.Add(newItem);
                            messenger.Send(newItem, "Hotspot_Arrived_Token");
                            return;
                        }

                        // Any other status for a known device just replaces its source data. The
                        // wrapper keeps its place in the list.
                        existed.SourceDevice = device;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                });
        }

        /// <summary>
        /// 扫描QRCODE过来的连接
        /// </summary>
        /// <param name="network"> </param>
        public void ConnectViaQR(CoreNetwork network)
        {
            // Joins only when the SSID equals the local AutoHostspotSSID, and skips ConnectNetwork
            // if the machine is already on that SSID. The connecting flag is set here and cleared
            // by a Connected status in UpdateNetwordStatus. The connect call runs on the calling
            // thread, which is the UI thread when called from OnNetworkChanged.
            if (network != null)
            {
                if (network.SSID.Equals(CoreLocalDevice.Instance.AutoHostspotSSID))
                {
                    connecting = true;
                    string selectedSSID = network.SSID;
                    if (string.IsNullOrEmpty(CoreLocalDevice.Instance.ConnectedWirelessSSID) ||
                        !CoreLocalDevice.Instance.ConnectedWirelessSSID.Equals(selectedSSID))
                    {
                        ManageNetwork.ConnectNetwork(network, string.Empty);
                    }
                }
            }
        }

        private void OnNetworkChanged(CoreNetwork network, bool existed)
        {
            // The existed argument is true when a network appears or is refreshed, and false when
            // it is gone. The body runs on the UI thread, and exceptions are logged.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
             {
                 try
                 {
                     IMessenger messenger = ServiceLocator.Current.GetInstance<IMessenger>();
                     // Matches on BSSID here, while connection-status updates match on SSID.
                     var existedNetwork = MobileAndPCTempNetworks.FirstOrDefault(n => n.SourceNetwork.BSSID == network.BSSID);
                     // Runs only for availability events that add or refresh a network, so a
                     // QR-announced auto-hotspot is joined as soon as it appears.
                     if (existed)
                     {
                         ConnectViaQR(network);
                     }
                     if (!existed)
                     {
                         // A gone network is removed from all four lists and announced with the
                         // leave token. The value may be null if it was never listed.
                         MobileAndPCTempNetworks.Remove(existedNetwork);
                         MobileNetworks.Remove(existedNetwork);
                         Networks.Remove(existedNetwork);

                         this.AllPCNetworks.Remove(existedNetwork);

                         messenger.Send(existedNetwork, "Hotspot_Leaved_Token");
                         return;
                     }

                     if (existedNetwork == null)
                     {
                         var newItem = new Network(network);
                         // A new entry takes its initial Status from the network's reported
                         // connection state, so a network already connected shows so at once.
                         UpdateNetwordStatus(network.ConnectionStatus, newItem);

                         // SSIDs starting with "F" go to MobileNetworks, unless they contain the
                         // local auto-hotspot SSID; those are kept only in MobileAndPCTempNetworks
                         // and announced nowhere. All other SSIDs are PC networks.
                         if (network.SSID.StartsWith("F"))
                         {
                             if (!network.SSID.Contains(CoreLocalDevice.Instance.AutoHostspotSSID))
                             {
                                 // Left null, the third state of bool?, which sets mobile entries
                                 // apart from PC networks (false) and discovered devices (true).
                                 newItem.IsPCLAN = default(bool?);
                                 MobileNetworks.Add(newItem);
                                 messenger.Send(newItem, "Hotspot_Arrived_Token");
                             }
                         }
                         else
                         {
                             newItem.IsPCLAN = false;
                             Networks.Add(newItem);
                             this.AllPCNetworks.Add(newItem);
                             messenger.Send(newItem, "Hotspot_Arrived_Token");
                         }

                         // Every new entry goes here, hidden ones included, so status lookups and
                         // the reset loop in UpdateNetwordStatus can reach it.
                         MobileAndPCTempNetworks.Add(newItem);
                         return;
                     }

                     // A known network keeps its wrapper and list position. Only its source data
                     // is replaced.
                     existedNetwork.SourceNetwork = network;
                 }
                 catch (Exception ex)
                 {
                     Logger.Error(ex);
                 }
             });
        }

        private void OnNetworkConnectionStatusChanged(string ssid, CoreNetworkConnectionStatus status)
        {
            // This call runs on the raising thread, not marshalled, so property changes here can
            // be raised off the UI thread. The list lookup below is marshalled to the UI thread.
            UpdateCurrentConnectedWirelessNetwork(status, ssid);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // ToList takes a snapshot before searching. The first SSID match is used, and a
                // null result is ignored by UpdateNetwordStatus.
                var coreNetwork = MobileAndPCTempNetworks.ToList().FirstOrDefault(n => n.SourceNetwork.SSID == ssid);
                UpdateNetwordStatus(status, coreNetwork);
            });
        }

        #endregion

        #region private method

        /// <summary>
        /// Starts the hosted network with the stored password only when the service reports a
        /// successful start.
        /// </summary>
        private void OnServiceStartedCompleted(bool status)
        {
            if (status)
            {
                StartHostedNetwork();
            }
        }

        /// <summary>
        /// The flag is set true first and then cleared for the ending states. Connecting keeps it
        /// true and blanks the SSID. Connected keeps it true only if the adapter confirms. Each
        /// write also resets PCNetworkDescSubfix: for Disconnected it goes ":" and then "". States
        /// that are not listed, such as Disconnectting, fall to default and clear it.
        /// </summary>
        private void UpdateCurrentConnectedWirelessNetwork(CoreNetworkConnectionStatus status, string networkssid)
        {
            ///连接成功之后自动展示显示+号按钮   
            IsAlreadyOrConnectingWirelessNetwork = true;

            switch (status)
            {
                case CoreNetworkConnectionStatus.Failed:
                case CoreNetworkConnectionStatus.NotConnected:
                case CoreNetworkConnectionStatus.Lossed:
                case CoreNetworkConnectionStatus.Connectable:
                case CoreNetworkConnectionStatus.Disconnected:
                    {
                        IsAlreadyOrConnectingWirelessNetwork = false;
                    }
                    break;

                case CoreNetworkConnectionStatus.Connecting:
                    {
                        CurrentConnectedWirelessNetworkSSID = "";
                    }
                    break;

                case CoreNetworkConnectionStatus.Connected:
                    {
                        var wlanInterface = CoreLocalDevice.Instance.WirelessAdapter;
                        // Checks with the adapter, so a Connected event the adapter does not
                        // confirm shows no SSID and clears the flag.
                        if (wlanInterface != null && wlanInterface.InterfaceState == WlanInterfaceState.Connected)
                        {
                            CurrentConnectedWirelessNetworkSSID = networkssid;
                        }
                        else
                        {
                            CurrentConnectedWirelessNetworkSSID = "";
                            IsAlreadyOrConnectingWirelessNetwork = false;
                        }
                    }
                    break;
                default:
                    IsAlreadyOrConnectingWirelessNetwork = false;
                    break;
            }
        }

        private void UpdateNetwordStatus(CoreNetworkConnectionStatus status, Network coreNetwork)
        {
            // A null entry, meaning the SSID is not in the lists, is ignored. Failed sticks:
            // Connected and disconnect-type states do not override it. Only a Connecting status or
            // the connect and disconnect commands move an entry out of Failed.
            if (coreNetwork != null)
            {
                switch (status)
                {
                    case CoreNetworkConnectionStatus.Connecting:
                        {
                            coreNetwork.Status = NetWorkStatusType.Connecting;
                        }
                        break;

                    case CoreNetworkConnectionStatus.Connected:
                        {
                            if (coreNetwork.Status != NetWorkStatusType.Failed)
                            {
                                // On success it records the name for device auto-connect, makes
                                // the entry current, sends false on "PopupToggleButtonCheckToken",
                                // arms autoConnectionFlag and clears connecting.
                                coreNetwork.Status = NetWorkStatusType.Connected;
                                connectedNetworkName = coreNetwork.SourceNetwork.Name;
                                CurrentNetwork = coreNetwork;
                                this.MessengerInstance.Send(false, "PopupToggleButtonCheckToken");
                                autoConnectionFlag = true;
                                connecting = false;
                                // For SSIDs starting with "F", a device with fixed type, port and
                                // endpoint values is built from the network's name and avatar, and
                                // sent on "AutoConnectToken" on the UI thread. Auto-connect then
                                // does not wait for discovery.
                                if (coreNetwork.SourceNetwork.SSID.StartsWith("F"))
                                {
                                    //生成热点的连接                                   
                                    var tmpDevice = new CoreDevice
                                    {
                                        ID = string.Empty,
                                        DeviceType = CoreDeviceType.Android,
                                        DownloadPort = "2999",
                                        Model = "Android",
                                        Name = coreNetwork.SourceNetwork.Name,
                                        Avatar = coreNetwork.Avatar,
                                        Status = CoreDeviceStatus.Live,
                                        OSType = "Android",
                                        EndPoints = new List<CoreEndPoint> { new CoreEndPoint("192.168.43.1") },
                                        CurrentEndPoint = new CoreEndPoint("192.168.43.1"),
                                    };


                                   
                                    // The local QR code mask is copied only when the local hotspot
                                    // SSID contains the part after the network SSID's first "-",
                                    // and the local device name equals the network name.
                                    if (CoreLocalDevice.Instance.HotspotSSID != null)
                                    {
                                        if (coreNetwork.SourceNetwork.SSID.Contains("-"))
                                        {
                                            // IndexOf finds the first hyphen and Substring keeps
                                            // everything after it, later hyphens included. For
                                            // example, "F-a-b" gives "a-b".
                                            var indexofsb = coreNetwork.SourceNetwork.SSID.IndexOf("-");
                                            var hotspotSSidAfterSubfix = coreNetwork.SourceNetwork.SSID.Substring(indexofsb + 1);
                                            //如果本地局域网的SSID包含最新的SSID,那么把自己的QRCODE信息发送过去
                                            if (CoreLocalDevice.Instance.HotspotSSID.Contains(hotspotSSidAfterSubfix) && ((CoreDevice)CoreLocalDevice.Instance).Name == tmpDevice.Name)
                                            {
                                                tmpDevice.QRCodeMask = ((CoreDevice)CoreLocalDevice.Instance).QRCodeMask;
                                            }
                                        }
                                    }

                                    var device = new Device(tmpDevice);
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        MessengerInstance.Send(device, "AutoConnectToken"));
                                }

                                this.curConnectedNetworkForHotspot = coreNetwork;
                                // On the UI thread, every other entry in a snapshot of the list is
                                // set back to Idle, so only the connected entry shows Connected.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var existed = this.MobileAndPCTempNetworks.ToList();
                                    foreach (var item in existed)
                                    {
                                        if (item == coreNetwork)
                                        {
                                            continue;
                                        }
                                        item.Status = NetWorkStatusType.Idle;
                                    }
                                });
                            }
                            else
                            {
                                // A Connected report for an entry already marked Failed leaves it
                                // Failed and only clears the connection flag, so the colon suffix
                                // disappears.
                                this.IsAlreadyOrConnectingWirelessNetwork = false;
                            }
                        }
                        break;

                    //如果背部的断开了，那么应该不重新连接PC，这个可能存在架设者未授权
                    case CoreNetworkConnectionStatus.Failed:
                    // Disconnect-type states return the entry to Idle, except a Failed entry,
                    // which keeps its state.
                    case CoreNetworkConnectionStatus.Disconnected:
                    case CoreNetworkConnectionStatus.Disconnectting:
                    case CoreNetworkConnectionStatus.NotConnected:
                        if (coreNetwork.Status != NetWorkStatusType.Failed)
                            coreNetwork.Status = NetWorkStatusType.Idle;

                        break;

                    // A lost connection marks the entry Failed and records it as the current
                    // hotspot network.
                    case CoreNetworkConnectionStatus.Lossed:
                        {
                            coreNetwork.Status = NetWorkStatusType.Failed;
                            this.curConnectedNetworkForHotspot = coreNetwork;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 启动个人NorvoMex热点
        /// </summary>
        private void StartHostedNetwork(string newPassword = "")
        {


            // Sets this thread's UI culture from App.cuf so resource texts read here use the app's
            // culture. The worker thread below sets it again for itself.
            Thread.CurrentThread.CurrentUICulture = App.cuf;

            // An empty password falls back to the stored hotspot password. This is resolved before
            // the guard.
            var currentPassword = CoreLocalDevice.Instance.HotspotPWD;
            if (string.IsNullOrEmpty(newPassword))
            {
                newPassword = currentPassword;
            }
            // Repeat calls return here until RestartSoftAP clears the flag, because this method
            // never resets it.
            if (isStartingHostedNetwork)
            {
                return;
            }

            MetricsCollection.GetMetricsInstance().BtnClick("UF_CreatingHotspot");

            isStartingHostedNetwork = true;
            // Creating is set on the calling thread before the background work, so the UI shows
            // progress at once.
            SoftAPStatus = SoftAPStatusType.Creating;

            //搜寻热点的一个代码
            try
            {
                // A failure to start the search is swallowed, so hosted-network creation still
                // goes ahead.
                ManageNetwork.StartSearchNorvomexHostedNetwork();
            }
            catch
            {
            }

            ThreadPool.QueueUserWorkItem((s) =>
                {
                    Thread.CurrentThread.CurrentUICulture = App.cuf;
                    // The second argument is always true here, unlike CreateSoftAP. On success the
                    // password and SSID are read back from the local device rather than taken from
                    // newPassword.
                    if (ManageNetwork.StartHostedNetworkWith(newPassword, true))
                    {
                        SoftAPStatus = SoftAPStatusType.Created;
                        PersonalNetworkPWD = CoreLocalDevice.Instance.HotspotPWD;
                        PersonalNetworkSSID = CoreLocalDevice.Instance.HotspotSSID;

                        MetricsCollection.GetMetricsInstance().BtnClick("UF_CreateHotspotSuccess");
                    }
                    else
                    {
                        SoftAPStatus = SoftAPStatusType.Failed;
                    }
                    // Raised on the worker thread whatever the outcome, so bindings read the
                    // hosted network name and SSID again.
                    this.RaisePropertyChanged("PersonalNetwrokName");
                    this.RaisePropertyChanged("PersonalNetworkSSID");
                });
        }

        private void time_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Fires once on a thread-pool thread. If availability is still unknown or false,
            // nothing starts and no new timer is armed. Otherwise StartHostedNetwork runs on this
            // worker thread.
            System.Timers.Timer time = sender as System.Timers.Timer;
            time.Stop();
            if (HostedNetworkHelper.IsHostedNetworkAvailable.HasValue == true && HostedNetworkHelper.IsHostedNetworkAvailable.Value == true)
            {
                StartHostedNetwork(string.Empty);
            }
        }

        #endregion
    }
}
