/*
 * Filters comma-separated mobile numbers against a do-not-disturb list by exact trimmed match.
 */
using System;
using System.Linq;

namespace Calleria.Tools.Common
{
    public static class DNDMobile
    {
        /// <summary>The comma-separated mobile numbers without those on the do-not-disturb list.</summary>
        public static void remove(string mobileNumbers, string dndNumbers, out string remainingNumbers)
        {
            string[] dnd = dndNumbers.Split(',').Select(n => n.Trim()).ToArray();
            // For example, "111, 222,,333" with dnd "222" gives "111,333". Empty entries are
            // dropped, and duplicates are kept.
            remainingNumbers = string.Join(",", mobileNumbers.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0 && !dnd.Contains(n)));
        }
    }
}
