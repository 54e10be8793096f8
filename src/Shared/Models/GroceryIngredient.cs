/*
 * Grocery ingredient entity pairing an ingredient name with an optional aisle uid; it exports both
 * for sync and deletes itself through the grocery ingredient repository, marking synced records
 * deleted and removing unsynced ones.
 */
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;

namespace Paprika.Shared.Models
{
	public class GroceryIngredient : SyncEntity
	{

		public string Name { get; set; }
		public string AisleUid { get; set; }

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"name", Name},
				{"aisle_uid", AisleUid},
			};
		}

		#endregion

		#region Entity

		public override void DeleteEntity()
		{
			if (IsSynced)
				Repository.GroceryIngredients.MarkDeleted(this);
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			Repository.GroceryIngredients.Delete(this);
		}
		#endregion
	}
}
