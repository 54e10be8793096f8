/*
 * Menu entity holding a name, notes, a number of days and an order flag. It reports whether any of
 * its menu items lacks a meal type and whether it spans more than one day. Deleting a menu first
 * deletes every menu item that belongs to it.
 */
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class Menu : SyncEntity, OrderableEntity
	{
		#region Properties

		public string Name { get; set; }
		public string Notes { get; set; }
		public long Days { get; set; }
		public long OrderFlag { get; set; }

		public bool RequiresTypeChoice
		{
			// Queries the repository on every read, and is true as soon as one item of this menu
			// has no TypeUid.
			get => Repository.MenuItems.FetchMenuItemsForMenu(Uid).Where(o => o.TypeUid == null).Count() > 0;
		}
		public bool RequiresDayChoice
		{
			get => Days > 1;
		}
		public string Icon => "ic_folder_open_24px";
		#endregion

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"order_flag", OrderFlag},
				{"name", Name},
				{"notes", Notes},
				{"days", Days},
			};
		}

		#endregion

		#region Entity

		public override void DeleteEntity()
		{
			if (IsSynced) {
				MarkItemsDeleted();
				Repository.Menus.MarkDeleted(this);
			}
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			MarkItemsDeleted();
			Repository.Menus.Delete(this);
		}
		#endregion

		#region MarkItemsDeleted

		private void MarkItemsDeleted()
		{
			// Each item picks MarkDeleted or Delete based on its own sync state, and a Remove
			// message goes out for each one.
			foreach (var item in Repository.MenuItems.FetchMenuItemsForMenu(Uid)) {
				item.DeleteEntity();
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Remove, true));
			}
		}

		#endregion
	}
}
