/*
 * Bookmark record with a title, URL and order flag that can be exported as a dictionary for sync
 * and deleted through the bookmark repository.
 */
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;

namespace Paprika.Shared.Models
{
	public class Bookmark : SyncEntity, OrderableEntity
	{
		public string Title { get; set; }
		public string Url { get; set; }
		public long OrderFlag { get; set; }

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"order_flag", OrderFlag},
				{"title", Title},
				{"url", Url},
			};
		}

		#endregion

		#region Entity

		/// <summary>
		/// Synced bookmarks go through MarkDeleted, while bookmarks that were never synced are
		/// removed directly via DeleteEntityFromSync.
		/// </summary>
		public override void DeleteEntity()
		{
			if (IsSynced)
				Repository.Bookmarks.MarkDeleted(this);
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			Repository.Bookmarks.Delete(this);
		}
		#endregion
	}
}
