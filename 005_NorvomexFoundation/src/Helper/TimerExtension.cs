using System.Timers;

namespace Norvomex.Foundation.Helper
{
    internal static class TimerExtension
    {
        /// <summary>
        /// Starts the interval over.
        /// </summary>
        internal static void Restart(this Timer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}
