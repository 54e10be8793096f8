/*
 * Keeps the print, email and export layout choices in one object. LoadDefaults lays the JSON saved
 * under a single settings row over this instance, and SaveDefaults writes the serialized instance
 * back to that row. Only properties without JsonIgnore pass through that JSON, so the per-call
 * values keep whatever the caller assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Ingredients;

namespace Paprika.Shared.Utils
{
	/// <summary>
	/// What Html renders for printing, email and export. The print screen keeps its choices as
	/// defaults in the settings table; the per-call values (HtmlType, file info, units) are not kept.
	/// </summary>
	public class RecipeHtmlOptions
	{
		/// <summary>
		/// The one settings key under which the whole saved object is stored as a single JSON text.
		/// </summary>
		private const string SettingName = "RecipeHtmlOptions";

		/// <summary>
		/// JsonIgnore keeps these three out of both the save and the load, so each new instance
		/// starts from these initializers until a caller sets them.
		/// </summary>
		[JsonIgnore] public HtmlType HtmlType { get; set; } = HtmlType.Print;
		[JsonIgnore] public List<Dictionary<string, string>> RecipeFileInfo { get; set; }
		[JsonIgnore] public MeasurementSystem? MeasurementSystem { get; set; }

		public PageType PageType { get; set; } = PageType.FullPage;
		public PaperSize PaperSize { get; set; } = PaperSize.Letter;
		public Orientation Orientation { get; set; } = Orientation.Portrait;
		public FontSize FontSize { get; set; } = FontSize.Medium;
		public CardSize CardSize { get; set; } = CardSize.Card4x6;
		public DividerType DividerType { get; set; } = DividerType.Line;
		public LayoutType LayoutType { get; set; } = LayoutType.TwoColumns;
		public PhotoType PhotoType { get; set; } = PhotoType.ThumbnailOnly;
		public ThumbnailSize ThumbnailSize { get; set; } = ThumbnailSize.Medium;
		public ThumbnailPosition ThumbnailPosition { get; set; } = ThumbnailPosition.Right;
		public PhotoSize PhotoSize { get; set; } = PhotoSize.Medium;
		public decimal PageMargins { get; set; } = 0.5M;
		public decimal CardMargins { get; set; } = 0.25M;
		public bool ShowInfo { get; set; } = true;
		public bool ShowNotes { get; set; } = true;
		public bool ShowNutrition { get; set; } = true;

		public void LoadDefaults()
		{
			// A null result means nothing has been saved yet, and every property keeps its
			// initializer value.
			var json = Repository.Settings.FetchSetting(SettingName);
			if (json != null)
			{
				// PopulateObject overwrites only the properties named in the stored JSON. A
				// property missing from an older save keeps its initializer default, and the
				// ignored per-call properties are not touched.
				JsonConvert.PopulateObject(json, this);
			}
		}

		public void SaveDefaults()
		{
			Repository.Settings.Save(SettingName, JsonConvert.SerializeObject(this));
		}
	}
}
