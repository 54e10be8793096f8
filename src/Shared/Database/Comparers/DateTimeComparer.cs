/*
 * Orders objects of type T by a nullable DateTime read through the callback; a missing date counts
 * as earlier than any date, so nulls come first ascending and last descending.
 */
using System;
using System.Collections.Generic;

namespace Paprika.Shared.Database.Comparers
{
    public class DateTimeComparer<T> : IComparer<object>
    {
        private Func<T, DateTime?> Callback;
        private bool Ascending;

        public DateTimeComparer(Func<T, DateTime?> callback, bool ascending = true)
        {
            Callback = callback;
            Ascending = ascending;
        }
        
        public int Compare(object x, object y)
        {
            var first = Callback((T) x);
            var second = Callback((T) y);
            int diff;
            // Example: first null and second set gives -1; both null gives 0; both set falls
            // through to DateTime.Compare.
            if (!first.HasValue && !second.HasValue)
            {
                diff = 0;
            }
            else if (first.HasValue && !second.HasValue)
            {
                diff = 1;
            }
            else if (!first.HasValue && second.HasValue)
            {
                diff = -1;
            }
            else
            {
                diff = DateTime.Compare(first.Value, second.Value);
            }
            // Negation reverses the order; every branch above yields only -1, 0 or 1, so the
            // product never overflows.
            if (!Ascending)
            {
                return -1 * diff;
            }
            return diff;
        }
    }
}
