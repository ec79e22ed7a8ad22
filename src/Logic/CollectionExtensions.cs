/*
 * Replaces the contents of an observable collection: one reset notification, then one add per
 * item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Caldevan.Logic
{
    internal static class CollectionExtensions
    {
        internal static void ReplaceWith<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Materialized first, so that a query over the same collection is read before Clear
            // empties it.
            var list = items.ToList();
            collection.Clear();
            foreach (var item in list)
            {
                collection.Add(item);
            }
        }
    }
}
