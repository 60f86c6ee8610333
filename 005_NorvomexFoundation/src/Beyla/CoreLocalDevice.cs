/*
 * Gathers the device and application facts that head every telemetry message, once, when the
 * static instance is first used. The private constructor fills the inherited MessageHeader
 * properties from the core device record, the configuration, culture settings and WMI. Each
 * Protocol.Message then copies them through the MessageHeader(CoreLocalDevice) constructor. The
 * values are not refreshed afterwards, so later culture or hardware changes do not show up in
 * messages.
 */
using System.Management;
using System.Threading;
using Norvomex.Foundation.Beyla.Protocol;
using System;
using System.Globalization;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Beyla
{
    public class CoreLocalDevice : MessageHeader
    {
        private static readonly CoreLocalDevice instance;
        private const int sdkVersion = 102;
        private const string appToken = "YOUR_APP_TOKEN";
        private const string appId = "YOUR_APP_ID";
        public static CoreLocalDevice Instance
        {
            get
            {
                return instance;
            }
        }

        static CoreLocalDevice()
        {
            instance = new CoreLocalDevice();
        }

        private CoreLocalDevice()
        {
            Sdk_Ver = sdkVersion;
            // Offset in milliseconds. BaseUtcOffset leaves out daylight saving, so a zone at UTC+8
            // gives 28800 * 1000 = 28800000 all year.
            Time_Zone = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds * 1000;
            // A new GUID for each process run, in 32-digit form without hyphens.
            PId = Guid.NewGuid().ToString("N");
            App_Token = appToken;
            App_Id = appId;
            // The core device ID with a "u." prefix.
            Device_Id = GetDeviceId();
            Device_Id_Type = "uuid";
            Release_Channel = GetChannel();
            App_Ver_Name = GetAppVer().ToString();
            var appver = GetAppVer();
            // Each part is shifted to its own digits and the results are summed. For example,
            // 3.2.x.5 gives 300000000 + 2000000 + 5000 = 302005000, and 3.12.x.5 gives 312005000.
            // The Build part is not used.
            int ss1 = appver.Major * 100000000;
            int ss2 = appver.Minor * 1000000;
            int ss3 = appver.Revision * 1000;
            // The parts stay apart only while Minor is below 100 and Revision is below 1000, and a
            // Major of 22 or more overflows int. A version with fewer than four parts has Revision
            // -1, so 3.2 gives 300000000 + 2000000 - 1000 = 301999000.
            int appCode = ss1 + ss2 + ss3;
            App_Ver_Code = appCode;
            OS_Name = "windows";
            OS_Ver = Environment.OSVersion.Version.ToString();
            // Taken from the culture of the thread that first touches Instance.
            Language = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            Country = RegionInfo.CurrentRegion.Name;
            Manufacture = GetManufacture();
            Device_Model = GetDeviceModel();
            Resolution = GetResolution();
            Net_Type = GetNetType();
        }

        private string GetDeviceId()
        {
            return string.Format("u.{0}", Core.CoreLocalDevice.Instance.ID);
        }

        private string GetChannel()
        {
            return ConfigurationManager.CurrentConfiguration.Channel;
        }

        private Version GetAppVer()
        {
            return Core.CoreLocalDevice.Instance.Version;
        }

        /// <summary>
        /// Reads the Vendor of the first Win32_ComputerSystemProduct instance and stops after it.
        /// Any exception, including a missing or null property, leaves "Unknown".
        /// </summary>
        private string GetManufacture()
        {
            string manufacture = "Unknown";
            try
            {
                using (var productClass = new ManagementClass("Win32_ComputerSystemProduct"))
                using (var instances = productClass.GetInstances())
                foreach (ManagementObject item in instances)
                {
                    using (item)
                    {
                        manufacture = item["Vendor"].ToString();
                    }
                    break;
                }
            }
            catch
            { }
            return manufacture;
        }

        /// <summary>
        /// Uses the same WMI class as GetManufacture but reads its Version property, with "Unknown"
        /// on any exception.
        /// </summary>
        private string GetDeviceModel()
        {
            string manufacture = "Unknown";
            try
            {
                using (var productClass = new ManagementClass("Win32_ComputerSystemProduct"))
                using (var instances = productClass.GetInstances())
                foreach (ManagementObject item in instances)
                {
                    using (item)
                    {
                        manufacture = item["Version"].ToString();
                    }
                    break;
                }
            }
            catch
            { }
            return manufacture;
        }

        private string GetResolution()
        {
            // Returns a fixed string; the screen is not measured.
            return "960x480";
        }

        private int GetNetType()
        {
            // The network type is always reported as 0.
            return 0;
        }
    }
}
