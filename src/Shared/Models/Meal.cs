/*
 * Planned meal on a date, optionally linked to a recipe and a meal type by uid. Its title prefers
 * the linked recipe's display name, and its type title comes from MealManager. Static helpers
 * format a date range or a comma-separated list of names for a set of meals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Meals;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class Meal : SyncEntity
	{
		#region Properties

		public string Name { get; set; }
		public long OrderFlag { get; set; }
		public long OriginalType { get; set; }
		public string RecipeUid { get; set; }
		public string TypeUid { get; set; }
		public DateTime? Date { get; set; }

		public enum Kind
		{
			Recipe,
			Menu,
			Note
		}

		public string DisplayName
		{
			get {
				// A recipe uid that no longer resolves, or that resolves without a display name,
				// keeps the meal's own name.
				string displayName = Name ?? "";
				if (RecipeUid != null) {
					var recipeName = Repository.Recipes.FindPartialByUid(RecipeUid)?.DisplayName;
					if (recipeName != null) {
						displayName = recipeName;
					}
				}
				return displayName;
			}
		}
		public string DateTitle
		{
			get {
				// Reading this requires Date to be set.
				return Date.Value.ToShortDateString();
			}
		}
		public string MealTypeTitle
		{
			get {
				return MealManager.Shared.GetType(this).DisplayName;
			}
		}
		#endregion

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"order_flag", OrderFlag},
				{"name", Name},
				{"date", Utils.Date.ToPosix(Date)},
				{"type", OriginalType},
				{"recipe_uid", RecipeUid},
				{"type_uid", TypeUid},
			};
		}

		#endregion

		#region Entity

		public static string DragType = "com.garletro.paprika.Meal";
		/// <summary>
		/// Hides the base Copy with new rather than overriding it, so callers holding a SyncEntity
		/// reference get the base version.
		/// </summary>
		public new Meal Copy()
		{
			return new Meal
			{
				Id = Id,
				Uid = Uid,
				Status = Status,
				IsSynced = IsSynced,
				SyncHash = SyncHash,
				Name = Name,
				OrderFlag = OrderFlag,
				OriginalType = OriginalType,
				RecipeUid = RecipeUid,
				TypeUid = TypeUid,
				Date = Date,
			};
		}

		public override void DeleteEntity()
		{
			if (IsSynced)
				Repository.Meals.MarkDeleted(this);
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			Repository.Meals.Delete(this);
		}
		#endregion

		/// <summary>
		/// Sorts by date and shows one short date when the earliest and latest meals fall on the
		/// same day, otherwise "first - last"; an empty list gives an empty string.
		/// </summary>
		public static string DateRange(List<Meal> meals)
		{
			if (meals.Count == 0)
				return "";
			var sortedMeals = meals.OrderBy(o => o.Date).ToList();
			var first = sortedMeals.First();
			var last = sortedMeals.Last();
			if (first.Date.Value.IsSameDay(last.Date.Value))
				return first.Date.Value.ToShortDateString();
			return first.Date.Value.ToShortDateString() + " - " + last.Date.Value.ToShortDateString();
		}

		public static string DisplayString(IEnumerable<Meal> meals)
		{
			return String.Join(", ", meals.Select(o => o.DisplayName));
		}
	}
}
