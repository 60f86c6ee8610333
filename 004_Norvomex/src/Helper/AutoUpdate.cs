/*
 * Finds out, in the background, whether a newer installer is published and, if so, which package
 * to fetch. A single shared instance sets up a temp update folder and works out whether this
 * machine is a beta user when it is first created. Start then runs three steps in order on a
 * thread-pool thread: download the subscription XML, parse its version, address and checksum
 * elements into fields, and compare those with the installed version from the registry. The
 * outcome is left in the public fields bNeedtoUpdate, PackageURL, PackageFullName and PackageMD5
 * for other code to read.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Win32;
using Norvomex.Common.Log;
using Norvomex.Properties;

namespace Norvomex.Helper
{
    public class AutoUpdate
    {
        const string BetaUserFile = "BetaUser.tag";
        const string SubscriptionName = "NorvoMexSubscription.xml";

        /// <summary>
        /// The public fields below are written from the background work started by Start, so
        /// reading them straight after Start may still show their initial values.
        /// </summary>
        public bool bEnable = true;
        string PackageName = "";
        string UpdateFolderPath = "";
        string SubscriptionfileURL = Settings.Default.SubscriptionAdress;
        public string PackageURL = "";
        string BetaPackageURL = "";
        string SubscriptionFullName = "";
        public string PackageFullName = "";
        public string PackageMD5 = "";
        public bool bNeedtoUpdate = false;
        string WebMD5 = "";
        string WebBetaMD5 = "";
        DirectoryInfo _upadateFolder;

        Version WebVersion;
        Version WebBetaVersion;
        Version LocalVersion;
        bool isBeta = false;
        /// <summary>
        /// Element names in the subscription file; ParseSubscriptionFile lower-cases both sides, so
        /// "Version" or "VERSION" also match.
        /// </summary>
        const string version = "version";
        const string betaVersion = "betaVersion";
        const string address = "address";
        const string betaAddress = "betaAddress";
        const string md5 = "md5";
        const string betaMd5 = "betaMd5";

        /// <summary>
        /// Folder setup must come first, because it fills SubscriptionFullName, which the download
        /// and parse steps use.
        /// </summary>
        private AutoUpdate()
        {
            CreateUpdateFolder();
            CheckBetaUser();
        }

        private static AutoUpdate _instance;
        public static AutoUpdate GetAutoUpdateInstance()
        {
            if (_instance == null)
            {
                _instance = new AutoUpdate();
            }
            return _instance;
        }

        public void Start()
        {
            // The && stops at the first failed step: a failed download skips parsing, and a failed
            // parse skips the comparison.
            System.Threading.ThreadPool.QueueUserWorkItem(f =>
            {
                if (DownLoadSubscriptionFile() && ParseSubscriptionFile())
                {
                    CompareAppVersion();
                    Logger.Log("AutoUpdate.Start" + " PackageURL = " + PackageURL + " PackageFullName = " + PackageFullName, LOGSEVERITY.LOG_INFO);
                }

            });
          }

        void CreateUpdateFolder()
        {
            try
            {
                // The subscription file and packages both go in this folder; SubscriptionFullName
                // is set before anything here can throw.
                UpdateFolderPath = Environment.GetEnvironmentVariable("Temp") + "\\Evritra\\NorvoMexApp\\Update\\";
                SubscriptionFullName = UpdateFolderPath + SubscriptionName;
                _upadateFolder = new DirectoryInfo(@UpdateFolderPath);
                if (!_upadateFolder.Exists)
                    _upadateFolder.Create();
            }catch
            {
                // A null folder makes CleanUpdateFolder skip its work.
                _upadateFolder=null;
            }
        }

        void CleanUpdateFolder()
        {
            try
            {
                if(_upadateFolder!=null)
                {
                    // Only *.xml files are removed, so downloaded packages in the same folder are
                    // kept.
                    FileInfo[] files = _upadateFolder.GetFiles("*.xml");
                    foreach (FileInfo file in files)
                    {
                        file.Delete();
                    }
                }
            }catch(Exception ex)
            {
                Logger.Log("AutoUpdate.CleanUpdateFolder got Exception: " + ex.Message, LOGSEVERITY.LOG_ERROR);
            }
        }

        void CheckBetaUser()
        {
            try
            {
                // A tag file beside the executable marks a beta user without any registry lookup.
                string strBetaFile = Application.StartupPath + "\\" + BetaUserFile;
                if (File.Exists(strBetaFile))
                {
                    isBeta = true;
                    return;
                }

                using (RegistryKey appKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EVRITRA\\NorvoMexBetaUser"))
                if (appKey != null)
                {
                    // The default -1 covers a missing value; only exactly 1 counts as beta, and a
                    // value that is not an int throws and ends in the catch with isBeta false.
                    int iBeta = (int)appKey.GetValue("BetaUser", -1);
                    if (iBeta == 1)
                    {
                        isBeta = true;
                        appKey.Close();
                        return;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                isBeta = false;
                Logger.Log("AutoUpdate.CheckBetaUser got Exception: " + ex.Message, LOGSEVERITY.LOG_ERROR);
            }
        }

        bool CheckInternet()
        {
            try
            {
                // Succeeds only if a read stream to the site can be opened; any exception counts
                // as no connection.
                using (WebClient client = new WebClient())
                {
                    using (client.OpenRead("http://www.evritra.com")) 
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        void CompareAppVersion()
        {
            try
            {
                using (RegistryKey appKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EVRITRA\\NorvoMex"))
                if (appKey != null)
                {
                    string myLocalStr = (string)appKey.GetValue("Version", "0.0.0.0");
                    LocalVersion = new Version(myLocalStr);
                }
                
                Logger.Log("AutoUpdate.CompareAppVersion" + " LocalVersion = " + LocalVersion.ToString() + "isBeta = " + isBeta.ToString(), LOGSEVERITY.LOG_INFO);
                // The beta package wins only for a beta user when it is newer than both the stable
                // release and the installed copy; for example beta 1.4, stable 1.3, local 1.2
                // picks beta, while beta 1.3 with stable 1.3 falls through to the stable check.
                if (isBeta && WebBetaVersion > WebVersion && WebBetaVersion != null && LocalVersion != null && WebBetaVersion > LocalVersion && !LocalVersion.Equals(new Version("0.0.0.0")))
                {
                    bNeedtoUpdate = true;
                    PackageURL = BetaPackageURL;
                    int postindex = BetaPackageURL.LastIndexOf("/");
                    // The package file name is the text after the last slash, so a URL ending in
                    // /Setup.msi gives Setup.msi.
                    PackageName = BetaPackageURL.Substring(postindex + 1);
                    PackageFullName = UpdateFolderPath + PackageName;
                    PackageMD5 = WebBetaMD5;
                    return;
                }
                // Reached for non-beta users or when the beta is not newer; PackageURL already
                // holds the stable address from parsing.
                if (WebVersion != null && LocalVersion != null && WebVersion > LocalVersion && !LocalVersion.Equals(new Version("0.0.0.0")))
                {
                    int postindex = PackageURL.LastIndexOf("/");
                    PackageName = PackageURL.Substring(postindex + 1);
                    PackageFullName = UpdateFolderPath + PackageName;
                    PackageMD5 = WebMD5;
                    bNeedtoUpdate = true;
                }

            }catch(Exception ex)
            {
                Logger.Log("AutoUpdate.CompareAppVersion got Exception: " + ex.Message, LOGSEVERITY.LOG_ERROR);
                bNeedtoUpdate = false;
            }
        }

        bool ParseSubscriptionFile()
        {
            try
            {
                // A missing file still returns true, leaving the web fields with whatever values
                // they already held.
                if (File.Exists(SubscriptionFullName))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources the document refers to are not fetched
                    // while loading.
                    doc.XmlResolver = null;
                    doc.Load(SubscriptionFullName);
                    // The root name match is case-sensitive; a missing root leaves root null,
                    // which throws on the next line and returns false.
                    XmlNode root = doc.SelectSingleNode("NorvomexSubscription");
                    XmlNodeList nodes = root.ChildNodes;
                    foreach (XmlNode xn in nodes)
                    {
                        // Text that is not a valid version string makes new Version throw, which
                        // also ends in the catch and returns false.
                        if (xn.Name.ToLower() == version.ToLower())
                            WebVersion = new Version(xn.InnerText.Trim());
                        else if (xn.Name.ToLower() == betaVersion.ToLower())
                                WebBetaVersion = new Version(xn.InnerText.Trim());
                        else if (xn.Name.ToLower() == address.ToLower())
                                PackageURL = xn.InnerText.Trim();
                        else if (xn.Name.ToLower() == betaAddress.ToLower())
                                BetaPackageURL = xn.InnerText.Trim();
                        else if (xn.Name.ToLower() == md5.ToLower())
                                WebMD5 = xn.InnerText.Trim();
                        else if (xn.Name.ToLower() == betaMd5.ToLower())
                                WebBetaMD5 = xn.InnerText.Trim();
                    }

                    Logger.Log("AutoUpdate.ParseSubscriptionFile" + " Version = " + WebVersion + " BetaVersion = " + WebBetaVersion + " PackageURL = " + PackageURL + " BetaPackageURL = " + BetaPackageURL, LOGSEVERITY.LOG_INFO);
                }
                return true;
            }
            catch(Exception ex)
            {
                Logger.Log("AutoUpdate.ParseSubscriptionFile got Exception: " + ex.Message, LOGSEVERITY.LOG_ERROR);
                return false;
            }
        }

        bool DownLoadSubscriptionFile()
        {
            try
            {
                // Old XML is removed first so the file parsed next is the one just downloaded.
                CleanUpdateFolder();
                using (WebClient webclient = new WebClient())
                webclient.DownloadFile(SubscriptionfileURL, SubscriptionFullName);
                return true;
            }
            catch(Exception ex)
            {
                Logger.Log("AutoUpdate.DownLoadSubscriptionFile got Exception: " + ex.Message, LOGSEVERITY.LOG_ERROR);
                return false;
            }
        }
    }
}
