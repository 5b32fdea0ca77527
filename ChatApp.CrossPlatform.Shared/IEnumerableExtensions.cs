/*
 * Copies any sequence into a new ObservableCollection by adding the items one at a time, in order,
 * through the AddRange extension.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ChatApp.CrossPlatform.Shared
{
    public static class IEnumerableExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            var observableCollection = new ObservableCollection<T>();
            observableCollection.AddRange(items);
            return observableCollection;
        }
    }
}
