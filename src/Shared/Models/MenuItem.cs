/*
 * Entry of a menu on a numbered day, optionally tied to a recipe and a meal type by uid, exported
 * for sync and deleted through the menu item repository.
 */
using System;
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class MenuItem : SyncEntity
	{
		#region Properties

		public string Name { get; set; }
		public long OrderFlag { get; set; }
		public long Day { get; set; }
		public string MenuUid { get; set; }
		public string TypeUid { get; set; }
		public string RecipeUid { get; set; }

		public enum Kind
		{
			Recipe,
			Note
		}

		public string DayTitle
		{
			// Inserts Day into the localized format string, so for day 3 the format is shown with
			// 3 filled in.
			get => String.Format(Localized.MenuDayNumber, Day);
		}
		public string DisplayName
		{
			get => Name ?? "";
		}
		#endregion

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new OrderedDictionary {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"name", Name},
				{"order_flag", OrderFlag},
				{"day", Day},
				{"menu_uid", MenuUid},
				{"recipe_uid", RecipeUid},
				{"type_uid", TypeUid},
			};
		}

		#endregion

		#region Entity

		public static string DragType = "com.garletro.paprika.MenuItem";
		public override void DeleteEntity()
		{
			// Synced items are marked deleted; never-synced ones are removed directly.
			if (IsSynced)
				Repository.MenuItems.MarkDeleted(this);
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			Repository.MenuItems.Delete(this);
		}
		#endregion
	}
}
