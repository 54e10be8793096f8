/*
 * Maps rows of the bookmarks table to Bookmark objects and back. Fetch selects the rows whose
 * status is not "deleted", Populate fills an object from one reader row, and Save hands the column
 * values to the base class's InsertOrUpdate.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class BookmarkRepository : BaseRepository<Bookmark>
    {
        public BookmarkRepository() : base("bookmarks")
        {
        }

        /// <summary>
        /// Bookmarks not deleted, in the order of BookmarksQuery's comparer.
        /// </summary>
        public IEnumerable<Bookmark> Fetch(BookmarksQuery query)
        {
            // The query argument is never read. Rows with equal order_flag fall back to title and
            // then id, so ties still come back in a fixed order.
            var parameters = new Dictionary<string, object> { ["status"] = "deleted" };
            return Select("SELECT * FROM bookmarks WHERE status != @status ORDER BY order_flag, title, id", parameters);
        }

        protected override void Populate(Bookmark bookmark, DataReader reader)
        {
            bookmark.Id = reader.Get<long>("id");
            bookmark.Uid = reader.Get<string>("uid");
            bookmark.Status = reader.Get<string>("status");
            // Title and url fall back to an empty string; the other text columns have no such
            // fallback.
            bookmark.Title = reader.Get<string>("title", "");
            bookmark.Url = reader.Get<string>("url", "");
            bookmark.OrderFlag = reader.Get<long>("order_flag");
            bookmark.IsSynced = reader.Get<bool>("is_synced");
            bookmark.SyncHash = reader.Get<string>("sync_hash");
        }

        public override void Save(Bookmark bookmark)
        {
            // Id is not among the values; each key is a column name paired with the model property
            // stored in it.
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", bookmark.Uid },
                { "status", bookmark.Status },
                { "title", bookmark.Title },
                { "url", bookmark.Url },
                { "order_flag", bookmark.OrderFlag },
                { "is_synced", bookmark.IsSynced },
                { "sync_hash", bookmark.SyncHash },
            };

            InsertOrUpdate(bookmark, values);
        }
    }
}
