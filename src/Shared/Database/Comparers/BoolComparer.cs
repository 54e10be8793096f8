/*
 * Orders objects of type T by a bool read from each through the callback, for places that take an
 * IComparer<object>; ascending puts false before true.
 */
using System;
using System.Collections.Generic;

namespace Paprika.Shared.Database.Comparers
{
    public class BoolComparer<T> : IComparer<object>
    {
        private Func<T, bool> Callback;
        private bool Ascending;

        public BoolComparer(Func<T, bool> callback, bool ascending = true)
        {
            Callback = callback;
            Ascending = ascending;
        }

        public int Compare(object x, object y)
        {
            var first = Callback((T) x);
            var second = Callback((T) y);
            // Descending swaps the operands instead of negating the result.
            if (!Ascending)
            {
                return second.CompareTo(first);
            }
            return first.CompareTo(second);
        }
    }
}
