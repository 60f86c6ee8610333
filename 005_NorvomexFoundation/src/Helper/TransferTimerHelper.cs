using System.Timers;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Helper
{
    /// <summary>
    /// Each second while an item transfers, sets its TransferRate (bytes a second) from the bytes
    /// moved since the last tick.
    /// </summary>
    internal static class TransferTimerHelper
    {
        private const double Interval = 1000;

        internal static void InitTransferTimer(this CoreItemInfo item)
        {
            if (item == null || item.TransferTimer != null)
            {
                return;
            }

            item.PreviousBytesTransferred = item.BytesTransferred;
            var timer = new Timer(Interval);
            timer.Elapsed += (sender, args) =>
            {
                long current = item.BytesTransferred;
                item.TransferRate = current - (item.PreviousBytesTransferred ?? current);
                item.PreviousBytesTransferred = current;
            };
            item.TransferTimer = timer;
            timer.Start();
        }

        internal static void CloseTransferTimer(this CoreItemInfo item)
        {
            if (item == null || item.TransferTimer == null)
            {
                return;
            }

            item.TransferTimer.Stop();
            item.TransferTimer.Dispose();
            item.TransferTimer = null;
            item.PreviousBytesTransferred = null;
            item.TransferRate = 0;
        }
    }
}
