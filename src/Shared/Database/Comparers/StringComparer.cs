/*
 * Orders objects of type T by a string read through the callback, using the current culture and
 * ignoring case, so "apple" and "Apple" compare equal and the order can differ between user
 * locales.
 */
using System;
using System.Collections.Generic;

namespace Paprika.Shared.Database.Comparers
{
    public class StringComparer<T> : IComparer<object>
    {
        private Func<T, string> Callback;
        private bool Ascending;

        public StringComparer(Func<T, string> callback, bool ascending = true)
        {
            Callback = callback;
            Ascending = ascending;
        }
        
        public int Compare(object x, object y)
        {
            var first = Callback((T) x);
            var second = Callback((T) y);
            
            if (!Ascending)
            {
                // Descending swaps the operands; a null string sorts before any non-null string.
                return String.Compare(second, first, StringComparison.CurrentCultureIgnoreCase);
            }
            
            return String.Compare(first, second, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
