using System;
using Norvomex.Foundation.Core;

namespace Norvomex.Tests.FoundationCore
{
    /// <summary>
    /// Runs Foundation's singletons (CoreManager, ConfigurationManager) in
    /// an AppDomain of their own, so each test starts them afresh and reads back what an earlier
    /// domain saved, as a restarted program would. Domains are left to the end of the run; a test
    /// that starts the core closes it.
    /// </summary>
    public sealed class FoundationDomain : MarshalByRefObject
    {
        public static FoundationDomain Create()
        {
            AppDomain domain = AppDomain.CreateDomain("Foundation-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            return (FoundationDomain)domain.CreateInstanceAndUnwrap(typeof(FoundationDomain).Assembly.FullName, typeof(FoundationDomain).FullName);
        }

        public string DataLocation
        {
            get { return ConfigurationManager.DataLocation; }
        }

        public bool IsPortOccupied
        {
            get { return CoreManager.Instance.IsPortOccupied; }
        }

        public int PortOccupied
        {
            get { return CoreManager.Instance.PortOccupied; }
        }

        public void StartCore()
        {
            CoreManager.Instance.GetType();
        }

        public void CloseCore()
        {
            CoreManager.Instance.Close();
        }

        public void SetUser(string name, CoreAvatar avatar, string savePath, string logLevel)
        {
            CoreLocalDevice.Instance.Name = name;
            CoreLocalDevice.Instance.Avatar = avatar;
            ConfigurationManager.CurrentConfiguration.SavePath = savePath;
            ConfigurationManager.CurrentConfiguration.LogLevel = NLog.LogLevel.FromString(logLevel);
            ConfigurationManager.Save();
        }

        public string[] GetUser()
        {
            Configuration configuration = ConfigurationManager.CurrentConfiguration;
            return new[]
            {
                CoreLocalDevice.Instance.ID, configuration.UserID, CoreLocalDevice.Instance.Name,
                CoreLocalDevice.Instance.Avatar.ToString(), configuration.SavePath, configuration.LogLevel.Name
            };
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
