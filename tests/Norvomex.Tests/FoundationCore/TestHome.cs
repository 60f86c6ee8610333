using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Norvomex.Tests.FoundationCore
{
    /// <summary>
    /// Points the per-user data of the libraries (ConfigurationManager.DataLocation is
    /// ApplicationData/Norvomex, which Mono takes from XDG_CONFIG_HOME) at one temp folder for
    /// the whole test process, before any test touches it. Child AppDomains keep the same folder.
    /// </summary>
    internal static class TestHome
    {
        private const string Marker = "norvomex-tests-";

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Ensure()
        {
            // The process hosts several peers, each keeping listener and channel workers on the
            // thread pool, so the pool starts with room for them rather than growing slowly.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            string current = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (current != null && current.Contains(Marker))
            {
                return;
            }
            string home = Path.Combine(Path.GetTempPath(), Marker + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        }
    }
}
