/*
 * Adds List<T> helpers: insertion by binary search into lists already sorted by the given
 * comparer, end-exclusive range operations, and copying and reordering helpers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// When no equal item exists, BinarySearch returns the complement of the insertion point.
        /// Inserting 4 into [1,3,5] gets ~2, so 4 goes to index 2. When an equal item is found, the
        /// new item goes at that item's index, ahead of it.
        /// </summary>
        public static int SortedInsert<T>(this List<T> list, T item, IComparer<T> comparer)
        {
            var index = list.BinarySearch(item, comparer);
            if (index < 0)
            {
                list.Insert(~index, item);
                return ~index;
            }
            list.Insert(index, item);

            return index;
        }

        public static int SortedInsertIndex<T>(this List<T> list, T item, IComparer<T> comparer)
        {
            var index = list.BinarySearch(item, comparer);
            if (index >= 0)
            {
                return index;
            }

            return ~index;
        }

        // Call it as ListExtensions.Slice(list, ...): List<T>.Slice(start, length) of .NET 8+ hides it.
        public static List<T> Slice<T>(this List<T> list, int startIndex, int endIndex)
        {
            // endIndex is exclusive: Slice(list, 1, 3) returns the items at 1 and 2.
            return list.GetRange(startIndex, endIndex - startIndex);
        }

        public static void ReplaceRange<T>(this List<T> list, int startIndex, int endIndex, IEnumerable<T> replacement)
        {
            // Removes the end-exclusive range, then inserts at its start; equal indexes only
            // insert.
            list.RemoveRange(startIndex, endIndex - startIndex);
            list.InsertRange(startIndex, replacement);
        }

        public static void ReplaceRange<T>(this List<T> list, int startIndex, int endIndex, T replacement)
        {
            list.RemoveRange(startIndex, endIndex - startIndex);
            list.Insert(startIndex, replacement);
        }

        public static IEnumerable<T> Reversed<T>(this List<T> list)
        {
            var reversed = new List<T>(list);
            reversed.Reverse();

            return reversed;
        }

        public static void RemoveLast<T>(this List<T> list)
        {
            // An empty list throws ArgumentOutOfRangeException.
            list.RemoveAt(list.Count - 1);
        }

        public static List<T> ObjectsAtIndexes<T>(this List<T> list, IEnumerable<int> indexes)
        {
            var objects = new List<T>();

            foreach (var i in indexes)
            {
                objects.Add(list[i]);
            }

            return objects;
        }

        public static void Move<T>(this List<T> list, int from, int to)
        {
            // to is an index into the list after removal: Move(0, 2) on [a, b, c] gives [b, c, a].
            var item = list[from];
            list.RemoveAt(from);
            list.Insert(to, item);
        }
    }
}
