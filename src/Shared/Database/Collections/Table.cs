/*
 * Builds sectioned result lists for several entity kinds by overriding ProcessResults from a
 * shared fetched-collection base. Each ProcessResults rebuilds the id and uid lookups and the
 * section list, fills the sections, then calls PopulateObservableCollection. Grocery items are
 * grouped by aisle or recipe title and merged within each section into consolidated entries. A map
 * from item id to entry lets single-entity change messages be applied as a list of add, update,
 * remove and move steps that are replayed through UpdateSections. Meal, meal-day and menu
 * collections create fixed sections first and then place each fetched object by date, meal type or
 * day number.
 */
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Collections
{
    /// <summary>
    /// Shows grocery items as consolidated entries, so each section holds
    /// ConsolidatedItem&lt;GroceryItem&gt; objects rather than raw items.
    /// </summary>
    public class FetchedGroceryItemCollection : FetchedCollection<GroceryItem>
    {
        /// <summary>
        /// Passed to every Consolidator.Insert call; the constructor overwrites this default from
        /// the user setting.
        /// </summary>
        public bool ShouldConsolidate { get; set; } = true;
        
        /// <summary>
        /// Shared by the full rebuild and the incremental updates. It is reset at the start of each
        /// ProcessResults.
        /// </summary>
        private IngredientConsolidator<GroceryItem> Consolidator = new IngredientConsolidator<GroceryItem>();
        /// <summary>
        /// Maps a grocery item id to the consolidated entry that currently contains it. Only items
        /// with a positive id are recorded, and EntityUpdated depends on this map to find an item's
        /// entry.
        /// </summary>
        private Dictionary<long, ConsolidatedItem<GroceryItem>> Items = new Dictionary<long, ConsolidatedItem<GroceryItem>>();
        
        public FetchedGroceryItemCollection(Query query) : base(query)
        {
            // Captures the constructor's query and casts it on each call, so the query must be a
            // GroceryItemQuery. Raw items and consolidated entries are both handled because
            // sections hold entries while incoming items are raw.
            this.SectionNameCallback = o =>
            {
                string sectionTitle = null;
                
                if (((GroceryItemQuery) query).SortOrder == GrocerySortOrder.Aisle)
                {
                    if (o is GroceryItem gi)
                    {
                        sectionTitle = gi.AisleTitle;
                    }
                    else if (o is ConsolidatedItem<GroceryItem> ci)
                    {
                        sectionTitle = ci.AisleTitle;
                    }
                }
                else if (((GroceryItemQuery) query).SortOrder == GrocerySortOrder.Recipe)
                {
                    if (o is GroceryItem gi)
                    {
                        sectionTitle = gi.RecipeTitle;
                    }
                    else if (o is ConsolidatedItem<GroceryItem> ci)
                    {
                        sectionTitle = ci.RecipeTitle;
                    }
                }
                
                // Null titles, and every sort order other than aisle or recipe, give "", so those
                // objects share one unnamed section.
                return sectionTitle ?? "";
            };
            
            // Read once at construction; a later change to the setting reaches this collection
            // only if the property is set again.
            this.ShouldConsolidate = Settings.GroceryListConsolidation;
        }

        public override void ProcessResults(IEnumerable<GroceryItem> objects)
        {
            // Reset before rebuilding so the consolidator starts over for this result set.
            Consolidator.Reset();
            
            FetchedObjects = new Dictionary<long, GroceryItem>();
            FetchedSyncEntities = new Dictionary<string, GroceryItem>();
            Sections = new List<SectionInfo>();

            SectionInfo currentSection = null;
            
            foreach (var obj in objects)
            {
                if (obj.Id > 0)
                {
                    FetchedObjects[obj.Id] = obj;
                }
                
                if (obj.Uid != null)
                {
                    FetchedSyncEntities[obj.Uid] = obj;
                }
                
                var sectionName = SectionNameCallback(obj);
                
                // A section is opened only when the name differs from the previous object's, so
                // results must arrive already ordered by section. For titles arriving as A, A, B,
                // A, three sections are made, two of them named A.
                if (currentSection == null || currentSection.Name != sectionName)
                {
                    currentSection = new SectionInfo(sectionName);
                    
                    this.Sections.Add(currentSection);
                }
                
                // What if the new object should belong to an existing consolidated object?
                var consolidatedItems = currentSection.Objects.Cast<ConsolidatedItem<GroceryItem>>().ToList();
                // Only the current section's entries are candidates for merging, so the same
                // ingredient under two aisles stays as two entries. When Insert does not merge, it
                // returns a new entry that must be appended.
                var cons = Consolidator.Insert(obj, consolidatedItems, this.ShouldConsolidate);
                
                if (cons.wasConsolidated == false)
                {
                    currentSection.Objects.Add(cons.consolidatedItem);
                }

                // Items without a positive id get no map entry, so later change messages for them
                // are ignored.
                if (obj.Id > 0)
                {
                    Items[obj.Id] = cons.consolidatedItem;
                }
            }

            PopulateObservableCollection();
        }

        protected override void EntityUpdated(EntityUpdated message)
        {
            // FindSection, RemoveItem and the additions below act on these copies; the visible
            // sections change only when the update list is replayed at the end.
            var copiedSections = Sections.Select(o => o.Copy()).ToList();
            
            var groceryItem = (GroceryItem) message.Entity;
            var action = message.Type;
            var updates = new List<(Action Action, object? OldObject, object? NewObject)>();
            
            // An Update is reclassified by membership: an item that stops matching the query
            // becomes a Remove, one that starts matching becomes a New, and only one that still
            // matches is re-consolidated in place.
            if (action == ChangeType.Update)
            {
                // With no query, every item counts as matching.
                var objectMatches = this.Query?.Evaluate(groceryItem) ?? true;
                var objectAlreadyExists = ObjectAlreadyExists(groceryItem);
                
                if (objectAlreadyExists && !objectMatches)
                {
                    action = ChangeType.Remove;
                }
                else if (!objectAlreadyExists && objectMatches)
                {
                    action = ChangeType.New;
                }
                else if (objectAlreadyExists && objectMatches)
                {
                    // Update the quantities of the consolidated item
                    if (Items.Get(groceryItem.Id) is not {} consolidated)
                    {
                        // No recorded entry (for example an item that had no positive id) means
                        // nothing is changed.
                        return;
                    }
                    
                    // Swaps the stale instance for the updated one, matched by id, so the entry
                    // holds the item's current data.
                    consolidated.Items.RemoveWhere(o => o.Id == groceryItem.Id);
                    consolidated.Items.Add(groceryItem);
                    
                    // Called before the item is inserted again below.
                    Consolidator.Reset(groceryItem);
                    
                    // Is this in consolidated list?
                    if (consolidated.Items.Count == 1)
                    {
                        // This is the only item, we should re-consolidate this into another list or update its data
                        var currentSection = FindSection(groceryItem, copiedSections);
                        
                        // What if the new object should belong to an existing consolidated object?
                        var consolidatedItems = currentSection.Objects.Cast<ConsolidatedItem<GroceryItem>>().ToList();
                        // The item's own entry is passed as an exclusion set so Insert cannot
                        // merge the item back into it.
                        var cons = Consolidator.Insert(groceryItem, consolidatedItems, this.ShouldConsolidate, new HashSet<ConsolidatedItem<GroceryItem>> { consolidated });
                        
                        // Merged into another entry: that entry is updated, the now-empty old
                        // entry is removed, and the map is repointed. The steps are listed in that
                        // order so the target refreshes before the old row disappears.
                        if (cons.wasConsolidated)
                        {
                            updates.Add((Action.Update, cons.consolidatedItem, cons.consolidatedItem));
                            updates.Add((Action.Remove, consolidated, null));
                            
                            RemoveItem(consolidated, copiedSections);
                            
                            Items[groceryItem.Id] = cons.consolidatedItem;
                        }
                        else if (ObjectHasMoved(consolidated, consolidated))
                        {
                            updates.Add((Action.Move, consolidated, consolidated));
                            
                            // The entry is taken out of whichever copied section held it and
                            // appended to the section its new title maps to.
                            RemoveItem(consolidated, copiedSections);
                            
                            currentSection.Objects.Add(consolidated);
                        }
                        else
                        {
                            updates.Add((Action.Update, consolidated, consolidated));
                        }
                        
                        // The surviving entry takes its data from the result Insert returned.
                        consolidated.Update(cons.consolidatedItem);
                    }
                    else
                    {
                        // In a multi-item entry the item is taken out of its old entry first, then
                        // inserted wherever it now belongs.
                        Consolidator.Reconsolidate(consolidated, groceryItem);
                        
                        // We need to add another consolidated entry
                        var currentSection = FindSection(groceryItem, copiedSections);
                        
                        // What if the new object should belong to an existing consolidated object?
                        var consolidatedItems = currentSection.Objects.Cast<ConsolidatedItem<GroceryItem>>().ToList();
                        var cons = Consolidator.Insert(groceryItem, consolidatedItems, this.ShouldConsolidate);
                        
                        if (cons.wasConsolidated)
                        {
                            // Landing back in the same entry needs only one update step; another
                            // entry gets an update step of its own.
                            if (ReferenceEquals(consolidated, cons.consolidatedItem))
                            {
                                updates.Add((Action.Update, consolidated, consolidated));
                            }
                            else
                            {
                                updates.Add((Action.Update, consolidated, consolidated));
                                updates.Add((Action.Update, cons.consolidatedItem, cons.consolidatedItem));
                            }
                        }
                        else
                        {
                            // No entry took the item, so the old entry is updated for losing it
                            // and a new entry is added to the copied section.
                            updates.Add((Action.Update, consolidated, consolidated));
                            updates.Add((Action.Add, cons.consolidatedItem, cons.consolidatedItem));

                            currentSection.Objects.Add(cons.consolidatedItem);
                        }
                        
                        Items[groceryItem.Id] = cons.consolidatedItem;
                    }
                }
            }
            
            if (action == ChangeType.Remove)
            {
                // Also reached by Update messages reclassified above.
                if (Items.Get(groceryItem.Id) is not {} realItem)
                {
                    return;
                }
                
                // A sole member removes the whole entry. Otherwise the item is taken out and the
                // remaining entry is refreshed.
                if (realItem.Items.Count == 1)
                {
                    updates.Add((Action.Remove, realItem, null));
                }
                else
                {
                    Consolidator.Reconsolidate(realItem, groceryItem);
                    updates.Add((Action.Update, realItem, realItem));
                }

                // All three lookups drop the item so later messages no longer find it.
                Items.Remove(groceryItem.Id);
                FetchedObjects.Remove(groceryItem.Id);
                FetchedSyncEntities.Remove(groceryItem.Uid);
            }

            if (action == ChangeType.New)
            {
                // With a null query the expression is null, falls back to false and does not
                // return, so the item is added. A query that rejects the item ends processing
                // here.
                if (!this.Query?.Evaluate(groceryItem) ?? false)
                {
                    return;
                }
                
                var currentSection = FindSection(groceryItem, copiedSections);
                var consolidatedItems = currentSection.Objects.Cast<ConsolidatedItem<GroceryItem>>().ToList();
                var cons = Consolidator.Insert(groceryItem, consolidatedItems, this.ShouldConsolidate);
                
                if (cons.wasConsolidated)
                {
                    updates.Add((Action.Update, cons.consolidatedItem, cons.consolidatedItem));
                }
                else
                {
                    updates.Add((Action.Add, null, cons.consolidatedItem));
                }
                
                Items[groceryItem.Id] = cons.consolidatedItem;
                FetchedObjects[groceryItem.Id] = groceryItem;
                FetchedSyncEntities[groceryItem.Uid] = groceryItem;
            }
            
            // The flag is raised only while the collected steps are replayed in order through
            // UpdateSections.
            IsUpdating = true;
            foreach (var item in updates)
            {
                UpdateSections(item.Action, item.OldObject, item.NewObject);
            }
            IsUpdating = false;
        }

        /// <summary>
        /// Looks up the first section with the item's name in the given list, and appends a new
        /// empty section when none exists. With duplicate names, the first one wins.
        /// </summary>
        SectionInfo FindSection(GroceryItem groceryItem, List<SectionInfo> sections)
        {
            string sectionName = this.SectionNameCallback(groceryItem);
            var currentSection = sections.FirstOrDefault(o => o.Name == sectionName);
                    
            if (currentSection == null)
            {
                currentSection = new SectionInfo(sectionName);
                
                sections.Add(currentSection);
            }

            return currentSection;
        }

        /// <summary>
        /// Removes the entry from the first section that contains it and stops, since an entry is
        /// expected in one section only.
        /// </summary>
        void RemoveItem(ConsolidatedItem<GroceryItem> consolidatedItem, List<SectionInfo> sections)
        {
            foreach (var section in sections)
            {
                if (section.Objects.Contains(consolidatedItem))
                {
                    section.Objects.Remove(consolidatedItem);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Flattens all sections in order. The typed foreach casts every object, so sections must
        /// contain only consolidated entries.
        /// </summary>
        public List<ConsolidatedItem<GroceryItem>> GetConsolidatedItems()
        {
            var list = new List<ConsolidatedItem<GroceryItem>>();
            
            foreach (var section in this.Sections)
            {
                foreach (ConsolidatedItem<GroceryItem> item in section.Objects)
                {
                    list.Add(item);
                }
            }

            return list;
        }
        
        /// <summary>
        /// Looks the item up by id; items never recorded in the map yield no entry.
        /// </summary>
        public ConsolidatedItem<GroceryItem>? GetConsolidatedItem(GroceryItem item)
        {
            return this.Items.Get(item.Id);
        }
    }
    
    /// <summary>
    /// Groups meals into one section per entry of Dates, which must be set before ProcessResults
    /// runs.
    /// </summary>
    public class FetchedMealCollection : FetchedCollection<Meal>
    {
        public List<System.DateTime> Dates { get; set; }
        
        public FetchedMealCollection(Query query) : base(query)
        {
            this.HasPermanentSections = true;
        }
        
        public override void ProcessResults(IEnumerable<Meal> meals)
        {
            FetchedObjects = new Dictionary<long, Meal>();
            FetchedSyncEntities = new Dictionary<string, Meal>();
            Sections = new List<SectionInfo>();
            
            // Keyed by the Dates values themselves, so those values must be at the start of a day
            // for meals to match.
            var sectionsMap = new Dictionary<System.DateTime, SectionInfo>();
            foreach (var date in this.Dates)
            {
                // The section title is the short date string in the current culture.
                var section = new MealSectionInfo(date.ToShortDateString(), date);
                
                Sections.Add(section);
                
                sectionsMap[date] = section;
            }
            
            foreach (var meal in meals)
            {
                // Each meal must have a date. It is truncated to the start of its day to match a
                // key; for example, a meal at 18:30 on a listed day lands in that day's section.
                var date = meal.Date.Value.StartOfDay();
                var section = sectionsMap.Get(date);

                // Meals outside the listed dates are still indexed by id and uid but appear in no
                // section.
                if (section != null)
                {
                    section.Objects.Add(meal);
                }
                
                FetchedObjects[meal.Id] = meal;
                FetchedSyncEntities[meal.Uid] = meal;
            }

            PopulateObservableCollection();
        }
    }
    
    /// <summary>
    /// A section that also keeps the date it stands for alongside its display title.
    /// </summary>
    public class MealSectionInfo : SectionInfo
    {
        public System.DateTime Date { get; set; }
        
        public MealSectionInfo(string name, System.DateTime date) : base(name)
        {
            Date = date;
        }
    }

    /// <summary>
    /// Groups meals into one section per meal type, in the order the repository returns the types.
    /// </summary>
    public class FetchedMealDayCollection : FetchedCollection<Meal>
    {
        public List<MealType> Types { get; set; }
        
        public FetchedMealDayCollection(Query query) : base(query)
        {
            this.HasPermanentSections = true;
        }
        
        public override void ProcessResults(IEnumerable<Meal> meals)
        {
            FetchedObjects = new Dictionary<long, Meal>();
            FetchedSyncEntities = new Dictionary<string, Meal>();
            Sections = new List<SectionInfo>();
            
            // Meal types are fetched again on each rebuild so sections follow the current list.
            this.Types = Repository.MealTypes.FetchMealTypes();
            
            var sectionsMap = new Dictionary<long, SectionInfo>();
            foreach (var type in this.Types)
            {
                var section = new SectionInfo(type.DisplayName);
                
                Sections.Add(section);
                
                sectionsMap[type.Id] = section;
            }
            
            foreach (var meal in meals)
            {
                // A meal whose type id matches no fetched type is indexed but appears in no
                // section.
                var type = Meals.MealManager.Shared.GetType(meal);
                var section = sectionsMap.Get(type.Id);

                if (section != null)
                {
                    section.Objects.Add(meal);
                }
                
                FetchedObjects[meal.Id] = meal;
                FetchedSyncEntities[meal.Uid] = meal;
            }

            PopulateObservableCollection();
        }
    }
    
    /// <summary>
    /// Groups menu items by day number; Menu must be set before ProcessResults runs.
    /// </summary>
    public class FetchedMenuItemCollection : FetchedCollection<MenuItem>
    {
        public Menu Menu { get; set; }
        
        public FetchedMenuItemCollection(Query query) : base(query)
        {
            this.HasPermanentSections = true;
        }
        
        public override void ProcessResults(IEnumerable<MenuItem> items)
        {
            FetchedObjects = new Dictionary<long, MenuItem>();
            FetchedSyncEntities = new Dictionary<string, MenuItem>();
            Sections = new List<SectionInfo>();
            
            var days = this.Menu.Days;
            var sectionsMap = new Dictionary<long, SectionInfo>();
            
            // Days are numbered from 1. With Days = 3, sections for days 1 to 3 are keyed 1, 2 and
            // 3, and an item with Day 0 or 4 is indexed but not shown.
            for (int i = 0; i < days; i++)
            {
                var section = new SectionInfo(string.Format(Paprika.Shared.Utils.Localized.MenuDayNumber, i + 1));
                
                Sections.Add(section);
                
                sectionsMap[i + 1] = section;
            }
            
            foreach (var item in items)
            {
                var section = sectionsMap.Get(item.Day);

                if (section != null)
                {
                    section.Objects.Add(item);
                }
                
                FetchedObjects[item.Id] = item;
                FetchedSyncEntities[item.Uid] = item;
            }

            PopulateObservableCollection();
        }
    }
    
    public class FetchedRecipeCollection : FetchedCollection<Recipe>
    {
        public FetchedRecipeCollection(Query query) : base(query)
        {
        }
        
        public bool UseGridProperties { get; set; }

        /// <summary>
        /// Replaces each incoming recipe with a new Recipe marked partial that carries only the
        /// fields copied here, before handing it to the base. The old object is passed on
        /// unchanged. The new object must be a Recipe, since it is cast directly.
        /// </summary>
        protected override void UpdateSections(Action action, object? oldObject, object newObject)
        {
            var updatedRecipe = (Recipe) newObject;
            var recipe = new Recipe();
            recipe.Id = updatedRecipe.Id;
            recipe.Uid = updatedRecipe.Uid;
            recipe.Name = updatedRecipe.Name;
            recipe.Rating = updatedRecipe.Rating;
            recipe.Source = updatedRecipe.Source;
            recipe.Photo = updatedRecipe.Photo;
            recipe.Created = updatedRecipe.Created;
            recipe.IsSynced = updatedRecipe.IsSynced;
            recipe.InTrash = updatedRecipe.InTrash;
            recipe.IsPartial = true;
 
            // The time, difficulty and servings fields are copied only when UseGridProperties is
            // set.
            if (UseGridProperties)
            {
                recipe.PrepTime = updatedRecipe.PrepTime;
                recipe.CookTime = updatedRecipe.CookTime;
                recipe.TotalTime = updatedRecipe.TotalTime;
                recipe.Difficulty = updatedRecipe.Difficulty;
                recipe.Servings = updatedRecipe.Servings;
                recipe.Source = updatedRecipe.Source;   
            }

            base.UpdateSections(action, oldObject, recipe);
        }
    } 
}
