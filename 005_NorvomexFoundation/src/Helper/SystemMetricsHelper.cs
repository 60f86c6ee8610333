/*
 * Returns the primary display's width and height in pixels by passing SM_CXSCREEN and SM_CYSCREEN
 * to SystemMetricsAPI.GetSystemMetrics.
 */
namespace Norvomex.Foundation.Helper
{
    internal static class SystemMetricsHelper
    {
        public static int GetSystemXScreenMetrics()
        {
            return SystemMetricsAPI.GetSystemMetrics(SystemMetricsAPI.SystemMetric.SM_CXSCREEN);
        }

        public static int GetSystemYScreenMetrics()
        {
           return SystemMetricsAPI.GetSystemMetrics(SystemMetricsAPI.SystemMetric.SM_CYSCREEN);
        }
    }
}
