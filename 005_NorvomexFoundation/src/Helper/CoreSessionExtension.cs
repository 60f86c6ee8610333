/*
 * Finds an item by ID across sessions. It asks each session in list order and returns the first
 * non-null hit, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Helper
{
    internal static class CoreSessionExtension
    {
        public static CoreItemInfo GetItemByID(this IList<CoreSession> sessions, string id)
        {
            return sessions.Select(session => session.GetItemByID(id)).FirstOrDefault(item => item != null);
        }
    }
}
