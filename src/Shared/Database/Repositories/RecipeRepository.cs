/*
 * Reads and writes recipe rows and their category links. The list fetches share ConstructQuery,
 * which turns a RecipeQuery into JOIN, WHERE, GROUP BY and ORDER BY text plus a named-parameter
 * dictionary. GenerateCategoryUids expands categories into descendant uids through
 * Repository.RecipeCategories, adding one parameter per uid. Partial loaders fill only the columns
 * their SELECT names and flag the recipe as partial, while Populate and Save cover the full column
 * set. Single-field saves either update just the column or also recompute the sync hash and mark
 * the row modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Paprika.Shared.Database.Queries;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Repositories
{
    public class RecipeRepository : BaseRepository<Recipe>
    {

        /// <summary>
        /// Binds the base repository to the recipes table.
        /// </summary>
        public RecipeRepository() : base("recipes")
        {
        }


        public IEnumerable<Recipe> FetchRecipes(RecipeQuery query)
        {
            var (conditions, parameters) = ConstructQuery(query);

            // DISTINCT collapses the duplicate rows a category join yields when a recipe links to
            // several matching categories. The column list must cover every column PopulatePartial
            // reads.
            var sql =
                "SELECT DISTINCT id, uid, name, rating, source, photo, created, is_synced, in_trash FROM recipes" +
                conditions;
            return Select(sql, parameters, PopulatePartial);
        }


        public IEnumerable<Recipe> FetchRecipesForGrid(RecipeQuery query)
        {
            var (conditions, parameters) = ConstructQuery(query);

            // Uses the same filter as FetchRecipes, adding the time, servings and difficulty
            // columns that PopulatePartialForGrid reads.
            var sql =
                "SELECT DISTINCT id, uid, name, prep_time, cook_time, total_time, servings, difficulty, rating, source, photo, created, is_synced, in_trash FROM recipes" +
                conditions;
            return Select(sql, parameters, PopulatePartialForGrid);
        }


        public Recipe FindPartialByUid(string uid)
        {
            // A null or empty uid returns null without querying.
            if (string.IsNullOrEmpty(uid))
            {
                return null;
            }

            var sql =
                "SELECT id, uid, name, rating, source, photo, created, is_synced, in_trash FROM recipes WHERE uid == @uid";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                ["uid"] = uid
            };
            // Only the first matching row is used; null comes back when none matches.
            return Select(sql, parameters, PopulatePartial).FirstOrDefault();
        }


        public IEnumerable<Recipe> FetchFullRecipes(RecipeQuery query)
        {
            var (conditions, parameters) = ConstructQuery(query);

            // recipes.* keeps the joined link-table columns out of the result, so only recipe
            // columns reach the row mapping.
            var sql = "SELECT DISTINCT recipes.* FROM recipes" + conditions;
            return Select(sql, parameters);
        }


        public int GetRecipeCount()
        {
            // Deleted rows are excluded, but trashed ones still count because no in_trash
            // condition is applied.
            var condition = "status != @status";
            var parameters = new Dictionary<string, object>
            {
                ["status"] = "deleted"
            };

            return GetCount("recipes", condition, parameters);
        }


        public bool RecipeExists(string uid)
        {
            // Counts rows of any status, so a deleted recipe still reports as existing.
            var sql = "SELECT COUNT(uid) FROM recipes WHERE uid == @uid";
            var parameters = new Dictionary<string, object>
            {
                ["uid"] = uid
            };

            var count = FetchScalar<long>(sql, parameters);
            return (count > 0);
        }

        /// <summary>
        /// Wraps one category in a list so that single-category and multi-category filters share
        /// the expansion below.
        /// </summary>
        string GenerateCategoryUids(RecipeCategory category, Dictionary<string, object> parameters)
        {
            return GenerateCategoryUids(new List<RecipeCategory>
            {
                category
            }, parameters);
        }

        /// <summary>
        /// Appends one named parameter per descendant uid and returns the names comma-joined for an
        /// IN list. Names come from the dictionary's current size, so each stays unique as it
        /// grows. With only status present, the first uid becomes category_uid_1 and the next
        /// category_uid_2, and a later call continues from there.
        /// </summary>
        string GenerateCategoryUids(List<RecipeCategory> categories, Dictionary<string, object> parameters)
        {
            var descendantUids = Repository.RecipeCategories.FetchDescendantUids(categories);
            var parameterNames = new List<string>();
            foreach (var uid in descendantUids)
            {
                var parameterName = "category_uid_" + parameters.Count;
                parameters[parameterName] = uid;
                parameterNames.Add("@" + parameterName);
            }
            return string.Join(",", parameterNames);
        }

        (string, Dictionary<string, object>) ConstructQuery(RecipeQuery query)
        {
            // Builds the SQL appended after FROM recipes. extraConditions collects the JOINs,
            // conditions collects the AND-ed WHERE terms, and parameters holds their values; the
            // tuple returns the SQL and the parameters.
            var extraConditions = "";

            var conditions = new List<string>();
            // Deleted rows are always excluded and in_trash is always tested. Its value is set
            // after the category switch.
            conditions.Add("status != @status");
            conditions.Add("in_trash == @in_trash");

            var parameters = new Dictionary<string, object>
            {
                ["status"] = "deleted"
            };


            if (query.IsPinned)
            {
                conditions.Add("is_pinned == @is_pinned");
                parameters["is_pinned"] = true;
            }

            // While searching, the search's own category replaces the browsing one. The ORDER BY
            // below still looks at query.Category.
            var category = (query.IsSearching ? query.SearchCategory : query.Category);
            // The category is an object: a CategoryFilter value, one RecipeCategory or a list of
            // them. Null or any other value adds no category condition.
            switch (category)
            {
                case CategoryFilter.Favorites:
                    conditions.Add("on_favorites == @on_favorites");
                    parameters["on_favorites"] = true;
                    break;

                // A single category matches recipes linked to any uid in its descendant expansion.
                case RecipeCategory filteredCategory:
                    extraConditions +=
                        " LEFT JOIN recipes_to_categories ON recipes.uid == recipes_to_categories.recipe_uid";
                    conditions.Add("recipes_to_categories.category_uid IN (" + GenerateCategoryUids(filteredCategory, parameters) +
                                    ")");
                    break;

                case CategoryFilter.Uncategorized:
                    // The join keeps only links to categories that are not deleted. A recipe whose
                    // links all point at deleted categories therefore still counts as
                    // uncategorized through the GROUP BY/HAVING added later.
                    extraConditions +=
                        " LEFT JOIN recipes_to_categories ON recipes.uid == recipes_to_categories.recipe_uid AND recipes_to_categories.category_uid IN" +
                        $" (SELECT uid FROM recipe_categories WHERE recipe_categories.status != @status)";
                    break;

                case List<RecipeCategory> filteredCategories:
                    if (query.MatchAllCategories)
                    {
                        // Match-all adds one inner join per category, each with its own alias
                        // (rtc0, rtc1, ...) and each demanding a link inside that category's
                        // expansion. A recipe survives only if every join finds a row, so two
                        // categories need hits in both rtc0 and rtc1.
                        for (var i = 0; i < filteredCategories.Count; i++)
                        {
                            extraConditions += string.Format(
                                " JOIN recipes_to_categories rtc{0} ON recipes.uid == rtc{1}.recipe_uid AND rtc{2}.category_uid IN ({3})",
                                i, i, i, GenerateCategoryUids(filteredCategories[i], parameters));
                        }
                    }
                    else
                    {
                        // Match-any uses one join and a single IN list over all the categories'
                        // expansions.
                        extraConditions +=
                            " LEFT JOIN recipes_to_categories ON recipes.uid == recipes_to_categories.recipe_uid";
                        conditions.Add("recipes_to_categories.category_uid IN (" +
                                        GenerateCategoryUids(filteredCategories, parameters) + ")");
                    }

                    break;
            }

            // The Trash view shows only trashed recipes; every other filter shows only untrashed
            // ones.
            parameters["in_trash"] = (category is CategoryFilter &&
                                        ((CategoryFilter) category) == CategoryFilter.Trash);

            if (query.SearchText != null && !query.SearchText.IsBlank())
            {
                List<RecipeSearchContext> searchContext =
                    (query.SearchContext.Count > 0 ? query.SearchContext : new List<RecipeSearchContext>{RecipeSearchContext.Name});

                // The contexts' column names, space-separated, form the full-text column filter.
                var context = String.Join(" ", searchContext.Select(o => o.GetColumn()));

                // Splits on commas, drops blank terms and strips double quotes so each term stays
                // one quoted phrase. Each term is then quoted and suffixed with * for a prefix
                // match: "chicken, rice" yields "chicken"* and " rice"*.
                var searchParts = query.SearchText.Trim().Split(',')
                    .Where(o => !o.IsBlank())
                    .Select(o => o.Replace("\"", ""))
                    .Select(o => ("\"" + o + "\"*"))
                    .ToList();

                // Text made only of commas and spaces leaves no parts, and then no search
                // condition is added.
                if (searchParts.Count > 0)
                {
                    var searchText = String.Join(" AND ", searchParts);
                    // Every term must match within the chosen columns, e.g. {columns}:("chicken"*
                    // AND " rice"*).
                    var matchText = ("{" + context + "}:(" + searchText + ")");

                    parameters["text"] = matchText;
                    // Full-text hits map back to recipes by a rowid equal to recipes.id.
                    conditions.Add("id IN (SELECT rowid FROM recipes_search WHERE recipes_search MATCH @text)");
                }
            }

            // The JOIN text must come before WHERE, and the GROUP BY added next must follow the
            // WHERE and precede ORDER BY.
            var sql = extraConditions + " WHERE " + string.Join(" AND ", conditions);
            {
                if (category is CategoryFilter) {
                    var filteredCategory = (CategoryFilter)category;
                    if (filteredCategory == CategoryFilter.Uncategorized)
                    {
                        // Pairs with the Uncategorized join: recipes left with no live category
                        // link have a count of zero.
                        sql += " GROUP BY recipes.uid HAVING COUNT(recipes_to_categories.category_uid) == 0 ";
                    }
                }
            }

            sql += " ORDER BY ";
            {
                // The Most Recent and Top Rated browsing views fix their own order and jump past
                // SortOrder.
                if (query.Category is CategoryFilter)
                {
                    switch ((CategoryFilter) query.Category)
                    {
                        case CategoryFilter.MostRecent:
                            sql += "created DESC, name COLLATE NOCASE ASC";
                            goto constructDone;

                        case CategoryFilter.TopRated:
                            sql += "rating DESC, name COLLATE NOCASE ASC";
                            goto constructDone;
                    }
                }

                // In the date and rating orders, ties are broken by name, case-insensitively.
                switch (query.SortOrder)
                {
                    case RecipeSortOrder.Name:
                        sql += "name COLLATE NOCASE ASC";
                        break;

                    case RecipeSortOrder.MostRecent:
                        sql += "created DESC, name COLLATE NOCASE ASC";
                        break;

                    case RecipeSortOrder.Rating:
                        sql += "rating DESC, name COLLATE NOCASE ASC";
                        break;
                }
            }
            
            constructDone:

            return (sql, parameters);
        }


        public void RemoveRecipeCategoryRelationship(Recipe recipe, string categoryUid)
        {
            // Deletes only this recipe-category link; the recipe's status and sync hash are left
            // unchanged.
            var sql = "DELETE FROM recipes_to_categories WHERE recipe_uid = @recipe_uid AND category_uid = @category_uid";
            var parameters = new Dictionary<string, object>();
            parameters.Add("recipe_uid", recipe.Uid);
            parameters.Add("category_uid", categoryUid);
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }


        public void AddRecipeCategoryRelationship(Recipe recipe, string categoryUid)
        {
            // REPLACE overwrites rather than fails on a repeated pair if the table has a unique
            // key on it. Like removal, this leaves the recipe's status untouched.
            var sql =
                "REPLACE INTO recipes_to_categories (recipe_uid, category_uid) VALUES (@recipe_uid, @category_uid)";
            var parameters = new Dictionary<string, object>();
            parameters.Add("recipe_uid", recipe.Uid);
            parameters.Add("category_uid", categoryUid);
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }


        public void SaveSelectedIngredients(Recipe recipe)
        {
            // Selection state is written with UpdateProperty, so unlike the saves below it neither
            // rehashes nor marks the recipe modified.
            UpdateProperty(recipe, "selected_ingredients", recipe.SelectedIngredients);
        }


        public void SaveSelectedDirection(Recipe recipe)
        {
            UpdateProperty(recipe, "selected_direction", recipe.SelectedDirection);
        }


        public void SaveIsPinned(Recipe recipe)
        {
            // Pin, favorite, trash and scale changes go through UpdatePropertyAndStatus, which
            // rehashes and marks the recipe modified.
            UpdatePropertyAndStatus(recipe, "is_pinned", recipe.IsPinned);
        }


        public void SaveOnFavorites(Recipe recipe)
        {
            UpdatePropertyAndStatus(recipe, "on_favorites", recipe.OnFavorites);
        }


        public void SaveInTrash(Recipe recipe)
        {
            UpdatePropertyAndStatus(recipe, "in_trash", recipe.InTrash);
        }


        public void SaveScale(Recipe recipe)
        {
            UpdatePropertyAndStatus(recipe, "scale", recipe.Scale);
        }


        public long? FindFirstRecipeIdByName(string name)
        {
            // Looks for an exact name among live, untrashed recipes and takes the first id found.
            var sql = "SELECT id FROM recipes WHERE name = @name AND status != @status AND in_trash = @in_trash LIMIT 1";
            var parameters = new Dictionary<string, object>();
            parameters.Add("name", name);
            parameters.Add("in_trash", false);
            parameters.Add("status", "deleted");
            return FetchScalar<long?>(sql, parameters);
        }


        public List<Recipe> FetchRecipeSyncInfo()
        {
            // Reads every row, deleted ones included, and fills only id, uid, status and sync
            // hash.
            var sql = "SELECT id, uid, sync_hash, status FROM recipes";
            return Select(sql, null, (item, reader) =>
            {
                item.Id = reader.Get<long>("id");
                item.Uid = reader.Get<string>("uid");
                item.Status = reader.Get<string>("status");
                item.SyncHash = reader.Get<string>("sync_hash");
            }).ToList();
        }


        public List<string> FetchCategoryUidsForRecipe(Recipe recipe)
        {
            // Uids come back sorted, straight from the link table, without checking that the
            // categories still exist or are live.
            var sql = "SELECT category_uid FROM recipes_to_categories WHERE recipe_uid == @recipe_uid ORDER BY category_uid";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                ["recipe_uid"] = recipe.Uid
            };

            return DatabaseManager.Shared.ExecuteReader(sql, parameters, reader => {
                return reader.Get<string>("category_uid");
            }).ToList();
        }


        public bool FetchOnFavorites(Recipe recipe)
        {
            var sql = "SELECT on_favorites FROM recipes WHERE uid == @uid";
            var parameters = new Dictionary<string, object>();
            parameters.Add("uid", recipe.Uid);
            // The flag is stored as an integer; any non-zero value reads as true.
            return Convert.ToBoolean(FetchScalar<long>(sql, parameters));
        }


        /// <summary>
        /// Full-row mapping. Text fields are read with "" as a second argument, while the image,
        /// photo, scale, selection and sync fields are read without one.
        /// </summary>
        protected override void Populate(Recipe recipe, DataReader reader)
        {
            recipe.Id = reader.Get<long>("id");
            recipe.Uid = reader.Get<string>("uid");
            recipe.Status = reader.Get<string>("status");
            recipe.Name = reader.Get<string>("name", "");
            recipe.Ingredients = reader.Get<string>("ingredients", "");
            recipe.Directions = reader.Get<string>("directions", "");
            recipe.Description = reader.Get<string>("description", "");
            recipe.Notes = reader.Get<string>("notes", "");
            recipe.NutritionalInfo = reader.Get<string>("nutritional_info", "");
            recipe.Servings = reader.Get<string>("servings", "");
            recipe.Difficulty = reader.Get<string>("difficulty", "");
            recipe.PrepTime = reader.Get<string>("prep_time", "");
            recipe.CookTime = reader.Get<string>("cook_time", "");
            recipe.TotalTime = reader.Get<string>("total_time", "");
            recipe.Rating = reader.Get<long>("rating");
            recipe.InTrash = reader.Get<bool>("in_trash");
            recipe.IsPinned = reader.Get<bool>("is_pinned");
            recipe.IsSynced = reader.Get<bool>("is_synced");
            recipe.OnFavorites = reader.Get<bool>("on_favorites");
            recipe.Source = reader.Get<string>("source", "");
            recipe.SourceUrl = reader.Get<string>("source_url", "");
            recipe.ImageUrl = reader.Get<string>("image_url");
            recipe.Photo = reader.Get<string>("photo");
            recipe.PhotoHash = reader.Get<string>("photo_hash");
            recipe.PhotoLarge = reader.Get<string>("photo_large");
            recipe.PhotoIsDownloaded = reader.Get<bool>("photo_is_downloaded");
            recipe.PhotoIsUploaded = reader.Get<bool>("photo_is_uploaded");
            recipe.Scale = reader.Get<string>("scale");
            recipe.SelectedIngredients = reader.Get<string>("selected_ingredients");
            recipe.SelectedDirection = reader.Get<string>("selected_direction");
            recipe.SyncHash = reader.Get<string>("sync_hash");
            recipe.Created = reader.Get<DateTime?>("created");
        }


        public override void Save(Recipe recipe)
        {
            // OrderedDictionary keeps the columns in insertion order for InsertOrUpdate. Id is not
            // among them, and status and sync_hash are written exactly as the recipe holds them.
            var parameters = new System.Collections.Specialized.OrderedDictionary();

            parameters["uid"] = recipe.Uid;
            parameters["status"] = recipe.Status;
            parameters["name"] = recipe.Name;
            parameters["ingredients"] = recipe.Ingredients;
            parameters["directions"] = recipe.Directions;
            parameters["description"] = recipe.Description;
            parameters["notes"] = recipe.Notes;
            parameters["nutritional_info"] = recipe.NutritionalInfo;
            parameters["servings"] = recipe.Servings;
            parameters["difficulty"] = recipe.Difficulty;
            parameters["prep_time"] = recipe.PrepTime;
            parameters["cook_time"] = recipe.CookTime;
            parameters["total_time"] = recipe.TotalTime;
            parameters["rating"] = recipe.Rating;
            parameters["in_trash"] = recipe.InTrash;
            parameters["is_pinned"] = recipe.IsPinned;
            parameters["is_synced"] = recipe.IsSynced;
            parameters["on_favorites"] = recipe.OnFavorites;
            parameters["source"] = recipe.Source;
            parameters["source_url"] = recipe.SourceUrl;
            parameters["image_url"] = recipe.ImageUrl;
            parameters["photo"] = recipe.Photo;
            parameters["photo_hash"] = recipe.PhotoHash;
            parameters["photo_large"] = recipe.PhotoLarge;
            parameters["photo_is_downloaded"] = recipe.PhotoIsDownloaded;
            parameters["photo_is_uploaded"] = recipe.PhotoIsUploaded;
            parameters["scale"] = recipe.Scale;
            parameters["selected_ingredients"] = recipe.SelectedIngredients;
            parameters["selected_direction"] = recipe.SelectedDirection;
            parameters["sync_hash"] = recipe.SyncHash;
            parameters["created"] = recipe.Created;

            InsertOrUpdate(recipe, parameters);
        }


        /// <summary>
        /// Fills only the columns that FetchRecipes and FindPartialByUid select. IsPartial marks
        /// that the recipe's other fields were not read.
        /// </summary>
        void PopulatePartial(Recipe recipe, DataReader reader)
        {
            recipe.Id = reader.Get<long>("id");
            recipe.Uid = reader.Get<string>("uid");
            recipe.Name = reader.Get<string>("name");
            recipe.Rating = reader.Get<long>("rating");
            recipe.Source = reader.Get<string>("source");
            recipe.Photo = reader.Get<string>("photo");
            recipe.Created = reader.Get<DateTime?>("created");
            recipe.IsSynced = reader.Get<bool>("is_synced");
            recipe.InTrash = reader.Get<bool>("in_trash");
            recipe.IsPartial = true;
        }


        /// <summary>
        /// The grid variant adds times, servings and difficulty, read with "" as a second argument,
        /// to the partial fields.
        /// </summary>
        void PopulatePartialForGrid(Recipe recipe, DataReader reader)
        {
            recipe.Id = reader.Get<long>("id");
            recipe.Uid = reader.Get<string>("uid");
            recipe.Name = reader.Get<string>("name");
            recipe.PrepTime = reader.Get<string>("prep_time", "");
            recipe.CookTime = reader.Get<string>("cook_time", "");
            recipe.TotalTime = reader.Get<string>("total_time", "");
            recipe.Servings = reader.Get<string>("servings", "");
            recipe.Difficulty = reader.Get<string>("difficulty", "");
            recipe.Rating = reader.Get<long>("rating");
            recipe.Source = reader.Get<string>("source");
            recipe.Photo = reader.Get<string>("photo");
            recipe.Created = reader.Get<DateTime?>("created");
            recipe.IsSynced = reader.Get<bool>("is_synced");
            recipe.InTrash = reader.Get<bool>("in_trash");
            recipe.IsPartial = true;
        }


        /// <summary>
        /// The caller sets the new value on the recipe first, so GenerateHash covers it, and the
        /// hash and modified status go into the same UPDATE. property is spliced into the SQL as
        /// both the column name and the parameter name, so it must be a literal column name as in
        /// the Save methods above.
        /// </summary>
        protected void UpdatePropertyAndStatus(Recipe recipe, string property, object value)
        {
            recipe.SyncHash = recipe.GenerateHash();
            recipe.Status = "modified";
            var sql = $"UPDATE recipes SET {property} = @{property}, status = @status, sync_hash = @sync_hash WHERE id = @id";
            var parameters = new Dictionary<string, object>();
            parameters["id"] = recipe.Id;
            parameters[property] = value;
            parameters["status"] = recipe.Status;
            parameters["sync_hash"] = recipe.SyncHash;
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }


        public void SetModified(Recipe recipe)
        {
            // Rehashes and marks the recipe modified in memory, then writes only those two
            // columns.
            recipe.SyncHash = recipe.GenerateHash();
            recipe.Status = "modified";

            var sql = $"UPDATE recipes SET status = @status, sync_hash = @sync_hash WHERE id = @id";
            var parameters = new Dictionary<string, object>();
            parameters["id"] = recipe.Id;
            parameters["status"] = recipe.Status;
            parameters["sync_hash"] = recipe.SyncHash;
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }

    }
}
