/*
 * Maintains grocery lists, store aisles and grocery items through the Repository, and sends an
 * EntityUpdated message through Messenger after items are changed. The lazily created shared
 * instance seeds the standard aisles and a default list when their tables are empty, then loads
 * the aisles into a subscribed FetchedCollection that GetAisle checks before the database.
 * FindAisle picks an aisle for a parsed ingredient through a chain of fallbacks that begins with
 * the per-ingredient choice recorded by SaveIngredient. UpdateItem either edits stored items in
 * place or replaces a consolidated group with one new item, depending on which fields changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Extensions;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Groceries
{
    public class GroceryManager
    {
        /// <summary>
        /// Lazy defers construction, and with it the database seeding in the constructor, until
        /// Shared is first read; its default mode runs the factory once even under concurrent
        /// access.
        /// </summary>
        private static readonly Lazy<GroceryManager> _Shared = new Lazy<GroceryManager> (() => new GroceryManager ());

        public static GroceryManager Shared => _Shared.Value;

        /// <summary>
        /// Used only when no aisle exists yet: each name's index becomes its OrderFlag, so "Bakery"
        /// is seeded with 1.
        /// </summary>
        public static List<string> AisleNames = new List<string> (){"Baby Products", "Bakery", "Baking Goods",
            "Breads and Cereals", "Beverages", "Beer, Wine and Spirits", "Canned and Jar Goods", "Cleaning Supplies",
            "Dairy", "Deli", "Frozen Foods", "Health and Beauty", "Home and Garden", "International Cuisine", "Meat",
            "Miscellaneous", "Oils and Dressings", "Pasta, Rice and Beans", "Pet Products", "Produce", "Sauces and Condiments",
            "Spices and Seasonings", "Seafood", "Snacks"
        };

        /// <summary>
        /// Filled once by FetchAisles in the constructor; GetAisle checks it first and falls back
        /// to the repository.
        /// </summary>
        private FetchedCollection<GroceryAisle> Aisles;

        // Init

        public GroceryManager ()
        {
            // Seeding runs before FetchAisles, so the fetched collection already contains aisles
            // created on a first run.
            ConfigureAisles ();
            ConfigureList ();
            FetchAisles ();
        }

        private void ConfigureAisles ()
        {
            // Seeding is all-or-nothing: if even one aisle exists, none of the standard names are
            // added back.
            if (Repository.GroceryAisles.FetchAisleCount() > 0)
                return;
            for (var i = 0; i < AisleNames.Count; i++) {
                var title = AisleNames[i];
                var aisle = new GroceryAisle ();
                aisle.Name = title;
                aisle.OrderFlag = i;
                // The Uid is a hash of the name, so seeding a given title always yields the same
                // Uid.
                aisle.Uid = title.SHA256 ();
                aisle.Status = "default";
                Repository.GroceryAisles.Save (aisle);
            }
        }

        private void ConfigureList ()
        {
            if (Repository.GroceryLists.FetchListCount () == 0)
                CreateDefaultList ();
        }

        private GroceryList CreateDefaultList ()
        {
            var list = new GroceryList ();
            list.Name = "My Grocery List";
            // Hashing the fixed name gives every recreated default list the same Uid.
            list.Uid = list.Name.SHA256 ();
            list.OrderFlag = 0;
            list.IsDefault = true;
            list.RemindersList = "Paprika";
            list.Status = "default";
            Repository.GroceryLists.Save (list);
            return list;
        }

        // Fetch

        public GroceryList GetLastUsedList ()
        {
            // Falls back to the default list when no list was recorded or the recorded Uid no
            // longer matches a stored list.
            var listUid = Settings.LastUsedGroceryList;
            if (listUid != null) {
                var list = Repository.GroceryLists.FindByUid (listUid);
                if (list != null)
                    return list;
            }
            return GetDefaultList ();
        }

        public GroceryList GetLastViewedList ()
        {
            var listUid = Settings.LastViewedGroceryList;
            if (listUid != null) {
                var list = Repository.GroceryLists.FindByUid (listUid);
                if (list != null)
                    return list;
            }
            return GetDefaultList ();
        }

        public GroceryList GetDefaultList ()
        {
            var defaultList = Repository.GroceryLists.FetchDefaultList ();
            // A missing default list is recreated, so this never returns null.
            if (defaultList == null) 
                defaultList = CreateDefaultList ();
            return defaultList;
        }
        
        public GroceryAisle GetDefaultAisle ()
        {
            var defaultAisle = Repository.GroceryAisles.FetchDefaultAisle ();
            if (defaultAisle == null) {
                // If no default aisle is found, a Miscellaneous aisle is saved; it hashes the same
                // name as the seeded Miscellaneous aisle, so both get the same Uid.
                defaultAisle = new GroceryAisle ();
                defaultAisle.Name = "Miscellaneous";
                defaultAisle.Uid = defaultAisle.Name.SHA256 ();
                defaultAisle.OrderFlag = 0;
                defaultAisle.Status = "default";
                Repository.GroceryAisles.Save (defaultAisle);
            }
            return defaultAisle;
        }
        
        private void FetchAisles ()
        {
            // The query runs once, its results are handed to the collection, and only then does
            // the collection subscribe.
            var query = new GroceryAisleQuery ();
            var results = Repository.GroceryAisles.Fetch (query);
            Aisles = new FetchedCollection<GroceryAisle> (query);
            Aisles.ProcessResults (results);
            Aisles.Subscribe ();
        }

        public GroceryAisle GetAisle (string aisleUid)
        {
            // May return null when the Uid matches neither the cache nor the database.
            var aisle = Aisles.FindByUid (aisleUid);
            if (aisle != null)
                return aisle;
            return Repository.GroceryAisles.FindByUid (aisleUid);
        }

        // Ingredients

        public void SaveIngredient (string name, GroceryAisle aisle)
        {
            // Null or empty names are ignored, so nothing is recorded.
            if (string.IsNullOrEmpty (name))
                return;

            var defaultAisle = GetDefaultAisle ();
            // Names are stored and looked up lowercased and trimmed, so " Flour" and "flour" share
            // one record.
            name = name.ToLower().Trim ();
            
            var groceryIngredient = Repository.GroceryIngredients.FindIngredient (name);
            if (groceryIngredient != null) {
                // An existing record that already points to this aisle needs no save.
                if (groceryIngredient.AisleUid == aisle.Uid)
                    return;
                // Choosing the default aisle never overwrites an existing record, so an earlier
                // explicit choice survives.
                if (aisle.Uid != defaultAisle.Uid) {
                    groceryIngredient.AisleUid = aisle.Uid;
                    Repository.GroceryIngredients.Save (groceryIngredient, notify: true);
                }
            }
            else {
                var variation = IngredientCorpus.Shared.FindIngredientVariation (name);
                // A new name whose corpus aisle already matches the chosen aisle is not stored,
                // because FindAisle would reach that aisle through the corpus anyway.
                if (variation is not null && variation.Ingredient.Aisle == aisle.Name)
                    return;
                groceryIngredient = new GroceryIngredient ();
                groceryIngredient.Name = name;
                // A new record for the default aisle is saved with no AisleUid, and FindAisle's
                // first check skips such records.
                if (aisle.Uid != defaultAisle.Uid)
                    groceryIngredient.AisleUid = aisle.Uid;
                Repository.GroceryIngredients.Save (groceryIngredient);
            }
        }
        
        /// <summary>
        /// The aisle is chosen by the first step that yields a stored aisle: a recorded choice for
        /// the ingredient name, a "frozen" or "canned" modifier, a can or jar unit, a corpus lookup
        /// of the whole ingredient, a corpus lookup of each variant with its modifiers, then
        /// without them. Otherwise the default aisle is used. For example, "2 cans tomatoes" with
        /// no recorded choice and no modifiers reaches the unit step and gets "Canned and Jar
        /// Goods".
        /// </summary>
        public GroceryAisle FindAisle (IngredientGroup group)
        {
            GroceryAisle aisle = null;

            var groceryIngredient = Repository.GroceryIngredients.FindIngredient (group.Ingredient);
            // A record can point to an aisle that no longer exists; GetAisle then returns null and
            // the search continues.
            if (groceryIngredient != null && groceryIngredient.AisleUid != null) {
                aisle = GetAisle (groceryIngredient.AisleUid);
                if (aisle != null)
                    return aisle;
            }

            foreach (var ingredient in group.Ingredients) {
                // Within each ingredient, frozen is tested before canned, and the first ingredient
                // carrying either modifier decides the aisle.
                var modifiers = new HashSet<string> (ingredient.Modifiers);
                if (modifiers.Contains ("frozen")) {
                    aisle = Repository.GroceryAisles.FindByName ("Frozen Foods");
                    if (aisle != null)
                        return aisle;
                }
                else if (modifiers.Contains ("canned")) {
                    aisle = Repository.GroceryAisles.FindByName ("Canned and Jar Goods");
                    if (aisle != null)
                        return aisle;
                }
            }

            var unit = group.Amount?.Unit;
            if (unit != null) {
                // The unit is compared after MeasurementConverter normalization, not as written.
                var normalized = MeasurementConverter.Shared.Normalize (unit);
                if (normalized == "can" || normalized == "jar")
                {
                    aisle = Repository.GroceryAisles.FindByName ("Canned and Jar Goods");
                    if (aisle != null)
                        return aisle;
                }
            }

            var variation = IngredientCorpus.Shared.FindIngredientVariation (group.Ingredient);
            if (variation != null) {
                // The corpus names an aisle by its name, so it only matches if an aisle with
                // exactly that name is stored.
                aisle = Repository.GroceryAisles.FindByName (variation.Ingredient.Aisle);
                if (aisle != null)
                    return aisle;
            }

            foreach (var ingredient in group.Ingredients) {
                foreach (var variant in ingredient.Ingredients) {
                    // Each variant is tried with its modifiers before the plain lookups in the
                    // next loop.
                    variation = IngredientCorpus.Shared.FindIngredientVariation (variant, ingredient.Modifiers);
                    if (variation != null) {
                        aisle = Repository.GroceryAisles.FindByName (variation.Ingredient.Aisle);
                        if (aisle != null)
                            return aisle;
                    }
                }
            }

            foreach (var ingredient in group.Ingredients) {
                foreach (var variant in ingredient.Ingredients) {
                    variation = IngredientCorpus.Shared.FindIngredientVariation (variant);
                    if (variation != null) {
                        aisle = Repository.GroceryAisles.FindByName (variation.Ingredient.Aisle);
                        if (aisle != null)
                            return aisle;
                    }
                }
            }
            
            // GetDefaultAisle creates the aisle if needed, so FindAisle never returns null.
            return GetDefaultAisle ();
        }

        public void UpdateItem (ConsolidatedItem<GroceryItem> item, string ingredient, string instruction, string quantity,
            GroceryAisle aisle, GroceryList list)
        {
            // The group's current values are captured so the overload below can tell which fields
            // the edit changed.
            var original = new Dictionary<string, string> ();
            original ["quantity"] = item.Quantity;
            original ["instruction"] = item.Instruction;
            original ["ingredient"] = item.Ingredient;
            original ["aisle_uid"] = item.AisleUid;
            original ["list_uid"] = item.ListUid;
            
            UpdateItem (item.Items.ToList(), ingredient, instruction, quantity, aisle, list, original);
        }
        
        public void UpdateItem (List<GroceryItem> items, string ingredient, string instruction, string quantity,
            GroceryAisle aisle, GroceryList list, Dictionary<string, string> original)
        {
            // A single item is rewritten in place with every field, whatever changed.
            if (items.Count == 1) {
                var item = items.First ();
                item.Ingredient = ingredient;
                item.Instruction = instruction;
                item.Quantity = quantity;
                item.AisleUid = aisle.Uid;
                item.AisleName = aisle.Name;
                item.ListUid = list.Uid;
                item.Name = GroceryItem.ConstructName (quantity, ingredient, instruction);
                Repository.GroceryItems.Save (item, notify: true);
                Messenger.Shared.Send (new EntityUpdated (item, ChangeType.Update, true), typeof (GroceryItem));
                return;
            }

            // These compare against the snapshot, not against each item, so items in a group may
            // still differ among themselves.
            var aisleChanged = aisle.Uid != original ["aisle_uid"];
            var listChanged = list.Uid != original ["list_uid"];
            var ingredientChanged = ingredient != original ["ingredient"];
            var instructionChanged = instruction != original ["instruction"]; 
            var quantityChanged = quantity != original ["quantity"];
            
            // When only the aisle or list changes, the group's items are moved together and each
            // keeps its own quantity and name. Any change to the ingredient, instruction or
            // quantity instead deletes all of them and saves one new item. For example, changing a
            // group of two flour entries to "3 cups" leaves a single "3 cups flour" item.
            if ((aisleChanged || listChanged) && !ingredientChanged && !instructionChanged && !quantityChanged) {
                if (aisleChanged) {
                    foreach (var stored in items) {
                        stored.AisleUid = aisle.Uid;
                        stored.AisleName = aisle.Name;
                    }
                }

                if (listChanged) {
                    foreach (var stored in items)
                        stored.ListUid = list.Uid;
                }
                
                foreach (var stored in items) {
                    Repository.GroceryItems.Save (stored, notify: true);
                    Messenger.Shared.Send (new EntityUpdated (stored, ChangeType.Update, true), typeof (GroceryItem));
                }
            }
            else {
                // Each deleted item sends a Remove message before the replacement is saved and
                // announced.
                foreach (var item in items) {
                    item.DeleteEntity ();
                    Messenger.Shared.Send (new EntityUpdated (item, ChangeType.Remove, true), typeof (GroceryItem));
                }
                var newItem = new GroceryItem ();
                newItem.Quantity = quantity;
                newItem.Ingredient = ingredient;
                newItem.Instruction = instruction;
                newItem.AisleUid = aisle.Uid;
                newItem.AisleName = aisle.Name;
                newItem.Name = GroceryItem.ConstructName (quantity, ingredient, instruction);
                newItem.ListUid = list.Uid;
                Repository.GroceryItems.Save (newItem);
                Messenger.Shared.Send (new EntityUpdated (newItem, ChangeType.Update, true), typeof (GroceryItem));
            }
        }
        
        /// <summary>
        /// Each string is parsed and assigned an aisle. The items are returned unsaved and without
        /// a ListUid, and each records its source text in RecipeName.
        /// </summary>
        public List<GroceryItem> CreateGroceryItems (List<(string Ingredient, string Source)> ingredients)
        {
            var items = new List<GroceryItem> ();

            for (var i = 0; i < ingredients.Count; i++) {
                var (ingredientString, recipeName) = ingredients[i];
                var group = IngredientExtractor.Shared.Extract (ingredientString, true);
                var aisle = FindAisle (group);
                var item = new GroceryItem ();
                item.Name = ingredientString;
                item.Quantity = group.Quantity;
                item.Ingredient = group.Ingredient;
                item.Instruction = group.Instruction;
                item.AisleUid = aisle.Uid;
                item.AisleName = aisle.Name;
                item.RecipeName = recipeName;
                items.Add (item);
            }
            
            return items;
        }
        
        public List<string> FindAutocompleteIngredients (string ingredient)
        {
            // The SortedSet drops names found both in the corpus and among stored ingredients and
            // keeps the rest ordered; a null input gives an empty list.
            var results = new SortedSet<string> ();
            if (ingredient != null) {
                var canonicalIngredients = IngredientCorpus.Shared.FindIngredients (ingredient);
                results.UnionWith (canonicalIngredients);
                var existingIngredients = Repository.GroceryIngredients.FindIngredientsMatching(ingredient)
                    .Select(o => o.Name);
                results.UnionWith (existingIngredients);
            }
            return results.ToList ();
        }
        
        // Editing
        
        public void ClearGroceryList (GroceryList list, bool all)
        {
            var query = new GroceryItemQuery ();
            query.List = list;
            // all=false fetches only purchased items.
            query.Purchased = all
                ? GroceryListPurchasedFilter.Any
                : GroceryListPurchasedFilter.Purchased;
            // Each fetched item is deleted and announced one at a time with a Remove message.
            var groceryItems = Repository.GroceryItems.Fetch (query);

            foreach (var item in groceryItems) {
                item.DeleteEntity ();
                Messenger.Shared.Send (new EntityUpdated (item, ChangeType.Remove, true), typeof (GroceryItem));
            }
        }

        public void MoveItemsToList (List<ConsolidatedItem<GroceryItem>> consolidatedItems, GroceryList list)
        {
            foreach (var consolidatedItem in consolidatedItems) {
                // The loop runs over a copy of Items, and each item is saved and announced
                // individually.
                foreach (var item in consolidatedItem.Items.ToList()) {
                    item.ListUid = list.Uid;
                    Repository.GroceryItems.Save (item, notify: true);
                    Messenger.Shared.Send (new EntityUpdated (item, ChangeType.Update, true), typeof (GroceryItem));
                }
            }
        }
    }
}
