/*
 * Imports recipes from YAML whose top level is either one recipe mapping or a sequence of them.
 * Parse deserializes without a target type, so mappings come back as Dictionary<object, object>,
 * sequences as List<object> and scalars as strings. ProcessRecipe then copies the known keys into
 * a new Recipe, adds an optional photo and any categories, and saves photos before the recipe.
 * Every mapping creates a fresh recipe, with no lookup of an existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using YamlDotNet.Serialization;

namespace Paprika.Shared.Importers
{
    class YamlImporter : Importer
    {
        public override int Parse(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                // Deserialize the YAML into an object graph
                var deserializer = new Deserializer();
                var data = deserializer.Deserialize(reader);

                // Check for a single dictionary
                var dict = data as Dictionary<object, object>;
                // A single mapping counts as one recipe, and TotalRecipes is not set for it.
                if (dict != null)
                {
                    ProcessRecipe(dict);
                    ProcessedRecipes++;
                    return ProcessedRecipes;
                }

                // Check for a list of dictionaries
                var list = data as List<object>;
                if (list != null)
                {
                    // The total counts every list item, including non-mapping items that are
                    // skipped below.
                    TotalRecipes = list.Count;
                    foreach (var item in list)
                    {
                        var recipe = item as Dictionary<object, object>;
                        if (recipe != null)
                        {
                            ProcessRecipe(recipe);
                            ProcessedRecipes++;
                        }
                    }
                }
            }

            // Any other top level, such as a lone scalar, imports nothing.
            return ProcessedRecipes;
        }

        private void ProcessRecipe(Dictionary<object, object> data)
        {
            CheckForCancellation();
            CheckRecipeLimit();

            var recipe = new Recipe();
            recipe.Name = (string)data.Get("name");
            recipe.CookTime = (string)data.Get("cook_time");
            recipe.PrepTime = (string)data.Get("prep_time");
            recipe.TotalTime = (string)data.Get("total_time");
            recipe.Difficulty = (string)data.Get("difficulty");
            recipe.Ingredients = (string)data.Get("ingredients");
            recipe.Directions = (string)data.Get("directions");
            recipe.Notes = (string)data.Get("notes");
            recipe.Description = (string)data.Get("description");
            recipe.Source = (string)data.Get("source");
            recipe.Servings = (string)data.Get("servings");
            recipe.SourceUrl = (string)data.Get("source_url");
            recipe.ImageUrl = (string)data.Get("image_url");
            recipe.NutritionalInfo = (string)data.Get("nutritional_info");

            // Ratings are clamped to 0..5, so "7" gives 5 and "-2" gives 0; a missing or
            // non-integer value leaves Rating as constructed.
            string rating = (string)data.Get("rating");
            int ratingInt;
            if (rating != null && int.TryParse(rating, out ratingInt))
            {
                recipe.Rating = Math.Max(0, Math.Min(ratingInt, 5));
            }

            string onFavorites = (string)data.Get("on_favorites");
            bool onFavoritesBool;
            // bool.TryParse accepts only true or false, in any letter case, so "yes" or "1" leave
            // OnFavorites unchanged.
            if (onFavorites != null && bool.TryParse(onFavorites, out onFavoritesBool))
            {
                recipe.OnFavorites = onFavoritesBool;
            }

            // Photos
            string base64Photo = data.Get("photo") as string;
            var photos = new List<RecipePhoto>();
            if (base64Photo != null)
            {
                var photoData = Convert.FromBase64String(base64Photo);
                if (photoData != null)
                {
                    AddPhotoAndThumbIfNeeded(photoData, recipe, photos, PhotoManager.ExifOrientation.Normal, preventDuplicates: false);
                }
            }

            // Categories
            var categories = data.Get("categories") as List<object>;
            if (categories != null)
            {
                foreach (var item in categories)
                {
                    AddCategoryToRecipe((string)item, recipe);
                }
            }

            // Save the recipe
            SavePhotos(photos);
            // The photos are saved first, even when the list is empty.
            SaveRecipe(recipe);
        }
    }
}
