/*
 * Sorts an ObservableCollection in place by sorting a copy, then moving each element to its sorted
 * position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Data.Sqlite;

namespace Paprika.Shared.Extensions
{
    public static class CollectionExtensions
    {
        public static void Sort<T>(this ObservableCollection<T> collection, IComparer<T> comparer, int offset = 0)
        {
            var sorted = new List<T> (collection);
            // Only the range from offset to the end is sorted, so the first offset elements keep
            // their places.
            sorted.Sort (offset, sorted.Count - offset, comparer);

            for (var i = 0; i < sorted.Count; i++) {
                // Positions before i already hold their final elements, so each Move shifts one
                // element without disturbing settled ones.
                var index = collection.IndexOf (sorted [i]);
                if (index != i)
                    collection.Move (index, i);
            }
        }
    }
}
