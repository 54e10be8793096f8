/*
 * Imports one recipe from a JSON document that may arrive compressed, either creating a new recipe
 * or updating the stored one with the same uid. Parse passes the whole stream to ProcessRecipe,
 * which fills the text fields and reconciles the main photo and its thumbnail file. It then
 * rebuilds the extra photos through ParsePhotos, attaches categories, and saves photos before the
 * recipe. ProcessRecipe is protected so a subclass can run it once per archive entry, with the
 * base-class counters accumulating across calls. IsPlainFileName checks each filename taken from
 * the JSON before it names a photo file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
    class PaprikaRecipeImporter : Importer
    {
        public override int Parse(Stream stream)
        {
            ProcessRecipe(stream);
            return ProcessedRecipes;
        }

        protected void ProcessRecipe(Stream stream)
        {
            CheckForCancellation();
            CheckRecipeLimit();

            // The recipe data is compressed JSON, with plain JSON as a fallback
            byte[] data = stream.ToBytes();
            string json;
            try
            {
                // Any exception from decompression falls to the catch, so uncompressed input is
                // read as UTF-8 text instead; text that is not valid JSON then fails in
                // JObject.Parse below.
                json = data.Decompress();
            }
            catch
            {
                json = System.Text.Encoding.UTF8.GetString(data);
            }

            // Parse the recipe JSON
            var recipeDict = JObject.Parse(json);

            // Check for existing recipe by UID
            var uid = (string)recipeDict["uid"];
            Recipe recipe = null;
            // A missing uid key casts to null and always takes the new-recipe branch, so importing
            // the same uid-less file twice builds a new Recipe each time.
            if (uid != null && Repository.Recipes.RecipeExists(uid))
            {
                // Update an existing recipe
                recipe = Repository.Recipes.FindByUid(uid);
                // Brings a trashed recipe back and counts it as updated; ProcessedRecipes is still
                // incremented at the end, as for a new recipe.
                recipe.InTrash = false;
                UpdatedRecipes++;
            }
            else
            {
                recipe = new Recipe();
                if (uid != null)
                {
                    recipe.Uid = uid;
                }
            }

            // Core fields
            recipe.Name = (string)recipeDict["name"] ?? "";
            // Missing or null keys become empty strings rather than null, so when an existing
            // recipe is updated, a field absent from the JSON clears the stored value instead of
            // keeping it.
            recipe.CookTime = (string)recipeDict["cook_time"] ?? "";
            recipe.PrepTime = (string)recipeDict["prep_time"] ?? "";
            recipe.TotalTime = (string)recipeDict["total_time"] ?? "";
            recipe.Difficulty = (string)recipeDict["difficulty"] ?? "";
            recipe.Ingredients = (string)recipeDict["ingredients"] ?? "";
            recipe.Directions = (string)recipeDict["directions"] ?? "";
            recipe.Description = (string)recipeDict["description"] ?? "";
            recipe.Notes = (string)recipeDict["notes"] ?? "";
            recipe.NutritionalInfo = (string)recipeDict["nutritional_info"] ?? "";
            recipe.Source = (string)recipeDict["source"] ?? "";
            recipe.Servings = (string)recipeDict["servings"] ?? "";
            recipe.SourceUrl = (string)recipeDict["source_url"] ?? "";
            recipe.Rating = (long?)recipeDict["rating"] ?? 0;

            // Single photo
            var photoBase64 = (string)recipeDict["photo_data"];
            // When photo_data is present, the main photo is replaced only if its hash changed;
            // when it is absent, any existing photo is removed in the else branch.
            if (photoBase64 != null)
            {
                var photoData = Convert.FromBase64String(photoBase64);
                if (photoData != null)
                {
                    // A supplied photo_hash is used as given; otherwise the hash is computed from
                    // the decoded bytes, so re-importing an identical image gives the same hash
                    // and skips the rewrite below.
                    var photoHash = (string)recipeDict["photo_hash"] ?? PhotoManager.Shared.GenerateHash(photoData);
                    var photoFilename = (string)recipeDict["photo"];
                    // A missing name, or one with any directory part, is replaced by a newly
                    // generated filename; for example, both "../x.jpg" and "a/b.jpg" get a new
                    // name.
                    if (!IsPlainFileName(photoFilename))
                    {
                        photoFilename = PhotoManager.Shared.NewFilename();
                    }
                    // Equal hashes leave the files and every photo field untouched, including
                    // Photo, PhotoLarge and ImageUrl, even when the JSON gives different values
                    // for them.
                    if (photoHash != recipe.PhotoHash)
                    {
                        // Delete the current photo if necessary
                        if (recipe.Photo != null)
                        {
                            PhotoManager.Shared.DeleteThumbnailFile(recipe.Photo, recipe.Uid, thumbIsNew: false);
                        }

                        PhotoManager.Shared.WriteThumbnailToTemp(photoData, photoFilename, recipe);

                        recipe.Photo = photoFilename;
                        recipe.PhotoHash = photoHash;
                        recipe.PhotoLarge = (string)recipeDict["photo_large"];
                        recipe.ImageUrl = (string)recipeDict["image_url"];
                        recipe.PhotoIsDownloaded = true;
                        recipe.PhotoIsUploaded = false;
                    }
                }
            }
            else if (recipe.Photo != null)
            {
                // Remove the photo if the recipe no longer has one
                PhotoManager.Shared.DeleteThumbnailFile(recipe.Photo, recipe.Uid, thumbIsNew: false);
                recipe.Photo = null;
                recipe.PhotoHash = null;
                recipe.PhotoLarge = null;
                recipe.ImageUrl = null;
                recipe.PhotoIsDownloaded = false;
                recipe.PhotoIsUploaded = false;
            }

            // Multiple photos
            var photoItems = recipeDict["photos"] as JArray;
            List<RecipePhoto> recipePhotos = null;
            // Without a photos array ParsePhotos is not called, so the recipe's stored extra
            // photos are kept as they are and none are deleted.
            if (photoItems != null)
            {
                recipePhotos = ParsePhotos(recipe, photoItems);
            }

            // Categories
            var categories = recipeDict["categories"] as JArray;
            if (categories != null)
            {
                foreach (var item in categories)
                {
                    string categoryName = (string)item;
                    AddCategoryToRecipe(categoryName, recipe);
                }
            }

            // Save the recipe
            if (recipePhotos != null && recipePhotos.Count > 0)
            {
                SavePhotos(recipePhotos);
            }
            SaveRecipe(recipe);
            ProcessedRecipes++;
        }

        /// <summary>
        /// Builds the ordered photo list from the JSON array, then deletes the stored photos that
        /// the repository returns as missing from that list. Each entry's uid is its filename
        /// without extension, so "a1b2.jpg" gives "a1b2". A uid already stored reuses that photo
        /// and updates only its name, order and status. A new uid needs base64 data, which is
        /// written to a temporary file.
        /// </summary>
        List<RecipePhoto> ParsePhotos(Recipe recipe, JArray photos)
        {
            var recipePhotos = new List<RecipePhoto>();
            int order = 0;
            foreach (var item in photos)
            {
                var filename = (string)item["filename"];
                if (IsPlainFileName(filename))
                {
                    string photoUid = Path.GetFileNameWithoutExtension(filename);

                    string name = (string)item["name"] ?? "";

                    // Existing photo?
                    var existingPhoto = Repository.RecipePhotos.FindByUid(photoUid);
                    if (existingPhoto != null)
                    {
                        existingPhoto.Name = name;
                        existingPhoto.OrderFlag = order;
                        existingPhoto.Status = "modified";
                        recipePhotos.Add(existingPhoto);
                    }
                    else
                    {
                        var photoBase64 = (string)item["data"];
                        if (photoBase64 != null)
                        {
                            var photoData = Convert.FromBase64String(photoBase64);
                            if (photoData != null)
                            {
                                var photo = new RecipePhoto
                                {
                                    Uid = photoUid,
                                    RecipeUid = recipe.Uid,
                                    Name = name,
                                    Filename = filename,
                                    OrderFlag = order,
                                    PhotoHash = (string)item["hash"] ?? PhotoManager.Shared.GenerateHash(photoData),
                                    IsDownloaded = true,
                                    IsUploaded = false
                                };

                                PhotoManager.Shared.WritePhotoToTemp(photoData, photo);

                                recipePhotos.Add(photo);
                            }
                        }
                    }

                    // Only plain-named entries take an order slot, even a new one with no data:
                    // entries [ok, bad name, ok] get orders 0 and 1, while [ok, new without data,
                    // ok] get 0 and 2.
                    order++;
                }
            }

            var stalePhotos = Repository.RecipePhotos.FetchMissingPhotosForRecipe(recipe, recipePhotos);
            foreach (var staleEntity in stalePhotos)
            {
                staleEntity.DeleteEntity();
            }

            return recipePhotos;
        }

        /// <summary>
        /// True only for a non-empty bare name that equals its own Path.GetFileName (so it has no
        /// directory part), is not "." or "..", and has no characters the platform forbids in file
        /// names; "img.jpg" passes, while "sub/img.jpg" and "" fail.
        /// </summary>
        static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name == Path.GetFileName(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
