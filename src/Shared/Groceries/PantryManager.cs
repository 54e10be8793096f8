/*
 * Keeps an in-memory map from each stored pantry item to its parsed consolidated form, so grocery
 * items can be matched against the pantry, and turns grocery items into pantry items. The map is
 * built on the first call that needs it. After that, CollectionChanged events from a subscribed
 * FetchedCollection keep it current. CheckPantryForItem matches a consolidated grocery item
 * against the map and checks stock and expiry. MoveToPantry saves one pantry item per consolidated
 * group and deletes that group's grocery items, announcing each change through Messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Groceries
{
	class PantryManager
	{
        /// <summary>
        /// The lazily created shared instance does no work until a method that needs the pantry
        /// calls LoadPantry.
        /// </summary>
        private static readonly Lazy<PantryManager> _Shared = new Lazy<PantryManager> (() => new PantryManager ());

        public static PantryManager Shared => _Shared.Value;

        private FetchedCollection<PantryItem> Collection;

        /// <summary>
        /// Null until LoadPantry runs; keys are the stored pantry items and values are their parsed
        /// forms, compared against grocery items.
        /// </summary>
        private Dictionary<PantryItem, ConsolidatedItem<PantryItem>> Items;
        
        private IngredientConsolidator<PantryItem> Consolidator = new IngredientConsolidator<PantryItem> ();

        // MARK: - Init
        
        void LoadPantry ()
        {
            // The null check makes loading happen once; later calls reuse the map.
            if (Items == null) {
                var query = new PantryItemQuery ();
                var results = Repository.PantryItems.Fetch (query);
                
                Items = new Dictionary<PantryItem, ConsolidatedItem<PantryItem>> ();
                foreach (var item in results) {
                    var consolidatedItem = Consolidator.Parse (item);
                    Items [item] = consolidatedItem;
                }

                Collection = new FetchedCollection<PantryItem> (query);
                Collection.ProcessResults (results);
                Collection.Subscribe ();
                // The map is first built from the fetch results; this handler then applies later
                // adds, removes, replacements and resets.
                Collection.CollectionChanged += PantryItemsChanged;
            }
        }

        private void PantryItemsChanged (object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first entry of NewItems and OldItems is used, so each event updates at most
            // one item.
            var newItem = e.NewItems?.Cast<PantryItem>().FirstOrDefault ();
            var oldItem = e.OldItems?.Cast<PantryItem>().FirstOrDefault ();
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                {
                    Items[newItem] = Consolidator.Parse (newItem);
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    Items.Remove (oldItem);
                    break;
                }
                case NotifyCollectionChangedAction.Replace:
                {
                    // A replacement drops the old key and parses the new item, since the key
                    // object itself changes.
                    Items.Remove (oldItem);
                    Items[newItem] = Consolidator.Parse (newItem);
                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                    // Reset empties the map without refetching.
                    Items.Clear ();
                    break;
            }
        }

        // MARK: - Simple items

        private PantryItem FindPantryItem (ConsolidatedItem<GroceryItem> consolidatedGroceryItem)
        {
            LoadPantry ();
            foreach (var pair in Items) {
                var item = pair.Key;
                // A partial comparison (full: false) is used. Because dictionary order is not
                // defined, when several pantry items match, which one is returned is not defined
                // either.
                if (pair.Value.Compare (consolidatedGroceryItem, full: false))
                    return item;
            }
            return null;
        }
        
        public bool CheckPantryForItem (ConsolidatedItem<GroceryItem> consolidatedGroceryItem)
        {
            var pantryItem = FindPantryItem (consolidatedGroceryItem);
            if (pantryItem != null) {
                // An item out of stock fails. An expiration date strictly before today also fails:
                // one dated today still counts as available, and one with no date never expires.
                if (!pantryItem.InStock)
                    return false;
                if (pantryItem.ExpirationDate != null && pantryItem.ExpirationDate < DateTime.Today)
                    return false;
                return true;
            }
            return false;
        }
        
        public void MoveToPantry (GroceryList list, bool all)
        {
            var query = new GroceryItemQuery ();
            query.List = list;
            // Same filter as ClearGroceryList: all=false moves only purchased items.
            query.Purchased = all
                ? GroceryListPurchasedFilter.Any
                : GroceryListPurchasedFilter.Purchased;
            var groceryItems = Repository.GroceryItems.Fetch (query);
            
            // The fetched items are grouped through FetchedGroceryItemCollection, so each
            // consolidated group becomes one pantry item.
            var groceryItemCollection = new FetchedGroceryItemCollection (query);
            groceryItemCollection.ProcessResults (groceryItems);
            var consolidatedItems = groceryItemCollection.GetConsolidatedItems ();
            MoveToPantry (consolidatedItems);
        }
        
        public void MoveToPantry (List<ConsolidatedItem<GroceryItem>> consolidatedItems)
        {
            foreach (var item in consolidatedItems) {
                var pantryItem = new PantryItem ();
                // Quantity is left empty: the pantry records that an ingredient is present, not
                // how much, and the purchase date is today.
                pantryItem.Quantity = "";
                pantryItem.InStock = true;
                pantryItem.Ingredient = item.Ingredient;
                pantryItem.PurchaseDate = DateTime.Today;
                pantryItem.AisleUid = item.AisleUid;
                pantryItem.AisleName = item.AisleTitle;
                Repository.PantryItems.Save (pantryItem);
                Messenger.Shared.Send (new EntityUpdated (pantryItem, ChangeType.Add, true), typeof (PantryItem));

                // Each grocery item in the group is deleted only after its pantry item has been
                // saved and announced.
                foreach (var groceryItem in item.Items) {
                    groceryItem.DeleteEntity ();
                    Messenger.Shared.Send (new EntityUpdated (groceryItem, ChangeType.Remove, true), typeof (GroceryItem));
                }
            }
        }
	}
}
