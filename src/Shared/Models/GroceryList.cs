/*
 * Grocery list entity that exports its name, order, default flag and reminders list for sync.
 * Deleting a list first deletes every grocery item fetched for it, each through its own
 * DeleteEntity, and announces each removal. Only then is the list itself marked deleted or
 * removed.
 */
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class GroceryList : SyncEntity, OrderableEntity
	{
		#region Properties

		public string Name { get; set; }
		public string RemindersList { get; set; }
		public long OrderFlag { get; set; }
		public bool IsDefault { get; set; }

		public string DisplayName
		{
			get {
				// The stored default name is shown translated; any other name appears as stored,
				// and null becomes empty.
				if (Name == "My Grocery List")
					return Localized.MyGroceryList;
				return Name ?? "";
			}
		}
		public string Icon => "ic_folder_open_24px";
		#endregion

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"name", Name},
				{"order_flag", OrderFlag},
				{"is_default", IsDefault},
				{"reminders_list", RemindersList},
			};
		}

		#endregion

		#region Entity

		public override void DeleteEntity()
		{
			if (IsSynced) {
				MarkItemsDeleted();
				Repository.GroceryLists.MarkDeleted(this);
			}
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			MarkItemsDeleted();
			Repository.GroceryLists.Delete(this);
		}
		#endregion

		#region MarkItemsDeleted

		private void MarkItemsDeleted()
		{
			var query = new GroceryItemQuery();
			query.List = this;
			// Each item decides for itself whether to be marked deleted or removed, based on its
			// own sync state.
			foreach (var item in Repository.GroceryItems.Fetch(query)) {
				item.DeleteEntity();
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Remove, true));
			}
		}

		#endregion
	}
}
