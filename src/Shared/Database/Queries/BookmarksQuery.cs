/*
 * Keeps every bookmark not marked deleted and orders them by OrderFlag, then Title, then Id, so
 * bookmarks with equal flag and title still get a fixed order.
 */
using System;
using System.Collections.Generic;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Queries
{
    public class BookmarksQuery : Query
    {
        public class BookmarkComparer : IComparer<object>
        {
            /// <summary>
            /// Both arguments are read with as, so a non-Bookmark argument becomes null and fails
            /// on the first property access.
            /// </summary>
            public int Compare(object x, object y)
            {
                var first = x as Bookmark;
                var second = y as Bookmark;
                var orderFlagCompare = first.OrderFlag.CompareTo(second.OrderFlag);
                if (orderFlagCompare == 0)
                {
                    // Title uses culture-sensitive String.CompareTo; Id breaks any remaining tie.
                    var titleCompare = first.Title.CompareTo(second.Title);
                    if (titleCompare != 0)
                    {
                        return titleCompare;
                    }
                    else
                    {
                        return first.Id.CompareTo(second.Id);
                    }
                }
                return orderFlagCompare;
            }
        }
        public override bool Evaluate(object obj)
        {
            var bookmark = (Bookmark) obj;
            if (bookmark.Status == "deleted") return false;
            return true;
        }

        public override IComparer<object> Comparer => new BookmarkComparer();
    }
}
