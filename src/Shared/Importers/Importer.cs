/*
 * Base for recipe importers. A subclass's Parse reads a stream, fills Recipe objects, and calls
 * the protected helpers to store photos, categories and the recipe. The subclasses shown call
 * SavePhotos before SaveRecipe, and check cancellation and the recipe limit before saving each
 * recipe. Progress flows out through the ProcessedRecipes and TotalRecipes setters, which pass
 * both current values to Callback on every assignment. Categories created during one import are
 * cached on the instance so later lookups by the same name skip the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Paprika.Android.Billing;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
	public abstract class Importer
	{
		/// <summary>
		/// Receives both counts after any change to either one; totalRecipes stays null unless a
		/// subclass sets TotalRecipes.
		/// </summary>
		public interface ProgressCallback
		{
			void ImportProgress(int processedRecipes, int? totalRecipes);
		}

		private int _processedRecipes;

		private int? _totalRecipes;

		/// <summary>
		/// The implementations shown read the whole stream and return ProcessedRecipes.
		/// </summary>
		public abstract int Parse(Stream stream);

		public int ProcessedRecipes
		{
			get => _processedRecipes;
			// Notifies the callback even when the value is unchanged, so `ProcessedRecipes++` in a
			// subclass reports progress once per saved recipe.
			set
			{
				_processedRecipes = value;
				Callback?.ImportProgress(_processedRecipes, _totalRecipes);
			}
		}

		public int? TotalRecipes
		{
			get => _totalRecipes;
			set
			{
				_totalRecipes = value;
				Callback?.ImportProgress(_processedRecipes, _totalRecipes);
			}
		}

		public int UpdatedRecipes { get; set; }

		public ProgressCallback Callback { get; set; }

		/// <summary>
		/// The default token never cancels, so imports without an assigned token run to the end.
		/// </summary>
		public CancellationToken CancellationToken { get; set; }

		/// <summary>
		/// Filled only when GetCategory creates a new category; categories found in the repository
		/// are not added.
		/// </summary>
		private Dictionary<string, RecipeCategory> Categories = new Dictionary<string, RecipeCategory>();

		/// <summary>
		/// Replaces null text fields with empty strings, so stored recipes never hold null text.
		/// The single-line fields go through CleanAndCollapse and the multi-line ones through
		/// Clean.
		/// </summary>
		protected void SaveRecipe(Recipe recipe)
		{
			recipe.Name = recipe.Name?.CleanAndCollapse() ?? "";
			recipe.CookTime = recipe.CookTime?.CleanAndCollapse() ?? "";
			recipe.PrepTime = recipe.PrepTime?.CleanAndCollapse() ?? "";
			recipe.TotalTime = recipe.TotalTime?.CleanAndCollapse() ?? "";
			recipe.Difficulty = recipe.Difficulty?.CleanAndCollapse() ?? "";
			recipe.Servings = recipe.Servings?.CleanAndCollapse() ?? "";
			recipe.Source = recipe.Source?.CleanAndCollapse() ?? "";
			recipe.SourceUrl = recipe.SourceUrl?.CleanAndCollapse() ?? "";
			recipe.ImageUrl = recipe.ImageUrl?.CleanAndCollapse() ?? "";
			recipe.Ingredients = recipe.Ingredients?.Clean() ?? "";
			recipe.Directions = recipe.Directions?.Clean() ?? "";
			recipe.Notes = recipe.Notes?.Clean() ?? "";
			recipe.NutritionalInfo = recipe.NutritionalInfo?.Clean() ?? "";
			recipe.Description = recipe.Description?.Clean() ?? "";

			recipe.Scale = "";
			recipe.SelectedDirection = "";
			recipe.SelectedIngredients = "";
			recipe.Status = "modified";
			// Computed after every field is normalized and reset, so the hash reflects the values
			// actually saved.
			recipe.SyncHash = recipe.GenerateHash();

			if (recipe.Photo != null)
			{
				PhotoManager.Shared.MoveThumbnailFromTemp(recipe);
			}

			// Read before Save: a positive Id marks an existing recipe and is reported as an
			// update, otherwise as an add.
			var changeType = recipe.Id > 0 ? ChangeType.Update : ChangeType.Add;
			Repository.Recipes.Save(recipe);

			Messenger.Shared.Send(new EntityUpdated(recipe, changeType, true), typeof(Recipe));
		}

		/// <summary>
		/// Resolves a name in three steps: the local cache, then the repository by trimmed name,
		/// then a new category with the next order flag that is saved and broadcast. For example, "
		/// Soups " is looked up as "Soups". A blank name returns null, and a null name throws at
		/// Trim.
		/// </summary>
		protected RecipeCategory GetCategory(string name)
		{
			var trimmed = name.Trim();
			if (trimmed.Length == 0)
			{
				return null;
			}

			var category = Categories.Get(trimmed);
			if (category != null)
			{
				return category;
			}

			category = Repository.RecipeCategories.FindByName(trimmed);
			if (category == null)
			{
				category = new RecipeCategory
				{
					Name = trimmed,
					OrderFlag = Repository.RecipeCategories.NextOrderFlag()
				};
				Repository.RecipeCategories.Save(category);
				Messenger.Shared.Send(new EntityUpdated(category, ChangeType.Add, true), typeof(RecipeCategory));
				Categories[name] = category;
			}

			return category;
		}

		/// <summary>
		/// Links the recipe only when a category resolves, so blank names add nothing and return
		/// null.
		/// </summary>
		protected RecipeCategory AddCategoryToRecipe(string name, Recipe recipe)
		{
			var category = GetCategory(name);
			if (category != null)
			{
				Repository.Recipes.AddRecipeCategoryRelationship(recipe, category.Uid);
			}

			return category;
		}

		protected void CheckForCancellation()
		{
			CancellationToken.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// The exception is not caught by the parse loops shown, so reaching the limit stops the
		/// import before the current recipe is stored.
		/// </summary>
		protected void CheckRecipeLimit()
		{
			if (!PurchaseManager.Shared.CheckRecipeLimit())
			{
				throw new RecipeLimitException();
			}
		}

		/// <summary>
		/// The new photo takes the last photo's OrderFlag, and its name is that flag plus one. An
		/// empty list gives OrderFlag 0 and name "1"; a last OrderFlag of 2 gives OrderFlag 2 and
		/// name "3". The file is written first so its hash can be compared. With preventDuplicates,
		/// a matching hash keeps the photo out of the list, but it is still returned. The first
		/// photo also becomes the thumbnail when the recipe has none.
		/// </summary>
		protected RecipePhoto AddPhotoAndThumbIfNeeded(
			byte[] bytes,
			Recipe recipe,
			List<RecipePhoto> photos,
			PhotoManager.ExifOrientation orientation = PhotoManager.ExifOrientation.Normal,
			bool preventDuplicates = false)
		{
			var orderFlag = photos.Count > 0 ? photos.Last().OrderFlag : 0;
			var name = $"{(orderFlag + 1)}";
			var photo = new RecipePhoto
			{ 
				RecipeUid = recipe.Uid,
				IsDownloaded = true,
				IsUploaded = false,
				OrderFlag = orderFlag,
				Name = name
			};
			photo.PhotoHash = PhotoManager.Shared.ResizeAndSaveFullSize(bytes, photo.RecipeUid, photo.Filename, orientation);
			var isDuplicate = photos.Any(p => p.PhotoHash == photo.PhotoHash);
			if (!preventDuplicates || !isDuplicate)
			{
				photos.Add(photo);
			}

			if (recipe.Photo == null)
			{
				PhotoManager.Shared.ResizeAndWriteThumbnailFromPhoto(photo, recipe);
			}

			return photo;
		}

		/// <summary>
		/// Stores the bytes as the recipe's thumbnail under a fresh filename and clears ImageUrl,
		/// so the local file takes the place of any remote image.
		/// </summary>
		protected void AddThumbnail(byte[] bytes, Recipe recipe)
		{
			var filename = PhotoManager.Shared.NewFilename();
			recipe.PhotoHash = PhotoManager.Shared.ResizeAndSaveThumbnail(bytes, recipe.Uid, filename);
			recipe.Photo = filename;
			recipe.PhotoIsDownloaded = true;
			recipe.PhotoIsUploaded = false;
			recipe.ImageUrl = null;
		}

		/// <summary>
		/// An Id of 0 marks a photo not yet stored, so its file is moved out of the temp location
		/// before the database save.
		/// </summary>
		protected void SavePhotos(List<RecipePhoto> photos)
		{
			foreach (var photo in photos)
			{
				if (photo.Id == 0)
				{
					PhotoManager.Shared.MovePhotoFromTemp(photo);
				}
				Repository.RecipePhotos.Save(photo);
			}
		}
	}
}
