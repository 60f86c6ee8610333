/*
 * Sends usage events for app launch, file send and file receive to an external metric collection
 * agent, but only when an enable flag is set. A single instance is created lazily. Its constructor
 * first reads the enable setting from the registry, or else from whether an EULA marker file
 * exists. It then gathers machine model, brand and locale values and passes them once into the
 * agent's constructor. Each event method builds a fresh list of eVar name/value pairs and hands it
 * to LogEvent only when the flag is set and the agent exists. Every method catches and logs its
 * own exceptions, so metrics problems do not reach callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using Evritra.MetricCollectionSDK;
using Microsoft.Win32;
using Norvomex.Common.Log;
using Norvomex.Models;

namespace Norvomex.Helper
{
    public class MetricsCollection
    {
        /// <summary>
        /// Shared instance, created on the first call of GetMetricsInstance and returned on every
        /// later call.
        /// </summary>
        private static MetricsCollection _instance;

        /// <summary>
        /// Stays false, its default, unless CheckMetricsIsEnable finds the registry value 1 or,
        /// with no registry key, the marker file.
        /// </summary>
        private bool _IsEnable;
        /// <summary>
        /// Receives all events; remains null if the constructor throws before assigning it, which
        /// every event method checks before sending.
        /// </summary>
        private Evritra.MetricCollectionSDK.EvritraMetricCollectionCSharp _MetricCollectionAgent;

        /// <summary>
        /// The enable flag is read first; then system and locale values are gathered and passed
        /// once into the agent. Any exception is logged and leaves the agent null, so the object
        /// still exists but sends nothing.
        /// </summary>
        private MetricsCollection()
        {
            try
            {
                CheckMetricsIsEnable();
                string mtm = "";
                string systemBrand = "";
                string systemSubBrand = "";
                string systemFamily = "";
                string language = "unknown";
                string country = "unknown";

                bool externalMode = false;
                // Debug setting from application settings, passed to the agent as its last
                // constructor argument.
                externalMode = Norvomex.Properties.Settings.Default.MetricDebug;

                // These values stay empty if the WMI query fails, because GetSystemInformation
                // catches its own errors.
                this.GetSystemInformation(ref mtm, ref systemBrand, ref systemSubBrand, ref systemFamily);
                // Only culture names with exactly one hyphen are split. For en-US, language
                // receives en and country receives US; names such as zh-Hans-CN keep both values
                // as unknown.
                if (CultureInfo.CurrentCulture.Name.Split('-').Length == 2)
                {
                    language = CultureInfo.CurrentCulture.Name.Split('-')[0];
                    country = CultureInfo.CurrentCulture.Name.Split('-')[1];
                }
                // Application name, assembly version, machine values, language, country, an
                // application id string and the debug flag go in this fixed positional order.
                this._MetricCollectionAgent = new EvritraMetricCollectionCSharp(
                                    "NorvoMex",
                                    Version,
                                    mtm,
                                    systemBrand,
                                    systemSubBrand,
                                    systemFamily,
                                    language,
                                    country,
                                    "YOUR_METRICS_APP_ID",
                                    externalMode
                                    );
            }
            catch (Exception e)
            {
                Logger.Log("MetricsCollection.MetricsCollection Got Exception: " + e.Message, LOGSEVERITY.ERROR);
            }
          
        }

        private string Version
        {
            get
            {
                string version = null;
                try
                {
                    version = typeof(App).Assembly.GetName().Version.ToString();
                }
                catch
                {
                }
                return version ?? "";
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same object afterwards. The
        /// constructor catches its own exceptions, so the result is normally non-null even when
        /// setup failed; callers still get a working object that simply sends nothing.
        /// </summary>
        public static MetricsCollection GetMetricsInstance()
        {
            try
            {
                if (_instance == null)
                {
                    _instance = new MetricsCollection();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("MetricsCollection.GetMetricsInstance Got Exception: " + ex.Message, LOGSEVERITY.ERROR);
            }
            return _instance;
        }

        /// <summary>
        /// The registry value MetricsCollection under HKLM decides first: 1 enables and 0 disables.
        /// A missing value is read as -1, and it or any other number leaves the flag unchanged. If
        /// the key itself is absent, the flag depends only on whether the EULA marker file exists
        /// under ALLUSERSPROFILE. A non-integer registry value makes the cast throw, and the catch
        /// then disables metrics.
        /// </summary>
        private void CheckMetricsIsEnable()
        {
            try
            {
                // The using statement covers the whole if/else below, so the key is disposed after
                // either branch.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EVRITRA\NorvoMex"))
                if (regKey != null)
                {
                    int metrics_Enable = (int)regKey.GetValue("MetricsCollection", -1);
                    if (metrics_Enable == 1)
                    {
                        _IsEnable = true;
                    }
                    else if (metrics_Enable == 0)
                    {
                        _IsEnable = false;
                    }

                    Logger.Log("MetricsCollection.CheckMetricsIsEnable register _IsEnable =  " + _IsEnable.ToString());
                }
                else
                {
                    // Only whether the file exists is checked; its contents are never read.
                    string eulaFile = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + @"\Evritra\EULA\EULACheck";

                    FileInfo fileInfo = new FileInfo(eulaFile);
                    if (fileInfo.Exists)
                    {
                        _IsEnable = true;
                    }
                    else
                    {
                        _IsEnable = false;
                    }
                    Logger.Log("MetricsCollection.CheckMetricsIsEnable OOBE  _IsEnable =  " + _IsEnable.ToString());

                }
            }
            catch (Exception x)
            {
                _IsEnable = false;
                Logger.Log("MetricsCollection.CheckMetricsIsEnable Got Exception: " + x.Message, LOGSEVERITY.ERROR);
            }

        }

        /// <summary>
        /// Reads the first Win32_ComputerSystemProduct instance. Its Name becomes mtm, and its
        /// Version is split into brand, sub-brand and family. For example, a Version of "Alpha Beta
        /// Gamma" gives sub-brand Alpha and family Beta Gamma, while a Version without a space
        /// becomes the whole sub-brand with an empty family. With no WMI result the version stays
        /// empty, which selects the second brand with an empty sub-brand and family. A null Version
        /// throws on ToLower; the error is logged and the remaining ref values stay as passed in.
        /// </summary>
        private void GetSystemInformation(ref string mtm, ref string systemBrand, ref string systemSubBrand, ref string systemFamily)
        {
            try
            {
                string productName = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject searchResult in searcher.Get())
                {
                    mtm = searchResult["Name"] as string;
                    productName = searchResult["Version"] as string;
                    break;
                }
                // Case-insensitive test for the text think anywhere in the version string; every
                // other version gets the second brand.
                if (productName.ToLower().Contains("think"))
                {
                    systemBrand = "Think";
                }
                else
                {
                    systemBrand = "Idea";
                }
                // The split is made at the first space only, so any further spaces stay in the
                // family part.
                if (productName.Contains(" "))
                {
                    systemSubBrand = productName.Substring(0, productName.IndexOf(" "));
                    systemFamily = productName.Substring(productName.IndexOf(" ") + 1);
                }
                else
                {
                    systemSubBrand = productName;
                    systemFamily = "";
                }
            }
            catch(Exception x)
            {
                Logger.Log("MetricsCollection.GetSystemInformation Got Exception: " + x.Message, LOGSEVERITY.ERROR);
            }

        }

        /// <summary>
        /// Sends one Action1 event carrying eVar20 = Open; nothing is sent when metrics are
        /// disabled or the agent was never built.
        /// </summary>
        public void LaunchApp()
        {
            try
            {
                if (this._IsEnable&& _MetricCollectionAgent!=null)
                {
                    
                    var items = new List<eVarElement>();
                    items.Add(new eVarElement(eVars.eVar20, "Open"));
                    this._MetricCollectionAgent.LogEvent(eActions.Action1, items.ToArray());
                }
            }
            catch (Exception e)
            {
                Logger.Log("MetricsCollection.LaunchApp Got Exception: " + e.Message, LOGSEVERITY.ERROR);
            }

        }

        /// <summary>
        /// Builds an Action4 event for an outgoing transfer from the record's item type, size in
        /// megabytes, elapsed seconds since startTime and final state.
        /// </summary>
        public void SendFile(NorvoMexemRecord item, DateTime startTime)
        {
            try
            {
                if (this._IsEnable && _MetricCollectionAgent != null)
                {
                    var items = new List<eVarElement>();
                    items.Add(new eVarElement(eVars.eVar30, "Individual"));
                    // Item types other than File and Folder add no eVar31 entry; the event is
                    // still sent.
                    if (item.NorvoMexem.Type == Share.Adapter.NorvoMexemType.File)
                    {
                        items.Add(new eVarElement(eVars.eVar31, "File"));
                    }
                    else if (item.NorvoMexem.Type == Share.Adapter.NorvoMexemType.Folder)
                    {
                        items.Add(new eVarElement(eVars.eVar31, "Folder"));
                    }
                    // Converts bytes to megabytes rounded to one decimal: 1572864 bytes gives 1.5.
                    // The ToString below uses the current culture, so the decimal separator
                    // follows it.
                    double size=Math.Round(Convert.ToDouble(item.NorvoMexem.Size) / (1024 * 1024), 1);
                    items.Add(new eVarElement(eVars.eVar35, size.ToString()));
                    // Elapsed time is measured against local time and truncated to whole seconds,
                    // so 2.9 seconds reports 2.
                    TimeSpan timeSpan = DateTime.Now - startTime;
                    items.Add(new eVarElement(eVars.eVar34, ((int)timeSpan.TotalSeconds).ToString()));
                    // Only Completed, Error and Cancel add an eVar36 result; any other state sends
                    // the event without one.
                    if (item.States == TransferStatesType.Completed)
                    {
                        items.Add(new eVarElement(eVars.eVar36, "Success"));
                    }
                    else if(item.States == TransferStatesType.Error)
                    {
                        items.Add(new eVarElement(eVars.eVar36, "Failure"));
                    }
                    else if (item.States == TransferStatesType.Cancel)
                    {
                        items.Add(new eVarElement(eVars.eVar36, "Cancelled"));
                    }
                   
                    this._MetricCollectionAgent.LogEvent(eActions.Action4, items.ToArray());
                }
            }
            catch (Exception e)
            {
                Logger.Log("MetricsCollection.SendFile Got Exception: " + e.Message, LOGSEVERITY.ERROR);
            }

        }

        /// <summary>
        /// Uses the same eVar set as SendFile but is logged as Action5, so received transfers are
        /// counted apart from sent ones; keep the two methods in step when changing either.
        /// </summary>
        public void ReceiveFile(NorvoMexemRecord item, DateTime startTime)
        {
            try
            {
                if (this._IsEnable && _MetricCollectionAgent != null)
                {
                    var items = new List<eVarElement>();
                    items.Add(new eVarElement(eVars.eVar30, "Individual"));
                    if (item.NorvoMexem.Type == Share.Adapter.NorvoMexemType.File)
                    {
                        items.Add(new eVarElement(eVars.eVar31, "File"));
                    }
                    else if (item.NorvoMexem.Type == Share.Adapter.NorvoMexemType.Folder)
                    {
                        items.Add(new eVarElement(eVars.eVar31, "Folder"));
                    }
                    // Same megabyte rounding as in SendFile: bytes divided by 1048576, kept to one
                    // decimal.
                    double size = Math.Round(Convert.ToDouble(item.NorvoMexem.Size) / (1024 * 1024), 1);

                    items.Add(new eVarElement(eVars.eVar35, size.ToString()));
                    TimeSpan timeSpan = DateTime.Now - startTime;
                    items.Add(new eVarElement(eVars.eVar34, ((int)timeSpan.TotalSeconds).ToString()));
                    if (item.States == TransferStatesType.Completed)
                    {
                        items.Add(new eVarElement(eVars.eVar36, "Success"));
                    }
                    else if (item.States == TransferStatesType.Error)
                    {
                        items.Add(new eVarElement(eVars.eVar36, "Failure"));
                    }
                    else if (item.States == TransferStatesType.Cancel)
                    {
                        items.Add(new eVarElement(eVars.eVar36, "Cancelled"));
                    }
                   
                    this._MetricCollectionAgent.LogEvent(eActions.Action5, items.ToArray());
                }
            }
            catch (Exception e)
            {
                Logger.Log("MetricsCollection.ReceiveFile Got Exception: " + e.Message, LOGSEVERITY.ERROR);
            }
        }
    }
}
