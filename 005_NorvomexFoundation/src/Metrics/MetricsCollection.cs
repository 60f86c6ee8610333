/*
 * Reports app usage, transfer and failure metrics through one shared instance from
 * GetMetricsInstance. Initialize and Cancel start and stop CoreDataCollection, which also receives
 * clicks, launches and activity time. Most other reporters pass two gates, isEnable and a non-null
 * metricCollectionAgent, then hand a list of number-keyed eVarElement values to LogEvent under a
 * numeric event id. Session reporters fill that list from the session's size, time and status, the
 * local device type, the peer's OS and WMI lookups of network adapters. Launch and package actions
 * can also be posted directly by MetricTestPoster on a pool thread and are retried once after 30
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Net.NetworkInformation;
using Evritra.QualityStats;
using System.Security.Cryptography;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using NLog;

namespace Norvomex.Foundation.Metrics
{
    /// <summary>
    /// Carries the outcome of a direct package-action post. Data holds the action type string, such
    /// as "Install" or "Uninstall". IsSuccessful is false if both attempts failed or the post
    /// threw.
    /// </summary>
    public class DataDirectSentEventArgs : EventArgs
    {
        public DataDirectSentEventArgs(bool isSuccessful, string data)
        {
            this.IsSuccessful = isSuccessful;
            this.Data = data;
        }

        public string Data { get; set; }

        public bool IsSuccessful { get; set; }
    }
    /// <summary>
    /// Beyla入口类，包含Beyla的操作
    /// </summary>
    public class MetricsCollection
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created eagerly when the type initializes. The constructor is private, so
        /// GetMetricsInstance is the only way in, and every caller shares the same agent and the
        /// same DataDirectSent subscribers.
        /// </summary>
        private static readonly MetricsCollection Instance = new MetricsCollection();
        /// <summary>
        /// Readonly, so it can be set only by an initializer or a constructor. Every LogEvent path
        /// below checks it for null first and skips its event when it is null.
        /// </summary>
        private readonly EvritraQualityStats metricCollectionAgent;

        private MetricsCollection()
        {

        }
        /// <summary>
        /// App version used by the direct posts. If reading or formatting
        /// CoreLocalDevice.Instance.Version throws, the catch falls through and str, still null,
        /// becomes an empty string.
        /// </summary>
        private string Version
        {
            get
            {
                string str = null;
                try
                {
                    return CoreLocalDevice.Instance.Version.ToString();
                }
                catch { }

                return str ?? "";
            }
        }

        public static MetricsCollection GetMetricsInstance()
        {
            return Instance;
        }

        /// <summary>
        /// call beyla init
        /// </summary>
        public void Initialize()
        {
            // Exceptions from CoreDataCollection start-up are logged and not rethrown, so a caller
            // cannot tell whether collection started.
            try
            {
                Logger.Trace("Beyla Initialize begin ");
                CoreDataCollection.Instance.Initialize();
                Logger.Trace("Beyla Initialize end ");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public void Cancel()
        {
            // Stops CoreDataCollection. Like Initialize, it only logs a failure.
            try
            {
                CoreDataCollection.Instance.Terminate();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Gate read by most reporting methods, and by App_Activity_time, before they build
        /// anything. The getter returns the constant false, so every branch guarded by it skips its
        /// work.
        /// </summary>
        private bool isEnable
        {
            get
            {
                return false;
            }
        }

        #region public function

        /// <summary>
        /// GetChannelInfo
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="updatechannel"></param>
        private void GetChannelInfo(ref string channel, ref string updatechannel)
        {
            // Overwrites a ref argument only when the configured value is non-empty, so the
            // caller's placeholder survives an empty setting: an empty UpgradeChannel leaves
            // "Upgrade channel is null" in place. If reading the configuration throws, the
            // exception is dropped and any value assigned before the throw stays.
            try
            {
                var configChannel = ConfigurationManager.CurrentConfiguration.Channel;
                if (!string.IsNullOrEmpty(configChannel))
                {
                    channel = configChannel;
                }
                var configUpdateChannel = ConfigurationManager.CurrentConfiguration.UpgradeChannel;
                if (!string.IsNullOrEmpty(configUpdateChannel))
                {
                    updatechannel = configUpdateChannel;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetSysteminfo
        /// </summary>
        /// <param name="mtm"></param>
        /// <param name="systemBrand"></param>
        /// <param name="systemSubBrand"></param>
        /// <param name="systemFamily"></param>
        private void GetSystemInformation(ref string mtm, 
            ref string systemBrand, 
            ref string systemSubBrand, 
            ref string systemFamily)
        {
            // Reads the first Win32_ComputerSystemProduct row from WMI and derives brand,
            // sub-brand and family from its Vendor and Version. With no rows, vendor and version
            // stay empty, giving an empty brand, sub-brand and family. A null Vendor or Version
            // makes ToLower or Contains throw; the catch logs it and leaves any outputs already
            // set.
            try
            {
                string version = "";
                string vendor = "";

                const string searchTarget = "SELECT * FROM Win32_ComputerSystemProduct";
                ObjectQuery objOquery = new ObjectQuery(searchTarget);
                ManagementObjectSearcher objMOS = new ManagementObjectSearcher("root\\CIMV2", objOquery.QueryString);
                foreach (ManagementObject objMO in objMOS.Get())
                {
                    mtm = objMO["Name"] as string;
                    version = objMO["Version"] as string;
                    vendor = objMO["Vendor"] as string;
                    break;
                }

                // Lower-casing makes the vendor match case-insensitive. For that vendor the brand
                // depends on whether Version contains "think"; for any other vendor the raw vendor
                // string becomes the brand.
                if (vendor.ToLower() == "evritra")
                {
                    if (version.ToLower().Contains("think"))
                    {
                        systemBrand = "Think";
                    }
                    else
                    {
                        systemBrand = "Idea";
                    }
                }
                else
                {
                    systemBrand = vendor;
                }

                // Splits at the first space: Version "Alpha Beta Gamma" gives sub-brand "Alpha"
                // and family "Beta Gamma". A Version with no space becomes the sub-brand, and the
                // family is empty.
                if (version.Contains(" "))
                {
                    systemSubBrand = version.Substring(0, version.IndexOf(" ", StringComparison.Ordinal));
                    systemFamily = version.Substring(version.IndexOf(" ", StringComparison.Ordinal) + 1);
                }
                else
                {
                    systemSubBrand = version;
                    systemFamily = "";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// ConstructDeviceTypeInfo
        /// </summary>
        /// <returns></returns>
        private string ConstructDeviceTypeInfo()
        {
            // Maps the local device type to the label sent as a report value. Any type not listed
            // is sent as "Unknown".
            string deviceType = "";
            switch (CoreLocalDevice.Instance.DeviceType)
            {
                case CoreDeviceType.Desktop:
                    deviceType = "PC_DESKTOP";
                    break;
                case CoreDeviceType.AllinOne:
                    deviceType = "PC_ALLINONE";
                    break;
                case CoreDeviceType.Notebook:
                    deviceType = "PC_NOTEBOOK";
                    break;
                case CoreDeviceType.Pad:
                    deviceType = "TABLET";
                    break;
                default:
                    deviceType = "Unknown";
                    break;
            }
            return deviceType;
        }

        /// <summary>
        /// ConstructTriggerTypeInfo
        /// </summary>
        /// <returns></returns>
        private string ConstructTriggerTypeInfo()
        {
            // Reads the shared static entrance type at the moment the report is built, so the
            // label is whatever the helper holds then. Any value other than the three listed stays
            // "Unknown".
            string result = "Unknown";
            switch (FileTransferEntranceHelper.entranceType)
            {
                case EntranceType.Send:
                    result = "Send";
                    break;
                case EntranceType.Receive:
                    result = "Receive";
                    break;
                case EntranceType.ConnectAndroid:
                    result = "ConnectAndroid";
                    break;
            }
            return result;
        }

        /// <summary>
        /// ConstructConnectTypeInfo
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string ConstructConnectTypeInfo(CoreContext context)
        {
            // Validates the context and then returns the same label for every context. A null
            // context throws; inside the session reporters this aborts the whole event before any
            // network lookup.
            if (context == null) throw new ArgumentNullException("context");
            
            return "Ipmulticast";
        }
        
        /// <summary>
        /// ConstructPeerDeviceOS
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string ConstructPeerDeviceOS(CoreContext context)
        {
            // Falls back to "OtherOS" when the peer device is missing or reports an empty OS type,
            // so the value sent is never null or empty.
            if (context == null) throw new ArgumentNullException("context");
            string peerDeviceOsType;
            if (context.TargetDevice != null && (!string.IsNullOrEmpty(context.TargetDevice.OSType)))
            {
                peerDeviceOsType = context.TargetDevice.OSType;
            }
            else
            {
                peerDeviceOsType = "OtherOS";
            }
            return peerDeviceOsType;
        }
        
        /// <summary>
        /// ConstructTransferResult
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static string ConstructTransferResult(CoreItemInfo item)
        {
            // Only the Error status counts as a failure; any other status reports "Success". A
            // null item throws before the check.
            string result = "Success";

            if (item.Status == CoreItemStatus.Error)
            {
                result = "Failure-Transfer";
            }
            return result;
        }

        /// <summary>
        /// GetFileSizeRange
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        private string GetFileSizeRange(double fileSize)
        {
            // Expects a size in megabytes, since callers divide bytes by 1048576. Each range
            // includes its lower bound: 5.5 gives "1-10MB", exactly 1024 gives "1-4GB", and 4096
            // or more gives "More than 4GB". Negative values give "0-1MB", and NaN fails every
            // comparison and also keeps the "0-1MB" default.
            string sizeRange = "0-1MB";
            if (fileSize < 1)
                sizeRange = "0-1MB";
            else if (fileSize >= 1 && fileSize < 10)
                sizeRange = "1-10MB";
            else if (fileSize >= 10 && fileSize < 100)
                sizeRange = "10-100MB";
            else if (fileSize >= 100 && fileSize < 1024)
                sizeRange = "100MB-1GB";
            else if (fileSize >= 1024 && fileSize < 4096)
                sizeRange = "1-4GB";
            else if (fileSize >= 4096)
                sizeRange = "More than 4GB";
            return sizeRange;
        }

        /// <summary>
        /// GetWiredNetworkCardInfo
        /// </summary>
        /// <returns></returns>
        private string GetWiredNetworkCardInfo()
        {
            // Finds an adapter from the NetConnectionStatus-filtered WMI list whose Name exactly
            // equals a .NET NetworkInterface Description of type Ethernet. It returns
            // "vendor;rest-of-name;" followed by that adapter's driver versions. For Name "Vendor
            // Gigabit Adapter" with driver version "X", the result is "Vendor;Gigabit Adapter;X".
            // Nothing here catches, so a null Name, Manufacturer or DriverVersion throws to the
            // caller.
            string wiredInfo = "No Wired NetWork Card Available";
            // 获取所有网络接口
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            // 通过SelectQuery筛选当前可用的网卡设备
            var searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_NetworkAdapter Where NetConnectionStatus = 2"));

            foreach (ManagementObject mo in searcher.Get())
            {
                string name = mo["Name"].ToString();
                // The comparison is exact and case-sensitive; only a manufacturer of exactly
                // "Microsoft" is skipped.
                if (!mo["Manufacturer"].ToString().Equals("Microsoft"))
                {
                    foreach (NetworkInterface ni in nics)
                    {
                        // When several adapters match, each later one overwrites wiredInfo, so the
                        // last match in WMI order is reported. The break only ends the interface
                        // scan for the current adapter.
                        if (ni.Description.Equals(name) && ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            int pos = name.IndexOf(" ");
                            string vendor = pos < 0 ? name : name.Substring(0, pos);
                            string managedname = pos < 0 ? "" : name.Substring(pos + 1);
                            wiredInfo = vendor + ";" + managedname + ";";
                            // Backslashes and single quotes are escaped so the name stays inside
                            // the quoted WQL string literal.
                            string escapedName = name.Replace("\\", "\\\\").Replace("'", "\\'");
                            ManagementObjectSearcher isearcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_PnPSignedDriver where deviceclass = 'net' and Devicename ='" + escapedName + "'"));

                            foreach (ManagementObject imo in isearcher.Get())
                            {
                                // Driver versions from every matching driver record are appended
                                // with no separator between them.
                                wiredInfo += imo["DriverVersion"].ToString();
                            }
                            isearcher.Dispose();
                            break;
                        }
                    }

                }
            }
            searcher.Dispose();
            return wiredInfo;
        }

        /// <summary>
        /// GetWirelessNetworkCardInfo
        /// </summary>
        /// <returns></returns>
        private string GetWirelessNetworkCardInfo()
        {
            // Same search as GetWiredNetworkCardInfo but for interfaces of type Wireless80211,
            // with the same result format, last-match rule and escaping.
            string wirelessInfo = "No Wireless NetWork Card Available";

            // 获取所有网络接口
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            // 通过SelectQuery筛选当前可用的网卡设备
            var searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_NetworkAdapter Where NetConnectionStatus = 2"));

            foreach (ManagementObject mo in searcher.Get())
            {
                string name = mo["Name"].ToString();
                if (!mo["Manufacturer"].ToString().Equals("Microsoft"))
                {
                    foreach (NetworkInterface ni in nics)
                    {
                        if (ni.Description.Equals(name) && ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            int pos = name.IndexOf(" ");
                            string vendor = pos < 0 ? name : name.Substring(0, pos);
                            string managedname = pos < 0 ? "" : name.Substring(pos + 1);
                            wirelessInfo = vendor + ";" + managedname + ";";

                            string escapedName = name.Replace("\\", "\\\\").Replace("'", "\\'");
                            ManagementObjectSearcher isearcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_PnPSignedDriver where deviceclass = 'net' and Devicename ='" + escapedName + "'"));

                            foreach (ManagementObject imo in isearcher.Get())
                            {
                                wirelessInfo += imo["DriverVersion"].ToString();
                            }
                            isearcher.Dispose();
                            break;
                        }
                    }

                }
            }
            searcher.Dispose();
            return wirelessInfo;
        }

        /// <summary>
        /// BtnClick
        /// </summary>
        /// <param name="btnName"></param>
        public void BtnClick(string btnName)
        {
            // The try covers only the queuing of the work item. Both tracking calls run later on a
            // pool thread, in order, with btnName captured by the lambda, so exceptions they throw
            // are not logged here.
            try
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    CoreDataCollection.Instance.TrackEvent(btnName);
                    UmengSDK.UmengAnalytics.TrackEvent(btnName);
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// MetricStatusChange
        /// </summary>
        /// <param name="isEnable"></param>
        public void MetricStatusChange(bool isEnable)
        {
            // Unlike most reporters, this method is not gated by isEnable, only by the agent. The
            // channel strings start as placeholders, which GetChannelInfo replaces only with
            // non-empty configured values.
            try
            {
                if (this.metricCollectionAgent != null)
                {
                    //get default channel and update channel
                    string channel = "Channel is null";
                    string updateChannel = "Upgrade channel is null";
                    GetChannelInfo(ref channel, ref updateChannel);
                    var argList = new List<eVarElement>
                    {
                        new eVarElement(21, isEnable ? "Enable" : "Disable"),

                        new eVarElement(26, channel),
                        new eVarElement(46, updateChannel),
                    };
                    this.metricCollectionAgent.LogEvent(2, argList.ToArray(), EventPriority.LOW);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Launch App
        /// </summary>
        public void LaunchApp()
        {
            // CoreDataCollection.LaunchApp runs first and unconditionally. The agent event and the
            // direct post follow only when isEnable is true and the agent exists.
            try
            {
                CoreDataCollection.Instance.LaunchApp();
                if (isEnable)
                {
                    //get default channel and update channel
                    if (this.metricCollectionAgent != null)
                    {
                        var channel = "Channel is null";
                        var updateChannel = "Upgrade channel is null";
                        GetChannelInfo(ref channel, ref updateChannel);

                        var argList = new List<eVarElement>();
                        argList.Add(new eVarElement(20, "Open"));
                        argList.Add(new eVarElement(26, channel));
                        argList.Add(new eVarElement(46, updateChannel));
                        this.metricCollectionAgent.LogEvent(1, argList.ToArray(), EventPriority.LOW);

                        // The direct post runs on a pool thread so the 30-second wait before the
                        // single retry does not block the caller. Version is read again for each
                        // attempt, and a second failure is only traced.
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            //send data directly
                            bool isSuccessful = MetricTestPoster.SendAppActionData("NorvoMex", Version,
                                    "YOUR_APP_ID",
                                    "Open");

                            if (!isSuccessful)
                            {
                                Logger.Trace("MetricTestPoster.SendData one Failure");
                                Thread.Sleep(30000);
                                isSuccessful = MetricTestPoster.SendAppActionData("NorvoMex", Version,
                                    "YOUR_APP_ID",
                                    "Open");
                                if (!isSuccessful)
                                {
                                    Logger.Trace("MetricTestPoster.SendData two Failure");
                                }
                            }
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
        /// ItemClick
        /// </summary>
        /// <param name="itemName"></param>
        public void ItemClick(string itemName)
        {
        }

        /// <summary>
        /// ChangeSettings
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void ChangeSettings(string name, string value)
        {
            // Logs the setting name and value as two elements under event 3, passing both strings
            // through unchanged.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        argList.Add(new eVarElement(24, name));
                        argList.Add(new eVarElement(25, value));
                        this.metricCollectionAgent.LogEvent(3,
                            argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// DiscoverDevice
        /// </summary>
        /// <param name="deviceNum"></param>
        /// <param name="isSender"></param>
        public void DiscoverDevice(int deviceNum, bool isSender)
        {
        }

        /// <summary>
        /// CreateSoftAP
        /// </summary>
        /// <param name="result"></param>
        public void CreateSoftAP(bool result)
        {
            // The bool result is reduced to "OK" or "Fail" before it is sent.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        argList.Add(new eVarElement(55, "CreateSoftAP"));
                        argList.Add(new eVarElement(56, result ? "OK" : "Fail"));
                        this.metricCollectionAgent.LogEvent(15, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// JoinSoftAP
        /// </summary>
        /// <param name="result"></param>
        public void JoinSoftAP(string result)
        {
            // Shares event 15 and its element keys with CreateSoftAP. The element keyed 55 tells
            // the two actions apart, and the result string goes through unchanged.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        argList.Add(new eVarElement(55, "JoinSoftAP"));
                        argList.Add(new eVarElement(56, result));
                        this.metricCollectionAgent.LogEvent(15, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// SecureModeSetting
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="mode"></param>
        public void SecureModeSetting(string stage, string mode)
        {
            // The first parameter, stage, goes under key 58 and mode under key 57, added in that
            // order.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        argList.Add(new eVarElement(58, stage));
                        argList.Add(new eVarElement(57, mode));
                        this.metricCollectionAgent.LogEvent(16, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Buckets a duration in seconds into a coarse label and sends it through
        /// CoreDataCollection rather than the agent. A parse failure leaves time at 0, so "abc" or
        /// null becomes "&lt;5s", as does any negative value. "45" becomes "&lt;60s", "299" becomes
        /// "&lt;5m" and "300" becomes "&gt;5m".
        /// </summary>
        public void App_Activity_time(string second)
        {
            try
            {
                if (isEnable)
                {
                    var time = 0;
                    int.TryParse(second, out time);
                    if (time < 5)
                    {
                        second = "<5s";
                    }
                    else if (time < 10)
                    {
                        second = "<10s";
                    }
                    else if (time < 30)
                    {
                        second = "<30s";
                    }
                    else if (time < 60)
                    {
                        second = "<60s";
                    }
                    else if (time < 300)
                    {
                        second = "<5m";
                    }
                    else
                    {
                        second = ">5m";
                    }

                    // The bucket label, not the raw number, is sent as the single Activity_time
                    // parameter.
                    var eventList = new List<EventParam>();
                    var param = new EventParam();
                    param.Name = "Activity_time";
                    param.Value = second;
                    eventList.Add(param);

                    var eventName = "Activity_time";
                    CoreDataCollection.Instance.TrackEvent(eventName, eventList);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// SendFile
        /// </summary>
        /// <param name="item"></param>
        public void SendFile(CoreItemInfo item)
        {
        }

        /// <summary>
        /// ScanFailure
        /// </summary>
        /// <param name="errorCode"></param>
        public void ScanFailure(string errorCode)
        {
            // Reports a scan failure under event 4 with the caller's error code and the entrance
            // label read at call time.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        // id
                        argList.Add(new eVarElement(36, "Failure-scan"));

                        // Error code
                        argList.Add(new eVarElement(39, errorCode));

                        // Trigger the entrance
                        string entrance = ConstructTriggerTypeInfo();
                        argList.Add(new eVarElement(50, entrance));

                        this.metricCollectionAgent.LogEvent(4, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// SendConnectFailure
        /// </summary>
        public void ConnectFailure()
        {
            // Both adapter lookups run WMI queries synchronously on the caller's thread before the
            // event is logged. If either throws, the matching "Success" trace is never written, no
            // event is logged, and the catch logs the exception.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        // Event
                        argList.Add(new eVarElement(36, "Failure-connect"));

                        // get wired NetworkCard
                        Logger.Trace("Get Connect_Failure Wired Info");
                        string wiredList = GetWiredNetworkCardInfo();
                        Logger.Trace("Get Connect_Failure Wired Info Success！");
                        argList.Add(new eVarElement(27, wiredList));

                        // get wireless NetworkCard
                        Logger.Trace("Get Connect_Failure Wireless Info");
                        string wirelessList = GetWirelessNetworkCardInfo();
                        Logger.Trace("Get Connect_Failure Wireless Info Success");
                        argList.Add(new eVarElement(28, wirelessList));

                        this.metricCollectionAgent.LogEvent(17, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        ///上报session信息（发送端）
        /// </summary>
        /// <param name="session"></param>
        internal void SendSessionAction(CoreSession session)
        {
            // Builds the sender-side session event, id 12, adding values in a fixed order. A null
            // session or session.Context throws inside the try, so the exception is logged and no
            // event goes out.
            try
            {
                if (this.isEnable)
                {
                    Logger.Trace("Enter Send Session Arg List, start to process Send Session！");
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();

                        // send actionid
                        argList.Add(new eVarElement(30, "Individual"));

                        // Get total size
                        double fileSize = Math.Round(session.ItemsLength / 1048576.0, 3);
                        // fileSize is the byte count in megabytes, kept to three decimals. The
                        // total sent is that value rounded to a whole megabyte with Math.Round's
                        // default to-even rule, so 2,621,440 bytes (2.5 MB) is sent as "2" and
                        // 3,670,016 bytes (3.5 MB) as "4".
                        string fileSizeTotal = ((long)Math.Round(fileSize, 0)).ToString();

                        // Get the total file number
                        argList.Add(new eVarElement(40, session.ItemsCount.ToString()));

                        // Get total cost
                        argList.Add(new eVarElement(42, fileSizeTotal));

                        // Get size range
                        string sizeRange = GetFileSizeRange(fileSize);
                        // The range uses the three-decimal megabytes, not the rounded total, so
                        // 1,572,864 bytes (1.5 MB) falls in "1-10MB" while its total is sent as
                        // "2".
                        argList.Add(new eVarElement(47, sizeRange));

                        // Get spend time
                        string costTime = ((long)Math.Round(session.TimeElapsed.ToMilliSecond(), 0)).ToString();
                        // The elapsed milliseconds are rounded to even before the cast rather than
                        // truncated, so 1235.5 is sent as "1236".
                        argList.Add(new eVarElement(44, costTime));

                        // Get desktopsender info
                        string deviceType = ConstructDeviceTypeInfo();
                        argList.Add(new eVarElement(33, deviceType));

                        // Get peer client connect
                        string connectType = ConstructConnectTypeInfo(session.Context);
                        argList.Add(new eVarElement(32, connectType));

                        // Get peer client OS
                        string peerDeviceOs = ConstructPeerDeviceOS(session.Context);
                        argList.Add(new eVarElement(29, peerDeviceOs));

                        Logger.Trace("get send session wired info");
                        // get wired NetworkCard
                        string wiredList = GetWiredNetworkCardInfo();
                        Logger.Trace("get send session wired info success");
                        argList.Add(new eVarElement(27, wiredList));

                        Logger.Trace("get send session wireless info");
                        // get wireless NetworkCard
                        string wirelessList = GetWirelessNetworkCardInfo();
                        Logger.Trace("get send session wireless info success");
                        argList.Add(new eVarElement(28, wirelessList));

                        // Only a Failed status is sent as "Failure"; any other status is sent as
                        // "Success".
                        argList.Add(new eVarElement(43, session.Status == CoreSessionStatus.Failed ? "Failure" : "Success"));

                        argList.Add(new eVarElement(50, "Send"));

                        this.metricCollectionAgent.LogEvent(12, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// ReceiveFile
        /// </summary>
        /// <param name="context"></param>
        /// <param name="item"></param>
        /// <param name="success"></param>
        internal void ReceiveFile(CoreContext context, CoreItemInfo item, bool success)
        {
        }

        /// <summary>
        /// FeedBack
        /// </summary>
        /// <param name="Level"></param>
        public void FeedBack(string Level)
        {
            // Sends the feedback level string unchanged as the only element of event 14.
            try
            {
                if (isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();
                        argList.Add(new eVarElement(52, Level));
                        this.metricCollectionAgent.LogEvent(14, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Same shape as ScanFailure: the fixed failure id element, the error code, then the
        /// entrance label read at call time, logged under event 5.
        /// </summary>
        public void BoardcastFailure(string errorCode)
        {
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>
                        {
                            // id
                            new eVarElement(36, "Failure-boardcast"),

                            // Error code
                            new eVarElement(39, errorCode)
                        };

                        // Trigger the entrance
                        String entrance = ConstructTriggerTypeInfo();
                        argList.Add(new eVarElement(50, entrance));

                        this.metricCollectionAgent.LogEvent(5, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 上报session
        /// </summary>
        /// <param name="session"></param>
        internal void ReceiveSessionAction(CoreSession session)
        {
            // Mirrors SendSessionAction step for step, with the same size rounding, range and
            // network lookups. It tags the entrance as "Receive" and logs under event 13.
            try
            {
                if (this.isEnable)
                {
                    Logger.Trace("enter receive session arg list, start to process receive session！");
                    if (this.metricCollectionAgent != null)
                    {

                        var argList = new List<eVarElement>
                        {
                            // send actionid
                            new eVarElement(30, "Individual")
                        };

                        // Get total size
                        double fileSize = Math.Round(session.ItemsLength / 1048576.0, 3);
                        string fileSizeTotal = ((long)Math.Round(fileSize, 0)).ToString();

                        // Get the total file number
                        argList.Add(new eVarElement(40, session.ItemsCount.ToString()));

                        // Get total cost
                        argList.Add(new eVarElement(42, fileSizeTotal));

                        // Get size range
                        string sizeRange = GetFileSizeRange(fileSize);
                        argList.Add(new eVarElement(47, sizeRange));

                        // Get spend time
                        string costTime = ((long)Math.Round(session.TimeElapsed.ToMilliSecond(), 0)).ToString();
                        argList.Add(new eVarElement(44, costTime));

                        // Get desktopsender info
                        string deviceType = ConstructDeviceTypeInfo();
                        argList.Add(new eVarElement(33, deviceType));

                        // Get peer client connect
                        string connectType = ConstructConnectTypeInfo(session.Context);
                        argList.Add(new eVarElement(32, connectType));

                        // Get peer client OS
                        string peerDeviceOs = ConstructPeerDeviceOS(session.Context);
                        argList.Add(new eVarElement(29, peerDeviceOs));

                        Logger.Trace("get receive session wired info");
                        // get wired NetworkCard
                        string wiredList = GetWiredNetworkCardInfo();
                        Logger.Trace("get receive session wired info success");
                        argList.Add(new eVarElement(27, wiredList));

                        Logger.Trace("get receive session wireless info");
                        // get wireless NetworkCard
                        string wirelessList = GetWirelessNetworkCardInfo();
                        Logger.Trace("get receive session wireless info success");
                        argList.Add(new eVarElement(28, wirelessList));

                        argList.Add(new eVarElement(43, session.Status == CoreSessionStatus.Failed ? "Failure" : "Success"));

                        argList.Add(new eVarElement(50, "Receive"));

                        this.metricCollectionAgent.LogEvent(13, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// update success
        /// </summary>
        /// <param name="oldVersion">old version</param>
        /// <param name="newVersion">to new version</param>
        public void UpdateSuccess(string oldVersion, string newVersion)
        {
            // The version element joins both arguments with " to ", so "a" and "b" give "a to b".
            // Concatenation treats a null argument as empty.
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var updateVersion = oldVersion + " to " + newVersion;
                        var argList = new List<eVarElement>();

                        argList.Add(new eVarElement(23, "Success"));

                        argList.Add(new eVarElement(22, updateVersion));
                        this.metricCollectionAgent.LogEvent(11, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// update failue
        /// </summary>
        /// <param name="oldVersion">old version</param>
        /// <param name="newVersion">new version</param>
        /// <param name="reason">update failed reason</param>
        public void UpdateFailure(string oldVersion, string newVersion, string reason)
        {
            // Shares event 11 with UpdateSuccess and differs only in the result element,
            // "Failure-" followed by reason. A null reason yields just "Failure-".
            try
            {
                if (this.isEnable)
                {
                    if (this.metricCollectionAgent != null)
                    {
                        var updateVersion = oldVersion + " to " + newVersion;
                        var argList = new List<eVarElement>();

                        argList.Add(new eVarElement(23, "Failure-" + reason));

                        argList.Add(new eVarElement(22, updateVersion));
                        this.metricCollectionAgent.LogEvent(11, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Raised only by direct install or uninstall reports. It fires on the pool thread that
        /// made the post, after both attempts or after an exception, so handlers run off the
        /// caller's thread.
        /// </summary>
        public event EventHandler<DataDirectSentEventArgs> DataDirectSent;

        /// <summary>
        /// Forces IsCollectMetrics to true for the report call and then restores the old value.
        /// With toReportDirectly true the post is only queued, so the flag is restored as soon as
        /// queuing returns, not when the post finishes.
        /// </summary>
        public void InstallAppPackage(bool toReportDirectly)
        {
            var oldIsCollectMetrics = ConfigurationManager.CurrentConfiguration.IsCollectMetrics;
            ConfigurationManager.CurrentConfiguration.IsCollectMetrics = true;
            this._ReportAppPackageAction(toReportDirectly, "Install");
            ConfigurationManager.CurrentConfiguration.IsCollectMetrics = oldIsCollectMetrics;
        }

        /// <summary>
        /// Unlike InstallAppPackage, this leaves IsCollectMetrics as configured.
        /// </summary>
        public void UninstallAppPackage(bool toReportDirectly)
        {
            this._ReportAppPackageAction(toReportDirectly, "Uninstall");
        }

        #endregion

        /// <summary>
        /// Direct mode posts through MetricTestPoster on a pool thread and does not need
        /// metricCollectionAgent. Otherwise the action type is logged to the agent under event 1
        /// and key 20, the same event and key LaunchApp uses for "Open".
        /// </summary>
        private void _ReportAppPackageAction( bool toReportDirectly, string actionType)
        {
            try
            {
                if (this.isEnable)
                {
                    if (toReportDirectly)
                    {
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            bool isSuccessful = false;
                            // Turns any exception from the post into a failed result, so the
                            // finally block still reports an outcome to DataDirectSent.
                            try
                            {
                                //send data directly
                                isSuccessful = MetricTestPoster.SendAppActionData("NorvoMex", Version,
                                    "YOUR_APP_ID",
                                    actionType);

                                if (!isSuccessful)
                                {
                                    Logger.Trace("MetricTestPoster.SendAppPackageActionData one Failure");
                                    // The wait happens on the pool thread, so after a double
                                    // failure the handlers fire at least 30 seconds after the
                                    // first attempt.
                                    Thread.Sleep(30000);
                                    isSuccessful = MetricTestPoster.SendAppActionData("NorvoMex", Version,
                                        "YOUR_APP_ID",
                                        actionType);
                                    if (!isSuccessful)
                                    {
                                        Logger.Trace("MetricTestPoster.SendData two Failure");
                                    }
                                }
                            }
                            catch
                            {
                                isSuccessful = false;
                            }
                            finally
                            {
                                // Copying the delegate to a local before the null check keeps a
                                // handler removed between the check and the call from causing a
                                // NullReferenceException. Data carries the action type.
                                var tmp = this.DataDirectSent;
                                if (tmp != null)
                                {
                                    tmp(this, new DataDirectSentEventArgs(isSuccessful, actionType));
                                }
                            }
                        });
                    }
                    else if (this.metricCollectionAgent != null)
                    {
                        var argList = new List<eVarElement>();
                        argList.Add(new eVarElement(20, actionType));
                        this.metricCollectionAgent.LogEvent(1, argList.ToArray(), EventPriority.LOW);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }            
        }
    }
}
