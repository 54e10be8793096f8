/*
 * Chains comparers into one tie-breaking comparer: the first comparer that reports a difference
 * decides, and later ones are asked only on a tie.
 */
using System.Collections.Generic;

namespace Paprika.Shared.Database.Comparers
{
    public class CompoundComparer : IComparer<object>
    {
        private IComparer<object>[] Comparers;

        public CompoundComparer(params IComparer<object>[] comparers)
        {
            Comparers = comparers;
        }

        public int Compare(object x, object y)
        {
            for (int i = 0; i < Comparers.Length; i++)
            {
                var diff = Comparers[i].Compare(x, y);
                if (diff != 0)
                {
                    return diff;
                }
            }
            // With no comparers given, every pair compares equal.
            return 0;
        }
    }
}
