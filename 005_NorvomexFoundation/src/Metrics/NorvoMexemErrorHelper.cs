/*
 * Keeps a process-wide map from item ID to failed CoreItemInfo, with extension methods that add or
 * remove items. Both methods swallow any exception.
 */
using System.Collections.Generic;
using Norvomex.Foundation.Helper;

namespace Norvomex.Foundation.Metrics
{
    public static class NorvoMexemErrorHelper
    {
        public static bool IsSendCurrentSessionMetrics { get; set; }

        public static Dictionary<string, Core.CoreItemInfo> ErrorItems { get; private set; }

        static NorvoMexemErrorHelper()
        {
            ErrorItems = new Dictionary<string, Core.CoreItemInfo>();
        }

        public static void AddToErrorItems(this Core.CoreItemInfo item)
        {
            try
            {
                // Items without an ID are skipped, and a repeated ID replaces the stored item.
                if (item != null && item.ID != null)
                    ErrorItems[item.ID] = item;

            }
            catch (System.Exception)
            {

            }
        }

        public static void RemoveFormErrorItems(this Core.CoreItemInfo item)
        {
            try
            {
                // Removing an unknown ID does nothing; a null ID throws inside the try and is
                // ignored.
                if (item != null)
                    ErrorItems.Remove(item.ID);
            }
            catch (System.Exception)
            {

            }
        }
    }
}
