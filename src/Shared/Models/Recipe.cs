/*
 * Recipe is a SyncEntity that holds recipe text and photo fields, along with deletion, sync and
 * export dictionaries, and scaling helpers. DeleteEntity marks a synced recipe deleted but sends
 * an unsynced one through DeleteEntityFromSync for full removal. Both paths first turn linked
 * meals and menu items into free-text entries and delete the recipe's photos. ToDictionary builds
 * the sync payload, and ToExportDictionary starts from it, removes five keys, swaps category uids
 * for names, and embeds image bytes as base64. The Scale string is parsed into a Fraction that
 * drives the ingredient and servings scaling.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Managers;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class Recipe : SyncEntity
	{
		public const string ID = "id";
		public string Name { get; set; }
		public string Ingredients { get; set; }
		public string Directions { get; set; }
		public string Description { get; set; }
		public string Notes { get; set; }
		public string NutritionalInfo { get; set; }
		public string Servings { get; set; }
		public string Difficulty { get; set; }
		public string PrepTime { get; set; }
		public string CookTime { get; set; }
		public string TotalTime { get; set; }
		public long Rating { get; set; }
		public bool InTrash { get; set; }
		public bool IsPinned { get; set; }
		public bool OnFavorites { get; set; }
		public string Source { get; set; }
		public string SourceUrl { get; set; }
		public string ImageUrl { get; set; }
		public string Photo { get; set; }
		public string PhotoHash { get; set; }
		public string PhotoLarge { get; set; }
		public bool PhotoIsDownloaded { get; set; }
		public bool PhotoIsUploaded { get; set; }
		public string Scale { get; set; }
		public string SelectedIngredients { get; set; }
		public string SelectedDirection { get; set; }
		public DateTime? Created { get; set; }
		public bool IsPartial { get; set; }

		public string DisplayName
		{
			get
			{
				return Name.HasContent() ? Name : Localized.Untitled;
			}
		}

		public Recipe() : base()
		{
			// Stored without milliseconds; ToDictionary falls back to the current time if Created
			// is ever null.
			Created = DateTime.Now.WithoutMilliseconds();
		}

		public override void DeleteEntity()
		{
			// A synced recipe is only marked deleted and keeps its photo directory; an unsynced
			// one goes through full removal.
			if (IsSynced)
			{
				// Linked items are detached first, so they keep the recipe's name as plain text.
				FlattenItems();
				MarkPhotosDeleted();
				Repository.Recipes.MarkDeleted(this);
			}
			else
			{
				DeleteEntityFromSync();
			}
		}

		public override void DeleteEntityFromSync()
		{
			FlattenItems();
			MarkPhotosDeleted();
			// Only this path removes the recipe's photo directory.
			PhotoManager.Shared.DeletePhotosDirectoryForRecipe(Uid);
			Repository.Recipes.Delete(this);
		}

		private void MarkPhotosDeleted()
		{
			var photos = Repository.RecipePhotos.FetchPhotosForRecipe(Uid);
			// Each photo's own DeleteEntity decides between marking and removing, based on that
			// photo's IsSynced.
			foreach (RecipePhoto photo in photos)
			{
				photo.DeleteEntity();
			}
		}

		/// <summary>
		/// For each meal and menu item linked by RecipeUid, this copies Name and clears the link,
		/// then saves and sends an Update message with queueSync true. Example: a meal linked to
		/// "Pancakes" becomes a free-text meal named "Pancakes", and a null Name is copied as null.
		/// </summary>
		private void FlattenItems()
		{
			var meals = Repository.Meals.FetchMealsForRecipe(Uid);
			foreach (Meal meal in meals)
			{
				meal.Name = Name;
				meal.RecipeUid = null;
				Repository.Meals.Save(meal, true);
				Messenger.Shared.Send(new Messages.EntityUpdated(meal, Messages.ChangeType.Update, true), typeof(Meal));
			}

			var menuItems = Repository.MenuItems.FetchMenuItemsForRecipe(Uid);
			foreach (MenuItem item in menuItems)
			{
				item.Name = Name;
				item.RecipeUid = null;
				Repository.MenuItems.Save(item, true);
				Messenger.Shared.Send(new Messages.EntityUpdated(item, Messages.ChangeType.Update, true), typeof(MenuItem));
			}
		}

		public override OrderedDictionary ToDictionary()
		{
			var dict = new OrderedDictionary();
			dict["uid"] = Uid;
			// True only when Status equals the Deleted constant; the sync payload carries deletion
			// as this flag.
			dict["deleted"] = (Status == SyncEntityStatus.Deleted);
			// Converts with Utils.Date.ToPosix; a null Created is sent as the current time.
			dict["created"] = Utils.Date.ToPosix(this.Created ?? DateTime.Now);
			dict["hash"] = SyncHash;
			dict["name"] = Name;
			dict["description"] = Description;
			dict["ingredients"] = this.Ingredients;
			dict["directions"] = Directions;
			dict["notes"] = Notes;
			dict["nutritional_info"] = NutritionalInfo;
			dict["prep_time"] = PrepTime;
			dict["cook_time"] = CookTime;
			dict["total_time"] = TotalTime;
			dict["difficulty"] = Difficulty;
			dict["servings"] = Servings;
			dict["rating"] = Rating;
			dict["scale"] = Scale;
			dict["source"] = Source;
			dict["source_url"] = SourceUrl;
			dict["on_favorites"] = OnFavorites;
			dict["is_pinned"] = IsPinned;
			dict["in_trash"] = InTrash;
			dict["photo"] = Photo;
			dict["photo_large"] = PhotoLarge;
			dict["photo_hash"] = PhotoHash;
			dict["image_url"] = ImageUrl;
			// Sync carries category uids here, which ToExportDictionary later replaces with
			// display names.
			dict["categories"] = Repository.Recipes.FetchCategoryUidsForRecipe(this);
			// When Photo is set but no hash is stored, the hash comes from the thumbnail bytes for
			// this payload only; PhotoHash itself stays null.
			if (Photo != null && PhotoHash == null)
			{
				var data = PhotoManager.Shared.ReadRecipeThumbnail(this);
				if (data != null)
				{
					dict["photo_hash"] = PhotoManager.Shared.GenerateHash(data);
				}
			}
			return dict;
		}

		public OrderedDictionary ToExportDictionary()
		{
			var dict = this.ToDictionary();
			// These five keys are left out of exports.
			dict.Remove("on_favorites");
			dict.Remove("is_pinned");
			dict.Remove("deleted");
			dict.Remove("scale");
			dict.Remove("in_trash");

			var categories = Repository.RecipeCategories.FetchCategoriesForRecipe(this);
			dict["categories"] = categories.Select(o => o.DisplayName).ToList();

			// The thumbnail is read whatever Photo holds, and photo_data is added only when bytes
			// come back.
			var data = PhotoManager.Shared.ReadRecipeThumbnail(this);
			if (data != null)
			{
				dict["photo_data"] = System.Convert.ToBase64String(data);
			}

			var pics = new System.Collections.Generic.List<OrderedDictionary>();
			foreach (RecipePhoto photo in Repository.RecipePhotos.FetchPhotosForRecipe(this.Uid))
			{
				// Only downloaded photos whose bytes can be read are exported; the rest are
				// skipped. The "photos" key is always present, possibly as an empty list.
				if (photo.IsDownloaded)
				{
					var picData = PhotoManager.Shared.ReadRecipePhoto(photo);
					if (picData != null)
					{
						var picDict = new OrderedDictionary();
						picDict["name"] = photo.Name;
						picDict["filename"] = photo.Filename;
						picDict["hash"] = photo.PhotoHash;
						picDict["data"] = System.Convert.ToBase64String(picData);
						pics.Add(picDict);
					}
				}
			}
			dict["photos"] = pics;
			return dict;
		}

		public static string DragType = "com.garletro.paprika.Recipe";

		public string FileTitle
		{
			get
			{
				if (!string.IsNullOrEmpty(Name))
				{
					// A non-empty Name that becomes empty after Sanitized and Trim yields an empty
					// title, not the Untitled text.
					return Name.Sanitized().Trim().Truncate(235);
				}
				return Localized.Untitled;
			}
		}

		public Fraction ScaledFraction
		{
			get
			{
				// Returns null when Scale is empty or cannot be parsed; callers treat that as a
				// factor of 1.
				if (!string.IsNullOrEmpty(this.Scale))
				{
					var fraction = Fraction.ParseFraction(Scale);
					if (fraction != null)
					{
						return fraction;
					}
				}
				return null;
			}
		}

		public string GetScaledIngredients(MeasurementSystem? system = null)
		{
			// Null or empty ingredient text is returned unchanged.
			if (string.IsNullOrEmpty(this.Ingredients))
			{
				return this.Ingredients;
			}

			var fraction = ScaledFraction ?? new Fraction(1);
			// The scaler runs when the factor is not 1 or a system is given. Example: Scale "1/2"
			// scales by one half; Scale "1" with a system only converts units; Scale "1" with no
			// system returns the text unchanged.
			if (fraction.ToDouble() != 1 || system != null)
			{
				var scaler = new IngredientScaler();
				return scaler.Scale(this.Ingredients, fraction, system);
			}
			else
			{
				return this.Ingredients;
			}
		}

		public string GetScaledServings(bool showScale)
		{
			string servings = Servings ?? "";
			var fraction = ScaledFraction;
			// A missing scale or a factor of 1 leaves Servings as it is, apart from the trimming
			// below.
			if (fraction != null && fraction.ToDouble() != 1)
			{
				// Empty servings still get the suffix; the final Trim drops the leading space, so
				// the result is "(" + Localized.Scaled + ...)".
				if (!string.IsNullOrEmpty(servings))
				{
					var scaler = new IngredientScaler();
					servings = scaler.Scale(servings, fraction);
				}
				if (showScale)
				{
					var scaleString = fraction.ToMixedNumberString();
					servings += " (" + Localized.Scaled + " " + scaleString + "x)";
				}
				else
				{
					servings += " (" + Localized.Scaled + ")";
				}
			}
			return servings.Trim();
		}

		public List<string> GetScaledIngredientList()
		{
			if (string.IsNullOrEmpty(this.Ingredients))
			{
				return new List<string>();
			}

			// Scales with no measurement system, then strips markdown and keeps each non-blank
			// line, trimmed, in order.
			var scaledIngredients = GetScaledIngredients();
			var parser = new MarkdownParser();
			var markdown = parser.RemoveMarkdown(scaledIngredients, Utils.TextType.Ingredients, true, true);
			var lines = new List<string>();
			foreach (string part in markdown.Split(StringSeparator.Newlines))
			{
				string trimmed = part.Trim();
				if (trimmed.Length > 0)
				{
					lines.Add(trimmed);
				}
			}
			return lines;
		}

	}
}
