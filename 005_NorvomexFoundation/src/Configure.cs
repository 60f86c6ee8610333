/*
 * Keeps the download folder location in a string value under the current user's SOFTWARE registry
 * key, and hands a matching file store to the sharing layer. SetDownloadStoragePath accepts only
 * an existing directory. It does nothing more when the registry already holds the same path, and
 * it passes the new store to AnyShare only after the registry write succeeded.
 * GetDownloadStoragePath reads the same value back and falls back to the user's Downloads folder
 * when the value is missing or empty.
 */
using System;
using System.IO;
using Norvomex.Share.Adapter;
using Norvomex.Common.Log;
using Microsoft.Win32;
using Norvomex.Common;

namespace Norvomex.Foundation
{
    public class Configure : IConfigure
    {
        /// <summary>
        /// Name of the registry value that both the reader and the writer use.
        /// DefaultRemoteStore.GetStoreRoot also writes it through UpdateRegisterDownloadPath.
        /// </summary>
        private static string _RegisterKey = "SavePath";

        public bool SetDownloadStoragePath(string rootPath)
        {
            bool ret = false;
            try
            {
                if (Directory.Exists(rootPath))
                {
                    string RegPath = GetRegisterDownloadPath();
                    // String equality is ordinal and case-sensitive, so C:\Data and c:\data count
                    // as different paths and lead to a registry rewrite.
                    if (RegPath == rootPath)
                    {
                        ret = true;
                    }
                    else
                    {
                        DefaultRemoteStore store = new DefaultRemoteStore(rootPath);
                        if (UpdateRegisterDownloadPath(rootPath))
                        {
                            AnyShare.Current.SetDownloadStoragePath(store);
                            ret = true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ret = false;
            }
            return ret;
        }


        public string GetDownloadStoragePath()
        {
            string path = GetRegisterDownloadPath();
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(EnvironmentExtension.UserProfile, "Downloads");
            }
            return path;
        }


        /// <summary>
        /// Opens SOFTWARE writable and creates the product subkey when it is absent, so the first
        /// write also sets up the key. Any registry failure yields false.
        /// </summary>
        public static bool UpdateRegisterDownloadPath(string rootPath)
        {
            bool ret = false;
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                using (RegistryKey softwarekey = reg.OpenSubKey("SOFTWARE", true))
                using (RegistryKey Lenovokey = softwarekey.CreateSubKey(@"Evritra\NorvoMex"))
                {
                    Lenovokey.SetValue(_RegisterKey, rootPath);
                    ret = true;
                }
            }
            catch(Exception ex)
            {
                ret = false;
            }
            return ret;
        }

        private string GetRegisterDownloadPath()
        {
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                using (RegistryKey softwarekey = reg.OpenSubKey("SOFTWARE", true))
                using (RegistryKey Lenovokey = softwarekey.OpenSubKey(@"Evritra\NorvoMex", true))
                {
                    // A missing subkey or value makes this line throw, and the catch turns that
                    // into an empty string, which callers treat as not set.
                    string path = Lenovokey.GetValue(_RegisterKey).ToString();

                    return path;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
