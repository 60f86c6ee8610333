namespace Norvomex.Foundation.Helper
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// user32 GetSystemMetrics.
    /// </summary>
    internal static class SystemMetricsAPI
    {
        internal enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1
        }

        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric metric);
    }
}
