/*
 * Keeps app preferences as text in a process-wide dictionary, which is filled from the settings
 * repository on first use; every change is written straight through to the repository. Each typed
 * property passes its Key member's name to the public string-keyed Get and Set. Get turns the
 * stored text back into T with the invariant culture, and string collections are stored as JSON
 * arrays. One lock guards only the dictionary, so the repository reads and writes happen outside
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Paprika.Shared.Database.Repositories;

namespace Paprika.Shared.Utils
{
    /// <summary>
    /// App settings kept as text in the settings table, read once into memory. The key of each
    /// property is its name, the same key the preference screens use through Get and Set.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Each member's name, via ToString, is the stored key, so renaming a member leaves its
        /// saved value under the old key, where it is no longer read.
        /// </summary>
        public enum Key
        {
            DefaultBrowserUrl, DefaultRecipeEmail, FontSize, WeekStartDay, RecipeSearchContext,
            RecipeSortOrder, RecipesView, PantrySortOrder, GrocerySortOrder, GroceryListPurchasedFilter,
            GroceryListShowRecipes, GroceryListConsolidation, LastViewedGroceryList, LastUsedGroceryList,
            MealPlannerView, SyncEmail, SyncPassword, SyncToken, SyncUpdate, LastSyncedDate, SyncError,
            SyncStackTrace, LastReviewPromptResponse, LastReviewPromptDate, SyncServerUrl
        }

        /// <summary>
        /// Stays null until the first Get, Set or Initialize. Initialize then replaces the whole
        /// dictionary with a fresh load.
        /// </summary>
        static Dictionary<string, string> values;
        static readonly object gate = new object();

        /// <summary>
        /// The repository is read before the lock is taken, so the lock is never held during
        /// database work. Calling this again reloads every value from storage.
        /// </summary>
        public static void Initialize()
        {
            var loaded = Repository.Settings.FetchAll();
            lock (gate)
                values = loaded;
        }

        /// <summary>
        /// Gives defValue when the key was never set.
        /// </summary>
        public static T Get<T>(string key, T defValue)
        {
            if (values == null)
                Initialize();
            string text;
            // A key that was never stored and a key whose text is null, which Set leaves behind
            // when it removes a setting, both give defValue.
            lock (gate)
                if (!values.TryGetValue(key, out text) || text == null)
                    return defValue;
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            // T must be exactly ICollection<string> to be parsed as JSON. Asking for List<string>
            // falls through to ChangeType. Each call deserializes a new list, so editing the
            // returned collection is not saved until it is assigned back through Set.
            if (typeof(T) == typeof(ICollection<string>))
                return (T)(object)JsonConvert.DeserializeObject<List<string>>(text);
            // For example, "2" read as int gives 2, and "True" read as bool gives true. Text that
            // cannot convert throws instead of falling back to defValue.
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null value removes the setting.
        /// </summary>
        public static void Set<T>(string key, T value)
        {
            if (values == null)
                Initialize();
            // For example, true is stored as "True", 2 as "2", and a collection as a JSON array
            // such as ["a","b"]. The invariant culture keeps decimals and dates readable by Get on
            // any locale.
            var text = value == null ? null
                : value is ICollection<string> set ? JsonConvert.SerializeObject(set)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            // The null is kept in the dictionary rather than removed, because Get already treats a
            // null text as unset.
            lock (gate)
                values[key] = text;
            // Memory is updated before storage, so a reader on another thread may see the new
            // value before it is saved.
            if (text == null)
                Repository.Settings.Remove(key);
            else
                Repository.Settings.Save(key, text);
        }

        static T Get<T>(Key key, T defValue) => Get(key.ToString(), defValue);
        static void Set<T>(Key key, T value) => Set(key.ToString(), value);

        /// <summary>
        /// Assigning null to any of these string properties deletes its row from storage.
        /// </summary>
        public static string DefaultBrowserUrl { get => Get<string>(Key.DefaultBrowserUrl, null); set => Set(Key.DefaultBrowserUrl, value); }
        public static string DefaultRecipeEmail { get => Get<string>(Key.DefaultRecipeEmail, null); set => Set(Key.DefaultRecipeEmail, value); }
        public static string FontSize { get => Get<string>(Key.FontSize, null); set => Set(Key.FontSize, value); }
        /// <summary>English day name; unset follows the locale.</summary>
        public static string WeekStartDay { get => Get<string>(Key.WeekStartDay, null); set => Set(Key.WeekStartDay, value); }
        public static ICollection<string> RecipeSearchContext { get => Get<ICollection<string>>(Key.RecipeSearchContext, null); set => Set(Key.RecipeSearchContext, value); }
        public static int RecipeSortOrder { get => Get(Key.RecipeSortOrder, 0); set => Set(Key.RecipeSortOrder, value); }
        public static int RecipesView { get => Get(Key.RecipesView, 0); set => Set(Key.RecipesView, value); }
        public static int PantrySortOrder { get => Get(Key.PantrySortOrder, 0); set => Set(Key.PantrySortOrder, value); }
        public static int GrocerySortOrder { get => Get(Key.GrocerySortOrder, 0); set => Set(Key.GrocerySortOrder, value); }
        public static int GroceryListPurchasedFilter { get => Get(Key.GroceryListPurchasedFilter, 0); set => Set(Key.GroceryListPurchasedFilter, value); }
        public static bool GroceryListShowRecipes { get => Get(Key.GroceryListShowRecipes, true); set => Set(Key.GroceryListShowRecipes, value); }
        public static bool GroceryListConsolidation { get => Get(Key.GroceryListConsolidation, true); set => Set(Key.GroceryListConsolidation, value); }
        public static string LastViewedGroceryList { get => Get<string>(Key.LastViewedGroceryList, null); set => Set(Key.LastViewedGroceryList, value); }
        public static string LastUsedGroceryList { get => Get<string>(Key.LastUsedGroceryList, null); set => Set(Key.LastUsedGroceryList, value); }
        public static int MealPlannerView { get => Get(Key.MealPlannerView, 0); set => Set(Key.MealPlannerView, value); }
        public static string SyncEmail { get => Get<string>(Key.SyncEmail, null); set => Set(Key.SyncEmail, value); }
        /// <summary>Stored as given (callers pass encrypted text), as is SyncToken.</summary>
        public static string SyncPassword { get => Get<string>(Key.SyncPassword, null); set => Set(Key.SyncPassword, value); }
        public static string SyncToken { get => Get<string>(Key.SyncToken, null); set => Set(Key.SyncToken, value); }
        public static string SyncUpdate { get => Get<string>(Key.SyncUpdate, null); set => Set(Key.SyncUpdate, value); }
        public static string LastSyncedDate { get => Get<string>(Key.LastSyncedDate, null); set => Set(Key.LastSyncedDate, value); }
        public static string SyncError { get => Get<string>(Key.SyncError, null); set => Set(Key.SyncError, value); }
        public static string SyncStackTrace { get => Get<string>(Key.SyncStackTrace, null); set => Set(Key.SyncStackTrace, value); }
        /// <summary>Address of the sync server; by default the one on this machine.</summary>
        public static string SyncServerUrl { get => Get(Key.SyncServerUrl, "http://localhost:5300"); set => Set(Key.SyncServerUrl, value); }
        public static int LastReviewPromptResponse { get => Get(Key.LastReviewPromptResponse, 0); set => Set(Key.LastReviewPromptResponse, value); }
        public static string LastReviewPromptDate { get => Get<string>(Key.LastReviewPromptDate, null); set => Set(Key.LastReviewPromptDate, value); }
    }
}
