/*
 * Appends each item of a sequence to any IList in order, with one Add call per item, so the list's
 * own Add rules apply to each one.
 */
using System.Collections.Generic;

namespace ChatApp.CrossPlatform.Shared
{
    public static class IListExtensions
    {
        public static void AddRange<T>(this IList<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
