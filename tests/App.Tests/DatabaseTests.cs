/*
 * Exercises the shared database layer directly, with no screens involved. It covers schema
 * migrations, recipe lookup, search, category filtering and sorting, and sync-status bookkeeping.
 * It also covers pantry and meal storage, fetched collections that follow Messenger updates,
 * grocery aisle assignment and consolidation, thumbnail resizing, and persisted settings. The
 * internal DatabaseManager is reached by reflection through ManagerType, Scalar and SharedManager,
 * so raw SQL can check what the repositories wrote. Test rows carry Guid-based names or are
 * narrowed to collected ids, because other tests' rows share the same database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Android.Graphics;
using System.Linq;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Groceries;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// There is no Dispose here. Rows saved by these tests stay in the database unless the test
    /// itself deletes them.
    /// </summary>
    public class DatabaseTests
    {
        // DatabaseManager is internal to the app; the tests reach it by name.
        static readonly Type ManagerType = typeof(Repository).Assembly.GetType("Paprika.Shared.Database.DatabaseManager");

        /// <summary>
        /// Calls the manager's ExecuteScalar by reflection, passing the SQL and an optional
        /// parameter dictionary. The result comes back as object, and the asserts compare it
        /// against long literals such as 1L, matching the 64-bit integers SQLite returns.
        /// </summary>
        static object Scalar(object manager, string sql, Dictionary<string, object> parameters = null) =>
            ManagerType.GetMethod("ExecuteScalar").Invoke(manager, new object[] { sql, parameters });

        /// <summary>
        /// Shared is a static property, so GetValue gets a null target. SettingsSurviveARestart
        /// builds a second manager through Activator instead.
        /// </summary>
        static object SharedManager => ManagerType.GetProperty("Shared").GetValue(null);

        // The tests call the app from its main thread; a screen test before may have started the app on another one.
        public DatabaseTests() => Android.OS.Looper.MainLooper.MarkMainThread();

        /// <summary>
        /// Checks the migrated schema through raw SQL rather than through the repositories.
        /// </summary>
        [Fact]
        public void MigrationsCreateTheSchema()
        {
            // The version table's current value must be 2 once migrations have run.
            Assert.Equal(2L, Scalar(SharedManager, "SELECT current FROM version"));
            // Each table name goes in as the @name parameter, and each must appear exactly once in
            // sqlite_master.
            foreach (var table in new[] { "recipes", "recipes_search", "grocery_aisles", "grocery_ingredients", "bookmarks", "settings", "recipe_timers" })
                Assert.Equal(1L, Scalar(SharedManager, "SELECT COUNT(*) FROM sqlite_master WHERE name = @name", new Dictionary<string, object> { ["name"] = table }));
            Assert.Equal(1L, Scalar(SharedManager, "SELECT COUNT(*) FROM pragma_table_info('bookmarks') WHERE name = 'sync_hash'"));
        }

        /// <summary>
        /// Returns the same object it saved, so callers can read its Id and Uid after Save.
        /// </summary>
        static Recipe SaveRecipe(string name, string ingredients, long rating, DateTime created)
        {
            var recipe = new Recipe { Name = name, Ingredients = ingredients, Rating = rating, Created = created };
            Repository.Recipes.Save(recipe);
            return recipe;
        }

        /// <summary>
        /// Three recipes have ratings 3, 5 and 1 and creation years 2020, 2021 and 2022. Only soup
        /// and stew share the stock token and the category, so the search and the category filter
        /// each return exactly those two.
        /// </summary>
        [Fact]
        public void RecipeIsFoundByIdUidTextAndCategoryAndSorted()
        {
            var category = new RecipeCategory { Name = "Soups " + Guid.NewGuid(), OrderFlag = Repository.RecipeCategories.NextOrderFlag() };
            Repository.RecipeCategories.Save(category);
            // The Guid makes the ingredient token unique to this run, so the ingredient search
            // cannot match rows left by other tests.
            var stock = "stock" + Guid.NewGuid().ToString("N");
            var soup = SaveRecipe("Zucchini soup", "2 zucchini\n1 litre " + stock, 3, new DateTime(2020, 1, 1));
            var salad = SaveRecipe("Apple salad", "2 apples", 5, new DateTime(2021, 1, 1));
            var stew = SaveRecipe("Mushroom stew", "300 g mushrooms\n1 litre " + stock, 1, new DateTime(2022, 1, 1));
            foreach (var recipe in new[] { soup, stew })
                Repository.Recipes.AddRecipeCategoryRelationship(recipe, category.Uid);
            Repository.RecipePhotos.Save(new RecipePhoto { Name = "Bowl", Filename = "bowl.jpg", RecipeUid = soup.Uid });

            // Save must have assigned a positive Id. Lookups by Id and by Uid must return the
            // stored row, and the photo and category link are found through the recipe's Uid.
            Assert.True(soup.Id > 0);
            Assert.Equal("2 zucchini\n1 litre " + stock, Repository.Recipes.FindById(soup.Id).Ingredients);
            Assert.Equal(soup.Id, Repository.Recipes.FindByUid(soup.Uid).Id);
            Assert.Equal("Bowl", Repository.RecipePhotos.FetchPhotosForRecipe(soup.Uid).Single().Name);
            Assert.Equal(category.Uid, Repository.Recipes.FetchCategoryUidsForRecipe(soup).Single());

            // Restricting SearchContext to Ingredient means only the ingredients text is searched
            // for the token.
            var search = new RecipeQuery { SearchText = stock, SearchContext = new List<RecipeSearchContext> { RecipeSearchContext.Ingredient } };
            Assert.Equal(new[] { "Mushroom stew", "Zucchini soup" }, Repository.Recipes.FetchRecipes(search).Select(o => o.Name));
            var inCategory = new RecipeQuery { Category = category };
            Assert.Equal(new[] { "Mushroom stew", "Zucchini soup" }, Repository.Recipes.FetchRecipes(inCategory).Select(o => o.Name));

            // A trailing space typed after the word still needs the word; a deleted subcategory is not counted.
            search.SearchText = stock + " ";
            // Evaluate checks one recipe in memory against the query; the salad's ingredients lack
            // the token.
            Assert.False(search.Evaluate(salad));
            var child = new RecipeCategory { Name = "Cold " + Guid.NewGuid(), ParentUid = category.Uid };
            Repository.RecipeCategories.Save(child);
            Repository.RecipeCategories.MarkDeleted(child);
            // ChildCount comes from a fresh Fetch, so the stored deleted mark decides it: the
            // count is zero, not one.
            Assert.Equal(0, Repository.RecipeCategories.Fetch(new CategoryQuery()).Single(o => o.Uid == category.Uid).ChildCount);

            // The sort queries return every recipe in the database, so results are narrowed to
            // these three ids before the order is compared.
            var ours = new HashSet<long> { soup.Id, salad.Id, stew.Id };
            string[] Sorted(RecipeSortOrder order) => Repository.Recipes.FetchRecipes(new RecipeQuery { SortOrder = order })
                .Where(o => ours.Contains(o.Id)).Select(o => o.Name).ToArray();
            // Name order is alphabetical (A, M, Z). Rating order is 5, 3, 1, giving salad, soup,
            // stew. MostRecent order is 2022, 2021, 2020, giving stew, salad, soup.
            Assert.Equal(new[] { "Apple salad", "Mushroom stew", "Zucchini soup" }, Sorted(RecipeSortOrder.Name));
            Assert.Equal(new[] { "Apple salad", "Zucchini soup", "Mushroom stew" }, Sorted(RecipeSortOrder.Rating));
            Assert.Equal(new[] { "Mushroom stew", "Apple salad", "Zucchini soup" }, Sorted(RecipeSortOrder.MostRecent));
        }

        [Fact]
        public void MissingIdAndNullUidGiveNull()
        {
            // long.MaxValue serves as an id no saved row has. A null Uid yields null from
            // FindByUid and false from Exists, with no exception.
            Assert.Null(Repository.Recipes.FindById(long.MaxValue));
            Assert.Null(Repository.PantryItems.FindByUid(null));
            Assert.False(Repository.GroceryLists.Exists(null));
        }

        [Fact]
        public void UserEditIsQueuedForUploadAndSyncWriteIsNot()
        {
            // Saved as Unmodified and IsSynced without notify, the bookmark is not among the
            // unsynced rows.
            var bookmark = new Bookmark { Title = "Soups", Url = "http://127.0.0.1/soups", Status = SyncEntityStatus.Unmodified, IsSynced = true };
            Repository.Bookmarks.Save(bookmark);
            Assert.DoesNotContain(Repository.Bookmarks.FetchAll(unsyncedOnly: true), o => o.Id == bookmark.Id);

            bookmark.Title = "Soup";
            // Saving with notify: true marks the save as a user edit, so the row turns Modified
            // and is queued for upload.
            Repository.Bookmarks.Save(bookmark, notify: true);
            var pending = Repository.Bookmarks.FetchAll(unsyncedOnly: true).Single(o => o.Id == bookmark.Id);
            Assert.Equal(SyncEntityStatus.Modified, pending.Status);

            // An edit made while the upload ran changes the hash, so the reset leaves the row pending.
            Repository.Bookmarks.Save(bookmark, notify: true);
            // pending was fetched before the second save, so resetting with it returns false. The
            // current bookmark object's reset returns true and removes the row from the unsynced
            // set.
            pending.Status = SyncEntityStatus.Unmodified;
            Assert.False(Repository.Bookmarks.ResetStatus(pending));
            bookmark.Status = SyncEntityStatus.Unmodified;
            Assert.True(Repository.Bookmarks.ResetStatus(bookmark));
            Assert.DoesNotContain(Repository.Bookmarks.FetchAll(unsyncedOnly: true), o => o.Id == bookmark.Id);
        }

        [Fact]
        public void PantryItemsAndMealsAreSavedFetchedAndDeleted()
        {
            // The Guid in the ingredient makes the search text match only this item.
            var item = new PantryItem { Ingredient = "saffron " + Guid.NewGuid(), Quantity = "1 g", InStock = true, PurchaseDate = DateTime.Today };
            Repository.PantryItems.Save(item);
            var query = new PantryItemQuery { SearchText = item.Ingredient, SortOrder = PantrySortOrder.Added };
            Assert.Equal("1 g", Repository.PantryItems.Fetch(query).Single().Quantity);

            // The meal is set at noon on a fixed day, inside the one-day StartDate to EndDate
            // window of the query.
            var day = new DateTime(2031, 5, 6);
            var meal = new Meal { Name = "Picnic", Date = day.AddHours(12) };
            Repository.Meals.Save(meal);
            var meals = new MealQuery { StartDate = day, EndDate = day.AddDays(1) };
            Assert.Equal("Picnic", Repository.Meals.FetchMeals(meals).Single().Name);

            // After DeleteEntity on each, both queries must come back empty.
            item.DeleteEntity();
            meal.DeleteEntity();
            Assert.Empty(Repository.PantryItems.Fetch(query));
            Assert.Empty(Repository.Meals.FetchMeals(meals));
        }

        [Fact]
        public void FetchedCollectionFollowsEntitiesSavedElsewhere()
        {
            var tag = Guid.NewGuid().ToString("N");
            // With the InStock sort order, out-of-stock items sort first, as the assertion further
            // down shows.
            var query = new PantryItemQuery { SearchText = tag, SortOrder = PantrySortOrder.InStock };
            var first = new PantryItem { Ingredient = "b " + tag, InStock = true };
            Repository.PantryItems.Save(first);
            // The collection is filled once from a fetch. After Subscribe it changes only through
            // EntityUpdated messages for PantryItem, so every later assertion sees what the
            // messages did.
            var collection = new FetchedCollection<PantryItem>(query);
            collection.ProcessResults(Repository.PantryItems.Fetch(query));
            collection.Subscribe();

            var second = new PantryItem { Ingredient = "a " + tag, InStock = true };
            Repository.PantryItems.Save(second);
            // The Add message inserts the new item. Both items are in stock, so "a ..." sorts
            // before "b ...".
            Messenger.Shared.Send(new EntityUpdated(second, ChangeType.Add), typeof(PantryItem));
            Assert.Equal(new[] { "a " + tag, "b " + tag }, collection.Cast<PantryItem>().Select(o => o.Ingredient));

            // Out of stock sorts first; a copy from another screen replaces the shown row.
            var edited = Repository.PantryItems.FindById(first.Id);
            edited.InStock = false;
            Repository.PantryItems.Save(edited, true);
            Messenger.Shared.Send(new EntityUpdated(edited, ChangeType.Update), typeof(PantryItem));
            // The collection now holds the edited instance itself, moved ahead of the in-stock
            // item.
            Assert.Equal(new object[] { edited, second }, collection.ToArray());

            // The edit is not saved. Only the Update message tells the collection, which drops the
            // row because it no longer matches the search text.
            edited.Ingredient = "no longer matching";
            Messenger.Shared.Send(new EntityUpdated(edited, ChangeType.Update), typeof(PantryItem));
            Assert.Equal(new object[] { second }, collection.ToArray());
        }

        [Fact]
        public void GroceryLineLandsInItsAisleAndConsolidates()
        {
            var list = new GroceryList { Name = "Party " + Guid.NewGuid() };
            Repository.GroceryLists.Save(list);
            var query = new GroceryItemQuery { List = list, SortOrder = GrocerySortOrder.Aisle };
            var collection = new FetchedGroceryItemCollection(query);
            collection.ProcessResults(Repository.GroceryItems.Fetch(query));
            collection.Subscribe();

            // CreateGroceryItems builds one item from each pair; the second pair's second value is
            // null.
            foreach (var item in GroceryManager.Shared.CreateGroceryItems(new List<(string, string)> { ("2 cups flour", "Bread"), ("1 cup flour", null) }))
            {
                // Each item gets the list's Uid so the List query matches it. Each is then
                // announced with an Add message, because the subscribed collection follows
                // messages rather than refetching.
                item.ListUid = list.Uid;
                Repository.GroceryItems.Save(item);
                Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Add), typeof(GroceryItem));
            }

            // The two flour lines consolidate into one row holding both items, filed under Baking
            // Goods. The collection then yields a SectionInfo header followed by that row.
            var row = collection.GetConsolidatedItems().Single();
            Assert.Equal(2, row.Items.Count);
            Assert.Equal("Baking Goods", row.Items.First().AisleName);
            Assert.Equal(new[] { typeof(SectionInfo), row.GetType() }, collection.Select(o => o.GetType()));
        }

        /// <summary>
        /// CallerFilePath resolves to this source file at compile time, so data files are found
        /// under Data/Database beside it whatever the working directory.
        /// </summary>
        static string DataFile(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Database", name);

        [Fact]
        public void ThumbnailIsScaledAndCroppedToASquare()
        {
            // The saved thumbnail must decode to 280 by 280. The hash returned on save must equal
            // GenerateHash over the bytes read back.
            var photo = File.ReadAllBytes(DataFile("wide.jpg"));
            var recipe = new Recipe { Photo = "thumb.jpg" };
            var hash = PhotoManager.Shared.ResizeAndSaveThumbnail(photo, recipe.Uid, recipe.Photo);

            var saved = PhotoManager.Shared.ReadRecipeThumbnail(recipe, true);
            var thumb = BitmapFactory.DecodeByteArray(saved, 0, saved.Length);
            Assert.Equal((280, 280), (thumb.Width, thumb.Height));
            Assert.Equal(hash, PhotoManager.Shared.GenerateHash(saved));
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            // The four settings are captured as a tuple and restored in finally, because settings
            // persist into later tests.
            var old = (Settings.GrocerySortOrder, Settings.SyncEmail, Settings.RecipeSearchContext, Settings.SyncToken);
            try
            {
                Settings.GrocerySortOrder = 1;
                Settings.SyncEmail = "cook@example.org";
                Settings.Set("RecipeSearchContext", (ICollection<string>)new List<string> { "Name", "Notes" });
                Settings.SyncToken = null;

                // A second manager built through the non-public constructor reads the settings
                // table directly, showing that SyncEmail reached the database.
                var restarted = Activator.CreateInstance(ManagerType, nonPublic: true);
                Assert.Equal("cook@example.org", Scalar(restarted, "SELECT value FROM settings WHERE name = 'SyncEmail'"));
                // Initialize reloads the settings. GroceryListConsolidation, which this test never
                // sets, must read true.
                Settings.Initialize();
                Assert.Equal(1, Settings.GrocerySortOrder);
                Assert.Equal(new[] { "Name", "Notes" }, Settings.RecipeSearchContext);
                Assert.Null(Settings.SyncToken);
                Assert.True(Settings.GroceryListConsolidation);
            }
            finally { (Settings.GrocerySortOrder, Settings.SyncEmail, Settings.RecipeSearchContext, Settings.SyncToken) = old; }
        }
    }
}
