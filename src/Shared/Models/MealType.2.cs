using Paprika.Shared.Database;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;
using System;
using System.Collections.Specialized;

namespace Paprika.Shared.Models
{
	/// <summary>
	/// Named and unnamed variants sit in separate million-based bands so each group keeps its own
	/// order.
	/// </summary>
	public enum MealTypeOrderFlag
	{
		NamedBreakfast = 1000000,
		NamedLunch,
		NamedDinner,
		NamedSnacks,
		/// <summary>
		/// Follows as 2000001 to 2000003 for Lunch, Dinner and Snacks.
		/// </summary>
		Breakfast = 2000000,
		Lunch,
		Dinner,
		Snacks
	}

	public partial class MealType : SyncEntity, OrderableEntity
	{
		public string Name { get; set; }
		public long? OriginalType { get; set; }
		public long OrderFlag { get; set; }
		public long ExportTime { get; set; }
		public bool InTrash { get; set; }
		public bool ExportAllDay { get; set; }
		public int Color { get; set; }

		/// <summary>
		/// These numbers are stored in OriginalType and OrderFlag, so do not renumber them.
		/// </summary>
		public enum Default
		{
			Breakfast = 0,
			Lunch = 1,
			Dinner = 2,
			Snacks = 3
		}

		public override OrderedDictionary ToDictionary()
		{
			return new OrderedDictionary
			{
				{ "uid", Uid },
				{ "deleted", Status == SyncEntityStatus.Deleted },
				{ "order_flag", OrderFlag },
				{ "name", Name },
				{ "color", Color },
				{ "export_time", ExportTime },
				{ "export_all_day", ExportAllDay }
			};
		}

		/// <summary>
		/// Synced types are only marked deleted so the deletion can sync; unsynced ones are removed
		/// outright.
		/// </summary>
		public override void DeleteEntity()
		{
			if (IsSynced)
			{
				Repository.MealTypes.MarkDeleted(this);
			}
			else
			{
				DeleteEntityFromSync();
			}
		}

		public override void DeleteEntityFromSync()
		{
			Repository.MealTypes.Delete(this);
		}
	}

	public static class MealTypeDefaultExtensions
	{
		public static string GetName(this MealType.Default d)
		{
			switch (d)
			{
				case MealType.Default.Breakfast:
					return Localized.Breakfast;
				case MealType.Default.Lunch:
					return Localized.Lunch;
				case MealType.Default.Dinner:
					return Localized.Dinner;
				case MealType.Default.Snacks:
					return Localized.Snacks;
				default:
					return "";
			}
		}

		public static int GetColor(this MealType.Default d)
		{
			switch (d)
			{
				case MealType.Default.Breakfast:
					return "#FEEE8F".ParseColor();
				case MealType.Default.Lunch:
					return "#4ECEFE".ParseColor();
				case MealType.Default.Dinner:
					return "#FE534E".ParseColor();
				case MealType.Default.Snacks:
					return "#535DCA".ParseColor();
				default:
					return "#000000".ParseColor();
			}
		}

		/// <summary>
		/// Local time of day on today's date, in Unix milliseconds; for example, Breakfast is 08:00
		/// today.
		/// </summary>
		public static long GetExportTime(this MealType.Default d)
		{
			DateTime now = DateTime.Now;
			switch (d)
			{
				case MealType.Default.Breakfast:
					return now.Date.ToDateTimeOffset(new TimeSpan(8, 0, 0)).ToUnixTimeMilliseconds();
				case MealType.Default.Lunch:
					return now.Date.ToDateTimeOffset(new TimeSpan(11, 30, 0)).ToUnixTimeMilliseconds();
				case MealType.Default.Dinner:
					return now.Date.ToDateTimeOffset(new TimeSpan(18, 0, 0)).ToUnixTimeMilliseconds();
				case MealType.Default.Snacks:
					return now.Date.ToDateTimeOffset(new TimeSpan(14, 30, 0)).ToUnixTimeMilliseconds();
				default:
					return now.Date.ToUnixTimeMilliseconds();
			}
		}

		public static bool GetExportAllDay(this MealType.Default d)
		{
			return false;
		}

		/// <summary>
		/// Matches on the localized name, so this returns null for names in another language;
		/// unknown names also return null.
		/// </summary>
		public static MealType.Default? GetDefaultType(this string s)
		{
			var values = (MealType.Default[])Enum.GetValues(typeof(MealType.Default));
			for (int i = 0; i < values.Length; i++)
			{
				var value = values[i];
				if (value.GetName() == s)
				{
					return value;
				}
			}
			return null;
		}
	}
}
