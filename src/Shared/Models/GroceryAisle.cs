/*
 * Grocery aisle entity that exports its name and order for sync and, when deleted, first moves
 * every grocery item, pantry item and grocery ingredient off the aisle. Grocery and pantry items
 * are reassigned to the default aisle from GroceryManager, while ingredients simply lose their
 * aisle uid. Each change is saved and broadcast as an EntityUpdated message before the aisle
 * itself is marked deleted or removed.
 */
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Groceries;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class GroceryAisle : SyncEntity, OrderableEntity
	{
		public string Name { get; set; }
		public long OrderFlag { get; set; }
		public string DisplayName
		{
			get => Localized.GetAisle(Name) ?? "";
			set {
				// Only a changed text replaces Name, so saving the unchanged localized label keeps
				// the stored aisle key that GetAisle translates.
				if (value != DisplayName) {
					Name = value;
				}
			}
		}
		public string Icon => "ic_folder_open_24px";

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"name", Name},
				{"order_flag", OrderFlag},
			};
		}

		#endregion

		#region Entity

		public override void DeleteEntity()
		{
			if (IsSynced)
			{
				ChangeItemsToDefaultAisle();
				Repository.GroceryAisles.MarkDeleted(this);
			}
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			ChangeItemsToDefaultAisle();
			Repository.GroceryAisles.Delete(this);
		}
		#endregion

		#region ChangeItemsToDefaultAisle

		/// <summary>
		/// Runs on both delete paths so that no item is left pointing at the removed aisle.
		/// </summary>
		private void ChangeItemsToDefaultAisle()
		{
			var defaultAisle = GroceryManager.Shared.GetDefaultAisle();
			foreach (var item in Repository.GroceryItems.FetchByAisle(this)) {
				item.AisleName = defaultAisle.Name;
				item.AisleUid = defaultAisle.Uid;
				Repository.GroceryItems.Save(item, true);
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, true));
			}
			foreach (var item in Repository.PantryItems.FetchByAisle(this)) {
				item.AisleName = defaultAisle.Name;
				item.AisleUid = defaultAisle.Uid;
				Repository.PantryItems.Save(item, true);
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, true));
			}
			foreach (var item in Repository.GroceryIngredients.FetchByAisle(this)) {
				item.AisleUid = null;
				Repository.GroceryIngredients.Save(item, true);
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, true));
			}
		}

		#endregion
	}
}
