/*
 * Holds the editing state for one recipe: the recipe, its photos and categories, and a record of
 * the thumbnail being replaced. The constructor loads an existing recipe's photos and categories
 * from the repositories, or starts with empty lists. ToJSON and FromJSON carry that whole state
 * through a JSON string. The add and delete methods change only this in-memory state and write new
 * images through PhotoManager; replaced thumbnail files and photo records are left alone until
 * SaveRecipe. SaveRecipe normalizes the text fields, syncs categories, photos and the thumbnail
 * file, saves the recipe, posts an EntityUpdated message and deletes the recipe's temp photos
 * directory. CancelEdits only deletes that directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Utils
{
    public class EditRecipeInfo
    {
        public Recipe Recipe;
        public List<RecipePhoto> Photos;
        public List<RecipeCategory> Categories;
        /// <summary>
        /// Filename of the thumbnail that was in place before the latest AddThumbnail,
        /// AddThumbnailFromPhoto or DeleteThumbnail call. At save, UpdateThumbnail deletes that
        /// file if the thumbnail has changed.
        /// </summary>
        public string PreviousPhoto;
        /// <summary>
        /// Becomes true once a thumbnail is added in this edit. It is copied into
        /// PreviousThumbWasNew when the thumbnail is replaced or removed, and that copy is passed
        /// to DeleteThumbnailFile at save.
        /// </summary>
        public bool ThumbIsNew;
        public bool PreviousThumbWasNew;

        /// <summary>
        /// Builds a new list on each access, dropping photos marked for deletion and sorting by
        /// OrderFlag with Uid breaking ties. Adding or removing items in the returned list does not
        /// change Photos.
        /// </summary>
        public List<RecipePhoto> NonDeletedPhotos
        {
            get
            {
                var nonDeletedPhotos = Photos.Where(p => !p.IsPendingDeletion);
                var orderedPhotos = nonDeletedPhotos.OrderBy(p => p.OrderFlag).ThenBy(p => p.Uid);
                return orderedPhotos.ToList();
            }
        }

        /// <summary>
        /// One past the highest OrderFlag among visible photos, or 0 when there are none. For flags
        /// 0, 1 and 4 this gives 5, and NextPhotoName then gives "6".
        /// </summary>
        public long NextPhotoOrderFlag => NonDeletedPhotos.Count > 0 ? NonDeletedPhotos.Last().OrderFlag + 1 : 0;
        public string NextPhotoName => $"{(NextPhotoOrderFlag + 1)}";

        /// <summary>
        /// True only when the recipe has no thumbnail and every photo is pending deletion or there
        /// are none. _AddPhoto uses it to make a newly added photo the thumbnail.
        /// </summary>
        public bool NeedsThumb => Recipe.Photo == null && NonDeletedPhotos.Count == 0;

        /// <summary>
        /// An Id of 0 marks a recipe that has not been saved yet. SaveRecipe uses Id &gt; 0 to
        /// choose between Update and Create.
        /// </summary>
        public bool IsNew => Recipe.Id == 0;
        
        #region Initializers
        
        /// <summary>
        /// A passed recipe is reloaded from the repository by its Id, so only its Id is used here.
        /// With no recipe, a new Recipe is created.
        /// </summary>
        public EditRecipeInfo(Recipe recipe = null)
        {
            Recipe = recipe != null ? Repository.Recipes.FindById(recipe.Id) : new Recipe();
            // Only a recipe with a nonzero Id has stored categories and photos. Otherwise both
            // lists start empty, so later code can add to them without null checks.
            if (Recipe.Id != 0)
            {
                Categories = Repository.RecipeCategories.FetchCategoriesForRecipe(Recipe).ToList();
                Photos = Repository.RecipePhotos.FetchPhotosForRecipe(Recipe.Uid).ToList();
            }
            else
            {
                Categories = new List<RecipeCategory>();
                Photos = new List<RecipePhoto>();
            }
        }
        
        #endregion
        
        #region JSON Serialization
        
        /// <summary>
        /// Starts from Recipe.ToDictionary and adds the local id, sync, photo state, selection and
        /// status keys that FromJSON reads back. The prev_photo and thumb_is_new keys are written
        /// only when they apply, and FromJSON treats a missing one as null or false.
        /// </summary>
        public string ToJSON()
        {
            var dict = new OrderedDictionary();
            var recipeDict = Recipe.ToDictionary();

            recipeDict["id"] = Recipe.Id;
            recipeDict["is_synced"] = Recipe.IsSynced;
            recipeDict["photo_is_uploaded"] = Recipe.PhotoIsUploaded;
            recipeDict["photo_is_downloaded"] = Recipe.PhotoIsDownloaded;
            recipeDict["selected_ingredients"] = Recipe.SelectedIngredients;
            recipeDict["selected_direction"] = Recipe.SelectedDirection;
            recipeDict["status"] = Recipe.Status;

            dict["recipe"] = recipeDict;
            if (PreviousPhoto != null)
            {
                dict["prev_photo"] = PreviousPhoto;
                dict["prev_thumb_was_new"] = PreviousThumbWasNew;
            }
            if (Recipe.Photo != null)
            {
                dict["thumb_is_new"] = ThumbIsNew;
            }

            SerializePhotos(dict);
            // Categories are stored by Id only; FromJSON looks them up again through the
            // repository.
            dict["category_ids"] = Categories.Select(o => o.Id).ToList();

            return JsonConvert.SerializeObject(dict);
        }

        /// <summary>
        /// Leaves out the photos key entirely when Photos is null or empty, and FromJSON then
        /// restores an empty list.
        /// </summary>
        private void SerializePhotos(OrderedDictionary dict)
        {
            if (Photos != null && Photos.Count > 0)
            {
                var photosArray = new List<OrderedDictionary>();
                foreach (var photo in Photos)
                {
                    photosArray.Add(ToPhotoDict(photo));
                }

                dict["photos"] = photosArray;
            }
        }

        /// <summary>
        /// Adds the local id, status, download, upload, deletion and sync keys to the photo's own
        /// dictionary. DeserializePhoto reads them back under the same names.
        /// </summary>
        private static OrderedDictionary ToPhotoDict(RecipePhoto photo)
        {
            var photoDict = photo.ToDictionary();

            photoDict["id"] = photo.Id;
            photoDict["status"] = photo.Status;
            photoDict["download_error_message"] = photo.DownloadErrorMessage;
            photoDict["is_downloaded"] = photo.IsDownloaded;
            photoDict["is_download_errored"] = photo.IsDownloadErrored;
            photoDict["is_uploaded"] = photo.IsUploaded;
            photoDict["is_pending_deletion"] = photo.IsPendingDeletion;
            photoDict["is_synced"] = photo.IsSynced;
            
            return photoDict;
        }

        public static string ToPhotoJSON(RecipePhoto photo)
        {
            return JsonConvert.SerializeObject(ToPhotoDict(photo));
        }

        /// <summary>
        /// Builds a blank EditRecipeInfo, then replaces its Recipe, Categories and Photos with
        /// values from the JSON. Keys read with a non-nullable cast must be present: the recipe's
        /// id, rating, is_synced, photo_is_downloaded and photo_is_uploaded. The keys in_trash,
        /// is_pinned and on_favorites default to false when missing.
        /// </summary>
        public static EditRecipeInfo FromJSON(string json)
        {
            var obj = JObject.Parse(json);
            var info = new EditRecipeInfo();

            var recipeJSON = obj["recipe"];
            var recipe = new Recipe()
            {
                Id = (long) recipeJSON["id"],
                Name = (string) recipeJSON["name"],
                Uid = (string) recipeJSON["uid"],
                SyncHash = (string) recipeJSON["hash"],
                Status = (string) recipeJSON["status"],
                PrepTime = (string) recipeJSON["prep_time"],
                CookTime = (string) recipeJSON["cook_time"],
                TotalTime = (string) recipeJSON["total_time"],
                Servings = (string) recipeJSON["servings"],
                Difficulty = (string) recipeJSON["difficulty"],
                Description = (string) recipeJSON["description"],
                Ingredients = (string) recipeJSON["ingredients"],
                Directions = (string) recipeJSON["directions"],
                Notes = (string) recipeJSON["notes"],
                NutritionalInfo = (string) recipeJSON["nutritional_info"],
                Source = (string) recipeJSON["source"],
                SourceUrl = (string) recipeJSON["source_url"],
                Rating = (long) recipeJSON["rating"],
                IsSynced = (bool) recipeJSON["is_synced"],
                InTrash = (bool?) recipeJSON["in_trash"] ?? false,
                IsPinned = (bool?) recipeJSON["is_pinned"] ?? false,
                OnFavorites = (bool?) recipeJSON["on_favorites"] ?? false,
                Scale = (string) recipeJSON["scale"],
                SelectedIngredients = (string) recipeJSON["selected_ingredients"],
                SelectedDirection = (string) recipeJSON["selected_direction"],
                Photo = (string) recipeJSON["photo"],
                PhotoHash = (string) recipeJSON["photo_hash"],
                PhotoLarge = (string) recipeJSON["photo_large"],
                ImageUrl = (string) recipeJSON["image_url"],
                PhotoIsDownloaded = (bool) recipeJSON["photo_is_downloaded"],
                PhotoIsUploaded = (bool) recipeJSON["photo_is_uploaded"],
            };
            // The created key is optional; when present it is parsed through Date.FromPosix.
            var created = (string) recipeJSON["created"];
            if (created != null)
            {
                recipe.Created = Date.FromPosix(created);
            }
            info.Recipe = recipe;
            
            // ToJSON always writes category_ids, and it is read here without a null check.
            var categories = obj["category_ids"].ToObject<List<long>>();
            info.Categories =  Repository.RecipeCategories.FindCategoriesById(categories.ToArray()).ToList();

            List<RecipePhoto> photos = new List<RecipePhoto>();
            var photosJson = obj["photos"];
            if (photosJson != null)
            {
                photos = DeserializePhotos(photosJson);
            }
            info.Photos = photos;
            
            // A missing prev_photo gives null, and a missing thumb_is_new or prev_thumb_was_new
            // gives false, matching the keys ToJSON leaves out.
            info.PreviousPhoto = (string) obj["prev_photo"];
            info.ThumbIsNew = (bool?) obj["thumb_is_new"] ?? false;
            info.PreviousThumbWasNew = (bool?) obj["prev_thumb_was_new"] ?? false;

            return info;
        }

        private static List<RecipePhoto> DeserializePhotos(JToken photosJson)
        {
            var photos = new List<RecipePhoto>();
            foreach (var photoJson in photosJson)
            {
                photos.Add(DeserializePhoto(photoJson));
            }

            return photos;
        }

        /// <summary>
        /// The id, order_flag and five boolean flags are cast to non-nullable types, so each
        /// serialized photo must carry them. ToPhotoDict always writes the id and the boolean
        /// flags.
        /// </summary>
        private static RecipePhoto DeserializePhoto(JToken jToken)
        {
            return new RecipePhoto()
            {
                Id = (long) jToken["id"],
                Uid = (string) jToken["uid"],
                RecipeUid = (string) jToken["recipe_uid"],
                Status = (string) jToken["status"],
                Filename = (string) jToken["filename"],
                Name = (string) jToken["name"],
                OrderFlag = (long) jToken["order_flag"],
                PhotoHash = (string) jToken["hash"],
                
                DownloadErrorMessage = (string) jToken["download_error_message"],
                IsDownloaded = (bool) jToken["is_downloaded"],
                IsDownloadErrored = (bool) jToken["is_download_errored"],
                IsUploaded = (bool) jToken["is_uploaded"],
                IsPendingDeletion = (bool) jToken["is_pending_deletion"],
                IsSynced = (bool) jToken["is_synced"],
            };
        }
        
        public static RecipePhoto FromPhotoJSON(string photoJson)
        {
            return DeserializePhoto(JObject.Parse(photoJson));
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// True if any listed text field is non-empty, the rating is above 0, a thumbnail is set,
        /// any photo is not pending deletion, or any category is chosen. Source, SourceUrl and
        /// Scale are not among the checked fields.
        /// </summary>
        public bool HasData
        {
            get
            {
                var fieldsHaveData = new List<string>
                {
                    Recipe.Name,
                    Recipe.Description,
                    Recipe.Ingredients,
                    Recipe.Directions,
                    Recipe.NutritionalInfo,
                    Recipe.Notes,
                    Recipe.PrepTime,
                    Recipe.CookTime,
                    Recipe.TotalTime,
                    Recipe.Servings,
                    Recipe.Difficulty,
                }.Where(field => !string.IsNullOrEmpty(field)).Count() > 0;
                var ratingHasData = Recipe.Rating > 0;
                var thumbHasData = Recipe.Photo != null;

                var photosHaveData = NonDeletedPhotos.Count > 0;
                var categoriesHaveData = Categories.Count > 0;

                return fieldsHaveData || ratingHasData || thumbHasData || photosHaveData || categoriesHaveData;
            }
        }

        /// <summary>
        /// Builds an unsaved copy of a recipe. The text fields, times, rating and source are
        /// copied, the name goes through the localized copy format, and the categories are fetched
        /// from the original. Only downloaded photos are copied, as new RecipePhoto objects with Id
        /// 0, so UpdatePhotos treats them as new when the copy is saved.
        /// </summary>
        public static EditRecipeInfo Duplicate(Recipe recipe)
        {
            var newInfo = new EditRecipeInfo();

            // A partial recipe is reloaded in full before its fields are read.
            if (recipe.IsPartial)
                recipe = Repository.Recipes.FindById(recipe.Id);

            newInfo.Recipe.Name = string.Format(Localized.RecipeNameCopy, recipe.Name);
            newInfo.Recipe.Description = recipe.Description;
            newInfo.Recipe.Ingredients = recipe.Ingredients;
            newInfo.Recipe.Directions = recipe.Directions;
            newInfo.Recipe.Notes = recipe.Notes;
            newInfo.Recipe.NutritionalInfo = recipe.NutritionalInfo;

            newInfo.Recipe.PrepTime = recipe.PrepTime;
            newInfo.Recipe.CookTime = recipe.CookTime;
            newInfo.Recipe.TotalTime = recipe.TotalTime;
            newInfo.Recipe.Servings = recipe.Servings;
            newInfo.Recipe.Difficulty = recipe.Difficulty;

            newInfo.Recipe.Rating = recipe.Rating;
            newInfo.Recipe.Source = recipe.Source;
            newInfo.Recipe.SourceUrl = recipe.SourceUrl;

            newInfo.Categories = Repository.RecipeCategories.FetchCategoriesForRecipe(recipe).ToList();

            var photos = Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid);
            foreach (var photo in photos)
            {
                if (!photo.IsDownloaded)
                    continue;
                
                var newPhoto = new RecipePhoto
                {
                    IsDownloaded = true,
                    IsUploaded = false,
                    RecipeUid = newInfo.Recipe.Uid,
                    OrderFlag = photo.OrderFlag,
                    Name = photo.Name,
                    PhotoHash = photo.PhotoHash,

                };

                // The PhotoLarge check below reads newPhoto.Filename after this copy call.
                PhotoManager.Shared.CopyPhotoToDuplicateRecipe(photo, newPhoto);

                // When the original's large photo is one of its photos, the copy's PhotoLarge
                // points at the copied file instead.
                if (recipe.PhotoLarge != null && photo.Filename == recipe.PhotoLarge)
                    newInfo.Recipe.PhotoLarge = newPhoto.Filename;

                newInfo.Photos.Add(newPhoto);
            }

            // The thumbnail is copied under a new filename only when it exists and is downloaded.
            // ThumbIsNew is set and PreviousPhoto stays null, so at save UpdateThumbnail sees a
            // changed thumbnail and moves it from temp.
            if (recipe.Photo != null && recipe.PhotoIsDownloaded)
            {
                newInfo.ThumbIsNew = true;
                newInfo.Recipe.ImageUrl = recipe.ImageUrl;
                newInfo.Recipe.PhotoIsDownloaded = true;
                newInfo.Recipe.PhotoIsUploaded = false;
                newInfo.Recipe.PhotoHash = recipe.PhotoHash;
                newInfo.Recipe.Photo = PhotoManager.Shared.NewFilename();
                PhotoManager.Shared.CopyThumbnailToDuplicateRecipe(recipe, newInfo.Recipe);
            }

            return newInfo;
        }

        #endregion

        #region Save / Cancel

        /// <summary>
        /// Order matters here. Nulls are replaced before flattening so CleanAndCollapse receives
        /// strings. Categories, photos and the thumbnail are synced before Repository.Recipes.Save,
        /// so a change such as an ImageUrl cleared by UpdateThumbnail is part of the saved recipe.
        /// </summary>
        public void SaveRecipe()
        {
            var changeType = Recipe.Id > 0 ? ChangeType.Update : ChangeType.Create;
            // Created is stamped only on the first save, with milliseconds dropped.
            if (changeType == ChangeType.Create)
                Recipe.Created = DateTime.Now.WithoutMilliseconds();
            
            FixNullStringValues();
            FlattenSingleLineFields();
            UpdateCategories();
            UpdatePhotos();
            UpdateThumbnail();

            Repository.Recipes.Save(Recipe, true);
            Messenger.Shared.Send(new EntityUpdated(Recipe, changeType), typeof(Recipe));
            
			// Runs last, after UpdatePhotos and UpdateThumbnail have made their move-from-temp
			// calls.
			PhotoManager.Shared.DeleteTempPhotosDirectoryForRecipe(Recipe.Uid);
        }

        /// <summary>
        /// Only the temp photos directory is removed. The previous thumbnail file and photos marked
        /// for deletion stay as they are, because they are removed only in SaveRecipe.
        /// </summary>
        public void CancelEdits()
        {
            PhotoManager.Shared.DeleteTempPhotosDirectoryForRecipe(Recipe.Uid);
        }
        
        /// <summary>
        /// Collapses the single-line fields only; Ingredients, Directions, Notes, Description and
        /// NutritionalInfo are left as entered.
        /// </summary>
        private void FlattenSingleLineFields()
        {
            Recipe.Name = Recipe.Name.CleanAndCollapse();
            Recipe.PrepTime = Recipe.PrepTime.CleanAndCollapse();
            Recipe.CookTime = Recipe.CookTime.CleanAndCollapse();
            Recipe.TotalTime = Recipe.TotalTime.CleanAndCollapse();
            Recipe.Servings = Recipe.Servings.CleanAndCollapse();
            Recipe.Difficulty = Recipe.Difficulty.CleanAndCollapse();
            Recipe.Source = Recipe.Source.CleanAndCollapse();
            Recipe.SourceUrl = Recipe.SourceUrl.CleanAndCollapse();
        }

        private void FixNullStringValues()
        {
            // Always use empty strings instead of null
            Recipe.Name             = Recipe.Name ?? "";
            Recipe.PrepTime         = Recipe.PrepTime ?? "";
            Recipe.CookTime         = Recipe.CookTime ?? "";
            Recipe.TotalTime        = Recipe.TotalTime ?? "";
            Recipe.Servings         = Recipe.Servings ?? "";
            Recipe.Difficulty       = Recipe.Difficulty ?? "";
            Recipe.Source           = Recipe.Source ?? "";
            Recipe.SourceUrl        = Recipe.SourceUrl ?? "";
            Recipe.Ingredients      = Recipe.Ingredients ?? "";
            Recipe.Directions       = Recipe.Directions ?? "";
            Recipe.Description      = Recipe.Description ?? "";
            Recipe.Notes            = Recipe.Notes ?? "";
            Recipe.NutritionalInfo  = Recipe.NutritionalInfo ?? "";
        }

        #endregion

        #region Misc.

        /// <summary>
        /// Walks every photo in OrderFlag then Uid order, including those pending deletion. A photo
        /// that is neither new (Id 0) nor found in the repository by Uid is skipped. Pending
        /// deletions are deleted and announced. The rest get consecutive OrderFlag values from 0,
        /// so flags 2, 5 and 9 with the 5 deleted become 0 and 1.
        /// </summary>
        private void UpdatePhotos()
        {
            var existingPhotos = Repository.RecipePhotos.FetchPhotosForRecipe(Recipe.Uid).ToList();
            var orderIndex = 0;
            foreach (var photo in Photos.OrderBy(p => p.OrderFlag).ThenBy(p => p.Uid))
            {
                var isNew = photo.Id == 0;
                var existingPhoto = existingPhotos.Find(p => photo.Uid == p.Uid);
                var existed = existingPhoto != null;

                if (isNew || existed)
                {
                    if (photo.IsPendingDeletion)
                    {
                        photo.DeleteEntity();
                        Messenger.Shared.Send(new EntityUpdated(photo, ChangeType.Remove), typeof(RecipePhoto));
                    }
                    else
                    {
                        if (isNew)
                        {
                            // New photos are moved out of the temp area before they are saved.
                            PhotoManager.Shared.MovePhotoFromTemp(photo);
                        }
                        
                        photo.OrderFlag = orderIndex;
                        // existingPhoto is read only when isNew is false, and in that case the
                        // photo was found, so it is not null. An existing photo whose order and
                        // name are unchanged is neither saved nor announced.
                        var needsSave = isNew || photo.OrderFlag != existingPhoto.OrderFlag || photo.Name != existingPhoto.Name;
                        if (needsSave)
                        {
                            Repository.RecipePhotos.Save(photo);
                            Messenger.Shared.Send(new EntityUpdated(photo, isNew ? ChangeType.Create : ChangeType.Update), typeof(RecipePhoto));
                        }
                        
                        orderIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the thumbnail and its related fields in memory only. UpdateThumbnail deletes the
        /// file later, using the PreviousPhoto and PreviousThumbWasNew values recorded here.
        /// </summary>
        public void DeleteThumbnail()
        {
            PreviousPhoto = Recipe.Photo;
            Recipe.Photo = null;
            Recipe.PhotoHash = null;

            Recipe.ImageUrl = null;
            Recipe.PhotoLarge = null;

            Recipe.PhotoIsDownloaded = false;
            Recipe.PhotoIsUploaded = false;
            
            PreviousThumbWasNew = ThumbIsNew;
            ThumbIsNew = false;
        }
		
		/// <summary>
		/// Marks the photo for deletion rather than removing it, so it stays in Photos until
		/// UpdatePhotos deletes it at save. A PhotoLarge that points at its file is cleared.
		/// </summary>
		public void DeletePhoto(RecipePhoto photo)
		{
            photo.IsPendingDeletion = true;

            if (photo.Filename == Recipe.PhotoLarge)
            {
                Recipe.PhotoLarge = null;
            }
		}

        /// <summary>
        /// Writes a resized thumbnail under a new filename through PhotoManager, then stores that
        /// filename and the returned hash on the recipe. ImageUrl and PhotoLarge are overwritten
        /// with the arguments, so a call without them clears both.
        /// </summary>
        public void AddThumbnail(byte[] fullSizeBytes, string imageUrl = null, string photoLarge = null)
        {
            PreviousPhoto = Recipe.Photo;
            PreviousThumbWasNew = ThumbIsNew;
            ThumbIsNew = true;
            
            Recipe.ImageUrl = imageUrl;
            Recipe.PhotoLarge = photoLarge;

            Recipe.PhotoIsDownloaded = true;
            Recipe.PhotoIsUploaded = false;
            
            var filename = PhotoManager.Shared.NewFilename();
            var thumbnailHash = PhotoManager.Shared.ResizeAndSaveThumbnail(fullSizeBytes, Recipe.Uid, filename);
            
            Recipe.Photo = filename;
            Recipe.PhotoHash = thumbnailHash;
        }

        /// <summary>
        /// Records the outgoing thumbnail the same way AddThumbnail does, then hands the photo and
        /// the Recipe itself to PhotoManager for the resize and write.
        /// </summary>
        public void AddThumbnailFromPhoto(RecipePhoto recipePhoto)
        {
            PreviousPhoto = Recipe.Photo;
            PreviousThumbWasNew = ThumbIsNew;
            ThumbIsNew = true;
            
            PhotoManager.Shared.ResizeAndWriteThumbnailFromPhoto(recipePhoto, Recipe);
        }
        
        /// <summary>
        /// Acts only when the thumbnail filename differs from the recorded previous one. If
        /// thumbnail A is replaced by B, A is deleted and B is moved from temp. After
        /// DeleteThumbnail, only A is deleted. When nothing changed, no file is touched.
        /// </summary>
        private void UpdateThumbnail()
        {
            if (PreviousPhoto != Recipe.Photo)
            {
                if (PreviousPhoto != null)
                {
                    PhotoManager.Shared.DeleteThumbnailFile(PreviousPhoto, Recipe.Uid, PreviousThumbWasNew);
                }

                if (Recipe.Photo != null)
                {
                    PhotoManager.Shared.MoveThumbnailFromTemp(Recipe);
                }

                if (Recipe.ImageUrl?.Contains("base64") == true)  // Delete the old URL if it points to a file we've created and the user has changed thumbnails
                    Recipe.ImageUrl = null;
            }    
        }

        /// <summary>
        /// Returns null and adds nothing when bytes is null. Otherwise the full-size image and the
        /// orientation go to PhotoManager under the new photo's uid and filename, and the returned
        /// hash becomes the photo's PhotoHash.
        /// </summary>
        public RecipePhoto AddPhoto(byte[] bytes, PhotoManager.ExifOrientation orientation = PhotoManager.ExifOrientation.Normal, bool addThumbIfNeeded = true)
        {
            if (bytes == null)
                return null;

            return _AddPhoto((photo) =>
            {
                return PhotoManager.Shared.ResizeAndSaveFullSize(bytes, photo.RecipeUid, photo.Filename, orientation);
            }, addThumbIfNeeded);
        }

        private RecipePhoto _AddPhoto(System.Func<RecipePhoto, string> resizeFunc, bool addThumbIfNeeded = true)
        {
            var photo = new RecipePhoto
            {
                IsDownloaded = true,
                IsUploaded = false,
                RecipeUid = Recipe.Uid,
                OrderFlag = NextPhotoOrderFlag,
                Name = NextPhotoName,
            };
			
            // Must be read before the photo is added to Photos, because afterwards
            // NonDeletedPhotos is no longer empty and NeedsThumb would be false. For a recipe with
            // no thumbnail and no photos, the first photo gets OrderFlag 0 and name "1" and
            // becomes the thumbnail.
            var needsThumb = NeedsThumb && addThumbIfNeeded;

            photo.PhotoHash = resizeFunc(photo);
            
            Photos.Add(photo);

            if (needsThumb)
            {
                AddThumbnailFromPhoto(photo);
            }

            return photo;
        }
        
        /// <summary>
        /// Compares the stored category Uids with the current ones and changes only the difference.
        /// With stored {a, b} and current {b, c}, a is removed, c is added and b is left alone.
        /// </summary>
        private void UpdateCategories()
        {
            var previousCategoryUids = new HashSet<string>(Repository.Recipes.FetchCategoryUidsForRecipe(Recipe));
            var updatedCategoryUids = new HashSet<string>(Categories.Select(o => o.Uid));

            if (previousCategoryUids != updatedCategoryUids)
            {
                var uidsToRemove = previousCategoryUids.Except(updatedCategoryUids);
                foreach (var uid in uidsToRemove)
                {
                    Repository.Recipes.RemoveRecipeCategoryRelationship(Recipe, uid);
                }

                var uidsToAdd = updatedCategoryUids.Except(previousCategoryUids);
                foreach (var uid in uidsToAdd)
                {
                    Repository.Recipes.AddRecipeCategoryRelationship(Recipe, uid);
                }
            }
        }

        #endregion
    }
}
