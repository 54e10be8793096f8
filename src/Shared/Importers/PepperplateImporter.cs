/*
 * Imports recipes from an uploaded SQLite database. Parse copies the stream to a temporary file,
 * opens it, and builds a new Recipe for each row of the Recipe table, taking ingredients,
 * directions and categories from ParseIngredients, ParseDirections and ParseTags. Those helpers
 * query the shared Connection field, so they work only while Parse holds it open. Each row
 * produces a fresh recipe with no lookup of an existing one. The finally block closes the
 * connection and deletes the temporary file whether the import succeeds or throws.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;
using Paprika.Shared.Database;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
    class PepperplateImporter : Importer
    {
        /// <summary>
        /// Set and opened by Parse, then used by every helper query.
        /// </summary>
        SqliteConnection Connection;

        public override int Parse(Stream stream)
        {
            // We require a filename to load the SQLite database, so we need
            // to copy the stream to a temporary file first.
            string filename = Path.GetTempFileName();
            // The using block closes the copy before SQLite opens the same file.
            using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096))
            {
                stream.CopyTo(fileStream);
            }

            try
            {
                // Open the new database
                Connection = new SqliteConnection("Data Source=" + filename);
                Connection.Open();

                // Query the recipe table
                string sql = "SELECT Id, Title, Description, Yield, ActiveTime, TotalTime, Note, Favorite, Source, OriginalUrl, ImageUrl FROM Recipe";
                var items = Connection.ExecuteReader(sql);
                // The base-class checks run once per row, before that row's fields are read.
                foreach (DataReader item in items)
                {
                    CheckForCancellation();
                    CheckRecipeLimit();

                    long id = item.Get<long>("Id");

                    // Instantiate a new recipe
                    var recipe = new Recipe();
                    recipe.Name = item.Get<string>("Title", "");
                    recipe.Description = item.Get<string>("Description", "");
                    recipe.Servings = item.Get<string>("Yield", "");
                    // ActiveTime fills CookTime; PrepTime and Difficulty are not read from this
                    // table.
                    recipe.CookTime = item.Get<string>("ActiveTime", "");
                    recipe.TotalTime = item.Get<string>("TotalTime", "");
                    recipe.Notes = item.Get<string>("Note", "");
                    recipe.Source = item.Get<string>("Source", "");
                    recipe.SourceUrl = item.Get<string>("OriginalUrl", "");

                    // Parse the ingredients
                    recipe.Ingredients = ParseIngredients(id);

                    // Parse the directions
                    recipe.Directions = ParseDirections(id);

                    // Add the categories
                    List<string> tags = ParseTags(id);
                    foreach (var tag in tags)
                    {
                        AddCategoryToRecipe(tag, recipe);
                    }

                    // Download the photo if necessary
                    string imageUrl = item.Get<string>("ImageUrl", "");
                    // If either the blocking download or AddThumbnail throws, the error is logged
                    // and the recipe is still saved, without that image.
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        try
                        {
                            var thumbnailData = PhotoManager.Shared.DownloadWebImageAsync(imageUrl).Result;
                            AddThumbnail(thumbnailData, recipe);
                        }
                        catch (System.Exception e)
                        {
                            Log.Error("Image at " + imageUrl + " could not be downloaded. Error: " + e.Message);
                        }
                    }

                    // Save the recipe
                    SaveRecipe(recipe);
                    ProcessedRecipes++;
                }
            }
            finally
            {
                // The connection is closed before the file is deleted, because the database file
                // stays open until then.
                if (Connection != null)
                {
                    Connection.Close();
                }

                // Delete the temporary file
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }

            return ProcessedRecipes;
        }

        /// <summary>
        /// Produces newline-separated ingredient text, grouped by IngredientGroup in display order,
        /// where a non-empty group title becomes a heading line ending in a colon. A group "Sauce"
        /// with rows ("2 tbsp", "butter") and (null, "salt") gives "Sauce:\n2 tbsp butter\nsalt".
        /// This works because a null quantity concatenates as empty and Trim drops the leading
        /// space.
        /// </summary>
        string ParseIngredients(long recipeId)
        {
            var lines = new List<string>();

            // Query the ingredient group table
            string sql = "SELECT Id, Title FROM IngredientGroup WHERE RecipeId = @RecipeId ORDER BY DisplayOrder";
            var parameters = new Dictionary<string, object>
            {
                ["RecipeId"] = recipeId
            };
            var items = Connection.ExecuteReader(sql, parameters);
            foreach (DataReader item in items)
            {
                long id = item.Get<long>("Id");
                string title = item.Get<string>("Title");
                if (!string.IsNullOrEmpty(title))
                {
                    lines.Add(title + ":");
                }

                // Query the ingredient table
                sql = "SELECT Quantity, Text FROM Ingredient WHERE GroupId = @GroupId ORDER BY DisplayOrder";
                parameters = new Dictionary<string, object>
                {
                    ["GroupId"] = id
                };
                var textItems = Connection.ExecuteReader(sql, parameters);
                foreach (DataReader ingredient in textItems)
                {
                    string quantity = ingredient.Get<string>("Quantity");
                    string text = ingredient.Get<string>("Text");

                    lines.Add((quantity + " " + text).Trim());
                }
            }

            // A recipe with no groups yields an empty string.
            return string.Join("\n", lines).Trim();
        }

        /// <summary>
        /// Uses the same grouping as ParseIngredients, but each step is its own line and lines are
        /// joined with a blank line between them, so a titled group gives "Prep:\n\nChop
        /// onions\n\nHeat oil".
        /// </summary>
        string ParseDirections(long recipeId)
        {
            var lines = new List<string>();

            // Query the direction group table
            string sql = "SELECT Id, Title FROM DirectionGroup WHERE RecipeId = @RecipeId ORDER BY DisplayOrder";
            var parameters = new Dictionary<string, object>
            {
                ["RecipeId"] = recipeId
            };
            var items = Connection.ExecuteReader(sql, parameters);
            foreach (DataReader item in items)
            {
                long id = item.Get<long>("Id");
                string title = item.Get<string>("Title");
                if (!string.IsNullOrEmpty(title))
                {
                    lines.Add(title + ":");
                }

                // Query the direction table
                sql = "SELECT Text FROM Direction WHERE GroupId = @GroupId ORDER BY DisplayOrder";
                parameters = new Dictionary<string, object>
                {
                    ["GroupId"] = id
                };
                var textItems = Connection.ExecuteReader(sql, parameters);
                foreach (DataReader step in textItems)
                {
                    string text = step.Get<string>("Text");

                    lines.Add(text);
                }
            }

            return string.Join("\n\n", lines).Trim();
        }

        /// <summary>
        /// Returns a recipe's non-empty tag texts through the ItemTag join table, in the order
        /// SQLite yields them; duplicates are not removed here.
        /// </summary>
        List<string> ParseTags(long recipeId)
        {
            var tags = new List<string>();

            // Query the tags
            string sql = "SELECT Tag.Text FROM ItemTag JOIN Tag ON Tag.ID = ItemTag.TagId WHERE ItemTag.RecipeId = @RecipeId";
            var parameters = new Dictionary<string, object>
            {
                ["RecipeId"] = recipeId
            };
            var items = Connection.ExecuteReader(sql, parameters);
            foreach (DataReader item in items)
            {
                string text = item.Get<string>("Text");
                if (!string.IsNullOrEmpty(text))
                {
                    tags.Add(text);
                }
            }

            return tags;
        }
    }
}
