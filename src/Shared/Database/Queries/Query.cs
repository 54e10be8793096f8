using System.Collections.Generic;

namespace Paprika.Shared.Database.Queries
{
    /// <summary>
    /// In-memory twin of a repository fetch: Evaluate tells whether an object belongs to the
    /// results and Comparer gives their order (null when no order applies). FetchedCollection uses
    /// both to place live updates.
    /// </summary>
    public abstract class Query
    {
        public abstract bool Evaluate(object obj);

        public abstract IComparer<object> Comparer { get; }
    }
}
