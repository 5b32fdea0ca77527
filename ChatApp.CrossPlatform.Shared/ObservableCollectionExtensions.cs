/*
 * Adds items to observable collections one by one. It can also split items into Grouping sections
 * by the value of a named property and append those sections to a collection of groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace ChatApp.CrossPlatform.Shared
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static void AddRange<K, T>(this ObservableCollection<Grouping<K, T>> collection, IEnumerable<T> items, string propertyName)
        {
            // Throws ArgumentException when T has no runtime property with that name, before any
            // item is read.
            if (typeof(T).GetRuntimeProperties().All(propertyInfo => propertyInfo.Name != propertyName))
            {
                throw new ArgumentException(string.Format("Type '{0}' does not have a property named '{1}'", typeof(T).Name, propertyName));
            }

            // The value is read by reflection from each item's runtime type. Groups keep
            // first-seen order: items with values A, B, A give group A with two items, then group
            // B.
            var grouped = items.GroupBy(t => t.GetType().GetRuntimeProperties().Single(propertyInfo => propertyInfo.Name == propertyName).GetValue(t));
            // Each key is cast from object to K, which throws InvalidCastException if the
            // property's runtime value is not a K.
            collection.AddRange(grouped.Select(grouping => new Grouping<K, T>((K)grouping.Key, grouping)));
        }
    }
}
