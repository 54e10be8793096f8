/*
 * Orders objects of type T by a long read through the callback, and reverses the order for
 * descending by swapping the operands.
 */
using System;
using System.Collections.Generic;

namespace Paprika.Shared.Database.Comparers
{
    public class LongComparer<T> : IComparer<object>
    {
        private Func<T, long> Callback;
        private bool Ascending;

        public LongComparer(Func<T, long> callback, bool ascending = true)
        {
            Callback = callback;
            Ascending = ascending;
        }

        public int Compare(object x, object y)
        {
            // Each argument is cast to T, so both must be T instances or the cast throws.
            var first = Callback((T) x);
            var second = Callback((T) y);
            if (!Ascending)
            {
                return second.CompareTo(first);
            }
            return first.CompareTo(second);
        }
    }
}
