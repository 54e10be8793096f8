/*
 * Meal type entity with a name, color, export settings and order, plus the palette of selectable
 * colors. Built-in names are stored in English and translated for display. Deletion first detaches
 * every meal and menu item using the type by clearing its TypeUid. MealTypeDefaultExtensions
 * supplies the name, color and export settings for each of the four Default values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	/// <summary>
	/// Pairs a localized color name with its hex code for the Colors palette.
	/// </summary>
	public class MealTypeColor
	{
		public string Name { get; set; }
		public string Hex { get; set; }

		public MealTypeColor(string name, string hex)
		{
			Name = name;
			Hex = hex;
		}
	}

	public partial class MealType : SyncEntity, OrderableEntity
	{
		#region Properties

		public string Name { get; set;  }
		public long OrderFlag { get; set; }
		public long? OriginalType { get; set; }
		public long ExportTime { get; set; }
		public string Color { get; set; }
		public DateTime? LastUsed { get; set; }
		public bool ExportAllDay { get; set; }

		public enum Default : long
		{
			Breakfast,
			Lunch,
			Dinner,
			Snacks,
		}

		/// <summary>
		/// Shared static list; the default type colors returned by GetColor are the Orange, Green,
		/// Blue and Purple entries here.
		/// </summary>
		public static List<MealTypeColor> Colors = new List<MealTypeColor>() {
			new MealTypeColor(Localized.Red, "#E3051A"),
			new MealTypeColor(Localized.Orange, "#E36C0C"),
			new MealTypeColor(Localized.Yellow, "#FFCC00"),
			new MealTypeColor(Localized.Green, "#377118"),
			new MealTypeColor(Localized.Blue, "#2161C9"),
			new MealTypeColor(Localized.Purple, "#711D75"),
			new MealTypeColor(Localized.Teal, "#008080"),
			new MealTypeColor(Localized.Brown, "#8B4513"),
			new MealTypeColor(Localized.Grey, "#838383"),
			new MealTypeColor(Localized.Black, "#000000")
		};

		/// <summary>
		/// Types without an OriginalType can always be deleted; types with one only when it is 0
		/// and the uid differs from the single fixed value checked here.
		/// </summary>
		public bool CanBeDeleted
		{
			get {
				if (OriginalType != null)
					return OriginalType.Value == 0 && Uid != "913D33C7FD39DB8C8C4514669B011F617D911345592CC77B309B812667959720";
				return true;
			}
		}
		public string DisplayName
		{
			get {
				// Only the four built-in English names are translated; custom names are shown as
				// stored.
				switch (Name)
				{
					case "Breakfast":
						return Localized.Breakfast;
					case "Lunch":
						return Localized.Lunch;
					case "Dinner":
						return Localized.Dinner;
					case "Snacks":
						return Localized.Snacks;
				}
				return Name ?? "";
			}
			set {
				// Assigning the text already shown leaves Name untouched, so a built-in type keeps
				// the English name this switch recognises.
				if (value != DisplayName) {
					Name = value;
				}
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
				{"order_flag", OrderFlag},
				{"name", Name},
				{"color", Color},
				{"export_all_day", ExportAllDay},
				{"export_time", ExportTime},
				{"original_type", OriginalType},
			};
		}

		#endregion

		#region Entity

		/// <summary>
		/// Copies every stored property, base fields included; because it is declared with new, it
		/// is only chosen through a MealType reference.
		/// </summary>
		public new MealType Copy()
		{
			return new MealType
			{
				Id = Id,
				Uid = Uid,
				Status = Status,
				IsSynced = IsSynced,
				SyncHash = SyncHash,
				Name = Name,
				OrderFlag = OrderFlag,
				OriginalType = OriginalType,
				ExportTime = ExportTime,
				Color = Color,
				LastUsed = LastUsed,
				ExportAllDay = ExportAllDay,
			};
		}

		public override void DeleteEntity()
		{
			if (IsSynced) {
				ChangeItemsToDefaultType();
				Repository.MealTypes.MarkDeleted(this);
			}
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			ChangeItemsToDefaultType();
			Repository.MealTypes.Delete(this);
		}
		#endregion

		#region ChangeItemsToDefaultType

		/// <summary>
		/// Meals and menu items lose their type uid rather than being deleted; each is saved and
		/// broadcast as updated on both delete paths.
		/// </summary>
		private void ChangeItemsToDefaultType()
		{
			foreach (var item in Repository.Meals.FetchByMealType(this)) {
				item.TypeUid = null;
				Repository.Meals.Save(item, true);
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, true));
			}
			foreach (var item in Repository.MenuItems.FetchByMealType(this)) {
				item.TypeUid = null;
				Repository.MenuItems.Save(item, true);
				Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, true));
			}
		}

		#endregion
	}

	public static partial class MealTypeDefaultExtensions
	{
		/// <summary>
		/// Returns the English names that DisplayName translates, or null for a value outside the
		/// four defaults.
		/// </summary>
		public static string GetName(this MealType.Default type)
		{
			switch (type)
			{
				case MealType.Default.Breakfast: return "Breakfast";
				case MealType.Default.Lunch: return "Lunch";
				case MealType.Default.Dinner: return "Dinner";
				case MealType.Default.Snacks: return "Snacks";
			}
			return null;
		}
		public static string GetColor(this MealType.Default type)
		{
			switch (type)
			{
				case MealType.Default.Breakfast: return "#E36C0C";
				case MealType.Default.Lunch: return "#377118";
				case MealType.Default.Dinner: return "#2161C9";
				case MealType.Default.Snacks: return "#711D75";
			}
			return null;
		}
		/// <summary>
		/// Values outside the four defaults give 0, the same as Snacks.
		/// </summary>
		public static long GetExportTime(this MealType.Default type)
		{
			switch (type)
			{
				case MealType.Default.Breakfast: return 28800;
				case MealType.Default.Lunch: return 43200;
				case MealType.Default.Dinner: return 64800;
				case MealType.Default.Snacks: return 0;
			}
			return 0;
		}
		/// <summary>
		/// Snacks is the only default exported as all-day.
		/// </summary>
		public static bool GetExportAllDay(this MealType.Default type)
		{
			return type == MealType.Default.Snacks;
		}
	}
}
