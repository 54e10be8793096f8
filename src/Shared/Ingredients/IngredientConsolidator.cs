/*
 * Merges grocery or recipe items whose parsed ingredient and amount match into ConsolidatedItem
 * entries, adding their amounts together. IngredientConsolidator parses each item's quantity and
 * ingredient text with an IngredientExtractor and caches the resulting IngredientGroup by item
 * Uid, so an item is parsed once until Reset drops its cache entry. Insert compares an item
 * against existing entries in list order and folds it into the first compatible one, changing that
 * entry's Amount, Quantity, Ingredient and Instruction. Consolidate runs Insert over a whole list,
 * and Reconsolidate rebuilds one entry after an item leaves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Groceries;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Ingredients;

/// <summary>
/// One displayed line that stands for one or more source items. The item-derived properties below
/// read whichever element First() yields from the Items set.
/// </summary>
public class ConsolidatedItem<T> where T : ConsolidableItem
{
    public string Quantity { get; set; } = "";
    public string Ingredient { get; set; } = "";
    public string Instruction { get; set; } = "";
    public bool InPantry { get; set; }
    public ParsedAmount Amount { get; set; }
    public IngredientGroup Group { get; set; }
    public bool Purchased
    {
        // Reads as purchased when any grocery item in the entry is purchased; items that are not
        // Models.GroceryItem are ignored.
        get
        {
            foreach (var item in Items)
            {
                if (item is Models.GroceryItem o && o.Purchased)
                    return true;
            }
            return false;
        }
        set
        {
            // Setting saves every grocery item with the new flag and broadcasts an update for each
            // one. Enumerating a copy of Items keeps the loop unaffected if the set changes while
            // it runs.
            foreach (var item in Items.ToList())
            {
                if (item is Models.GroceryItem o)
                {
                    o.Purchased = value;
                    Repository.GroceryItems.Save(o, true);

                    Messenger.Shared.Send(new EntityUpdated(o, ChangeType.Update), typeof(Models.GroceryItem));
                }
            }
        }
    }
    public string AisleTitle => Items.First()?.AisleTitle;
    public long AisleOrderFlag => Items.First()?.AisleOrderFlag ?? 0;
    public string RecipeTitle => (Items.First() as Models.GroceryItem)?.RecipeTitle;
    public string RecipeName => (Items.First() as Models.GroceryItem)?.RecipeName;
    public string RecipeNames
    {
        get
        {
            // Distinct non-empty recipe names joined by ", ". For example, items from Soup, Soup
            // and Stew give "Soup, Stew"; the HashSet does not promise an order.
            var set = new HashSet<string>(Items.Cast<Models.GroceryItem>().Select(o => o.RecipeName).Where(o => !string.IsNullOrEmpty(o)));
            return string.Join(", ", set);
        }
    }
    public string AisleUid => Items.First()?.AisleUid;
    public string ListUid => (Items.First() as Models.GroceryItem)?.ListUid;
    public string Name => GroceryItem.ConstructName(Quantity, Ingredient, Instruction);
    public HashSet<T> Items { get; set; } = new HashSet<T>();

    public ConsolidatedItem(T item, IngredientGroup group)
    {
        Initialize(item, group);
    }

    /// <summary>
    /// Resets the entry to hold only this item, taking its text and the parsed group. Amount is
    /// taken through Copy rather than as the group's own instance, because Consolidate later adds
    /// further amounts into this Amount in place while the group stays cached in the consolidator.
    /// </summary>
    public void Initialize(T item, IngredientGroup group)
    {
        Items = new HashSet<T>() { item };
        Quantity = item.Quantity;
        Ingredient = item.Ingredient;
        if (item is Models.GroceryItem o) Instruction = o.Instruction;

        Amount = group.Amount?.Copy();
        Group = group;
    }

    /// <summary>
    /// Takes over the other entry's state. Items becomes the very same HashSet instance, so later
    /// additions through either entry show in both.
    /// </summary>
    public void Update(ConsolidatedItem<T> consolidatedItem)
    {
        Items = consolidatedItem.Items;
        Quantity = consolidatedItem.Quantity;
        Ingredient = consolidatedItem.Ingredient;
        Instruction = consolidatedItem.Instruction;
        Amount = consolidatedItem.Amount;
        Group = consolidatedItem.Group;
    }

    /// <summary>
    /// With full set, the amounts must also match, and two null amounts count as equal. In every
    /// case both entries need a non-null Group that Group.Compare accepts, so an entry without a
    /// group never compares equal.
    /// </summary>
    public bool Compare<U>(ConsolidatedItem<U> other, bool full) where U : ConsolidableItem
    {
        if (full)
        {
            if(Amount != null && other.Amount == null)
                return false;
            if(Amount == null && other.Amount != null)
                return false;

            if(Amount != null || other.Amount != null)
            {
                if (!Amount.Compare(other.Amount))
                    return false;
            }
        }

        if (Group == null || other.Group == null)
            return false;

        if (!Group.Compare(other.Group))
            return false;

        return true;
    }
}

public class IngredientConsolidator<T> where T : SyncEntity, ConsolidableItem
{
    /// <summary>
    /// Parse cache keyed by item Uid. An entry is reused until Reset or Reset(item) removes it, so
    /// an item whose text changes must be reset before it is parsed again.
    /// </summary>
    Dictionary<string, IngredientGroup> Groups = new Dictionary<string, IngredientGroup>();
    IngredientExtractor Extractor = new IngredientExtractor();

    public void Reset()
    {
        Groups = new Dictionary<string, IngredientGroup>();
    }

    public void Reset(T item)
    {
        Groups.Remove(item.Uid);
    }

    /// <summary>
    /// Builds unsaved grocery items from raw ingredient lines, one per line in input order. Each
    /// item's Id is the line's index and its aisle is chosen by GroceryManager from the parsed
    /// group; this path does not touch the Groups cache.
    /// </summary>
    public List<GroceryItem> GenerateGroceryItems(List<string> ingredients)
    {
        var manager = GroceryManager.Shared;
        var groceryItems = new List<GroceryItem>();

        for (var i = 0; i < ingredients.Count; i++)
        {
            var ingredient = ingredients[i];
            var group = Extractor.Extract(ingredient);
            var aisle = manager.FindAisle(group);

            var groceryItem = new GroceryItem();
            groceryItem.Id = i;
            groceryItem.Quantity = group.Quantity;
            groceryItem.Ingredient = group.Ingredient;
            groceryItem.Instruction = group.Instruction;
            groceryItem.AisleUid = aisle.Uid;
            groceryItem.AisleName = aisle.Name;
            groceryItems.Add(groceryItem);
        }

        return groceryItems;
    }

    /// <summary>
    /// Each item is merged into the first earlier entry that accepts it, or else appended as a new
    /// entry. For example, with items A, B, A' where only A and A' match, the result is two
    /// entries, the first holding A and A'.
    /// </summary>
    public List<ConsolidatedItem<T>> Consolidate(List<T> items)
    {
        var itemList = new List<ConsolidatedItem<T>>();

        foreach(var item in items)
        {
            var (success, consolidatedItem) = Insert(item, itemList, shouldConsolidate: true);
            if(!success)
                itemList.Add(consolidatedItem);
        }

        return itemList;
    }

    IngredientGroup Extract(T item)
    {
        var ingredient = "";
        if (!string.IsNullOrEmpty(item.Quantity))
            ingredient += item.Quantity;
        if (!string.IsNullOrEmpty(item.Ingredient))
        {
            if(ingredient.Length > 0)
                ingredient += " ";
            ingredient += item.Ingredient;
        }
        return Extractor.Extract(ingredient);
    }

    /// <summary>
    /// Returns (true, existing entry) when the item was merged and (false, new unlisted entry)
    /// otherwise; in the second case the caller must add the entry to the list itself. With
    /// shouldConsolidate false the loop exits at once and a fresh entry is always returned, and
    /// entries in skip are never considered.
    /// </summary>
    public (bool wasConsolidated, ConsolidatedItem<T> consolidatedItem) Insert(T item, List<ConsolidatedItem<T>> consolidatedItems, bool shouldConsolidate, HashSet<ConsolidatedItem<T>> skip = null)
    {
        ConsolidatedItem<T> consolidatedItem = null;
        var inserted = false;

        foreach (var existingConsolidatedItem in consolidatedItems)
        {
            if (!shouldConsolidate)
                break;
            if (skip?.Contains(existingConsolidatedItem) == true)
                continue;

            // A grocery item marked Separate, or whose purchased state differs from the entry's,
            // stays on its own line.
            if (item is Models.GroceryItem groceryItem && (groceryItem.Separate || groceryItem.Purchased != existingConsolidatedItem.Purchased))
                continue;

            // When Consolidate returns true it has already updated the entry's amount and text, so
            // the item only needs to be added to the set.
            var result = Consolidate(item, existingConsolidatedItem);
            if (!result)
                continue;

            existingConsolidatedItem.Items.Add(item);
            consolidatedItem = existingConsolidatedItem;
            inserted = true;
            break;
        }

        if (!inserted)
        {
            var group = GetIngredientGroup(item);
            consolidatedItem = new ConsolidatedItem<T>(item, group);
        }

        return (inserted, consolidatedItem);
    }

    public ConsolidatedItem<T> Parse(T item)
    {
        var group = GetIngredientGroup(item);
        return new ConsolidatedItem<T>(item, group);
    }
    
    /// <summary>
    /// Removes the item with the same Id and rebuilds the entry from the items left. The loop walks
    /// the old set held in items while Initialize swaps in a new set, so re-added items go into the
    /// new set without changing the one being enumerated. The first remaining item restarts the
    /// entry and each later one is merged back into it. If nothing remains, the entry keeps its
    /// previous text and amount with an empty set.
    /// </summary>
    public void Reconsolidate(ConsolidatedItem<T> consolidatedItem, T withoutItem)
    {
        var items = consolidatedItem.Items;
        items.RemoveWhere(o => o.Id == withoutItem.Id);
        var count = 0;
        foreach (var item in items)
        {
            if (count == 0)
            {
                var group = GetIngredientGroup(item);
                consolidatedItem.Initialize(item, group);
            }
            else
            {
                Consolidate(item, consolidatedItem);
                consolidatedItem.Items.Add(item);
            }
            count++;
        }
    }

    IngredientGroup GetIngredientGroup(T item)
    {
        if (Groups.ContainsKey(item.Uid))
            return Groups[item.Uid];

        var groupInfo = Extract(item);
        Groups[item.Uid] = groupInfo;

        return groupInfo;
    }

    /// <summary>
    /// Checks whether the item fits the entry and, if it does, merges its amount and text into the
    /// entry; adding the item to Items is left to the caller. The amounts must be both null, or
    /// both set and accepted by Compare, and then the groups must match.
    /// </summary>
    bool Consolidate(T item, ConsolidatedItem<T> consolidatedItem)
    {
        var itemGroup = GetIngredientGroup(item);

        if(consolidatedItem.Amount != null && itemGroup.Amount == null)
            return false;
        if(consolidatedItem.Amount == null && itemGroup.Amount != null)
            return false;

        // Given the two checks above, reaching this block means both amounts are set.
        if(consolidatedItem.Amount != null || itemGroup.Amount != null)
        {
            if (!itemGroup.Amount.Compare(consolidatedItem.Amount))
                return false;
        }

        if (!itemGroup.Compare(consolidatedItem.Group))
            return false;

        if(consolidatedItem.Amount != null && itemGroup.Amount != null)
        {
            // Sums the item's amount into the entry's Amount in place; a false result from Add
            // rejects the merge.
            if (!consolidatedItem.Amount.Add(itemGroup.Amount))
                return false;

            // The inner amount stays part of the unit text only while both sides have inner
            // amounts that CompareInner accepts. Once it is turned off here, it stays off until
            // Initialize gives the entry a fresh Amount.
            if(consolidatedItem.Amount.Inner != null && itemGroup.Amount.Inner != null)
            {
                if (!consolidatedItem.Amount.Inner.CompareInner(itemGroup.Amount.Inner))
                    consolidatedItem.Amount.IncludeInnerInUnitText = false;
            }
            else
            {
                consolidatedItem.Amount.IncludeInnerInUnitText = false;
            }
        }

        // When the ingredient wording differs, the entry falls back to the group's short form;
        // differing instructions are dropped entirely.
        if (consolidatedItem.Ingredient != item.Ingredient)
        {
            consolidatedItem.Ingredient = itemGroup.IngredientShort;
        }

        if (item is Models.GroceryItem o && consolidatedItem.Instruction != o.Instruction)
        {
            consolidatedItem.Instruction = "";
        }

        // Quantity is regenerated from the summed amount so the displayed text matches it.
        if (consolidatedItem.Amount != null)
        {
            consolidatedItem.Quantity = consolidatedItem.Amount.Text;
        }

        return true;
    }
}
