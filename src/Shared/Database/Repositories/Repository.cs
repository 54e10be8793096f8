/*
 * Holds one shared instance of each repository in static fields, which other code reaches through
 * Repository; RecipeRepository does this for category expansion. The file also defines the
 * settings store: a name/value table that is read whole or by name, upserted with REPLACE and
 * deleted by name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Database.Repositories
{
    /// <summary>
    /// Fields initialize in declaration order on first use of the class. RecipeRepository reaches
    /// RecipeCategories only when a query runs, not during its own construction.
    /// </summary>
    public static class Repository
    {
        public static BookmarkRepository Bookmarks = new BookmarkRepository();
        public static GroceryAisleRepository GroceryAisles = new GroceryAisleRepository();
        public static GroceryIngredientRepository GroceryIngredients = new GroceryIngredientRepository();
        public static GroceryItemRepository GroceryItems = new GroceryItemRepository();
        public static GroceryListRepository GroceryLists = new GroceryListRepository();
        public static MealRepository Meals = new MealRepository();
        public static MealTypeRepository MealTypes = new MealTypeRepository();
        public static MenuItemRepository MenuItems = new MenuItemRepository();
        public static MenuRepository Menus = new MenuRepository();
        public static PantryItemRepository PantryItems = new PantryItemRepository();
        public static PurchaseRepository Purchases = new PurchaseRepository();
        public static RecipeCategoryRepository RecipeCategories = new RecipeCategoryRepository();
        public static RecipePhotoRepository RecipePhotos = new RecipePhotoRepository();
        public static TimerRepository Timers = new TimerRepository();
        public static RecipeRepository Recipes = new RecipeRepository();
        public static SettingRepository Settings = new SettingRepository();
        public static SyncStatusRepository SyncStatuses = new SyncStatusRepository();
    }

    public class SettingRepository
    {
        public Dictionary<string, string> FetchAll()
        {
            var settings = new Dictionary<string, string>();

            var sql = "SELECT name, value FROM settings";
            // Rows are read as name/value tuples and then folded into the dictionary; a repeated
            // name keeps the last value read.
            var records = DatabaseManager.Shared.ExecuteReader(sql, null, reader =>
            {
                var name = reader.Get<string>("name");
                var value = reader.Get<string>("value");
                return (name, value);
            });

            foreach (var record in records)
            {
                var name = record.Item1;
                var value = record.Item2;
                settings[name] = value;
            }

            return settings;
        }


        public string FetchSetting(string name)
        {
            var sql = "SELECT value FROM settings WHERE name == @name";
            var parameters = new Dictionary<string, object>();
            parameters["name"] = name;

            var settingValue = DatabaseManager.Shared.ExecuteReader(sql, parameters, reader =>
            {
                return reader.Get<string>("value");
            });

            // FirstOrDefault gives null when no row has this name.
            return settingValue.FirstOrDefault();
        }


        public void Save(string name, string value)
        {
            // Inserts a new setting, or overwrites the conflicting row when name is a unique key.
            var sql = "REPLACE INTO settings (name, value) VALUES (@name, @value)";
            var parameters = new Dictionary<string, object>();
            parameters["name"] = name;
            parameters["value"] = value;
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }


        public void Remove(string name)
        {
            // Deleting a name that is absent changes nothing.
            var sql = "DELETE FROM settings WHERE name == @name";
            var parameters = new Dictionary<string, object>();
            parameters["name"] = name;
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }
    }
}
