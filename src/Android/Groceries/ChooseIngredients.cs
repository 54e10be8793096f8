/*
 * Builds the data and list for choosing which ingredients to add to groceries. The view model
 * gathers ingredient lines from recipes, pantry items and planned meals by id, turns them into
 * grocery items sorted by aisle order and then ingredient, and groups them into a sectioned
 * collection, marking groups already in the pantry when CheckPantry is on. The adapter takes that
 * collection and preselects every group not marked as in the pantry. PerformLoad must therefore
 * run before the adapter is built, because the adapter reads InPantry in its constructor.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Text;
using System;
using System.Collections.Generic;
using Paprika;
using Paprika.Android.Base;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Ingredients;

using Group = Paprika.Shared.Ingredients.ConsolidatedItem<Paprika.Shared.Models.GroceryItem>;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database;
using System.Linq;
using Paprika.Shared.Groceries;
using Paprika.Shared.Utils;
using Paprika.Android.Extensions;

namespace Paprika.Android.Groceries
{
    public class ChooseIngredientsViewModel : ViewModel
    { 
        public long[] RecipeIds { get; set; }
        public long[] PantryItemIds { get; set; }
        public long[] MealIds { get; set; }
        /// <summary>
        /// Starts as the last used grocery list. The `new` modifier hides an inherited member named
        /// List.
        /// </summary>
        new public GroceryList List { get; set; } = GroceryManager.Shared.GetLastUsedList();
        /// <summary>
        /// PerformLoad turns this off whenever PantryItemIds is non-null, even if the array is
        /// empty, so loads that come from the pantry skip the pantry check at the end.
        /// </summary>
        public bool CheckPantry { get; set; } = true;
        
        public FetchedGroceryItemCollection Collection { get; set; }
        /// <summary>
        /// Holds one entry per sorted grocery item for each group that contains it, so a group that
        /// merges two items appears twice.
        /// </summary>
        public List<Group> UnsortedItems { get; set; }
        
        protected override void PerformLoad()
        {
            // Each tuple pairs an ingredient line with its source recipe's display name. Pantry
            // items carry null as the source.
            var items = new List<(string, string)>();

            if (RecipeIds != null)
            {
                foreach (long id in RecipeIds)
                {
                    // Ids that match no record are skipped without error, here and in the pantry
                    // and meal loops.
                    var recipe = Repository.Recipes.FindById(id);
                                 
                    if (recipe != null)
                    {
                        var ingredients = recipe.GetScaledIngredientList();
                        
                        foreach (var ingredient in ingredients)
                        {
                            items.Add((ingredient, recipe.DisplayName));
                        }
                    }
                }
            }
            
            if (PantryItemIds != null)
            {
                foreach (long id in PantryItemIds)
                {
                    var item = Repository.PantryItems.FindById(id);
                    
                    if (item != null)
                    {
                        items.Add((item.Ingredient, null));
                    }
                }
                
                CheckPantry = false;
            }
            
            if (MealIds != null)
            {
                foreach (long id in MealIds)
                {
                    var meal = Repository.Meals.FindById(id);
                    
                    // Meals with no RecipeUid are ignored, as are meals whose recipe is not found
                    // by uid.
                    if (meal != null && meal.RecipeUid != null)
                    {
                        var recipe = Repository.Recipes.FindByUid(meal.RecipeUid);

                        if (recipe != null)
                        {
                            var ingredients = recipe.GetScaledIngredientList();
                            
                            foreach (var ingredient in ingredients)
                            {
                                items.Add((ingredient, recipe.DisplayName));
                            }
                        }
                    }
                }
            }

            var groceries = GroceryManager.Shared.CreateGroceryItems(items);
            // Sorts by aisle order first and then alphabetically. For example, items with
            // AisleOrderFlag 2 "eggs", 1 "milk" and 1 "butter" come out as butter, milk, eggs.
            groceries = groceries.OrderBy(o => o.AisleOrderFlag).ThenBy(o => o.Ingredient).ToList();

            var query = new GroceryItemQuery();
            // The query is new and empty. ProcessResults groups the in-memory grocery list passed
            // to it rather than anything read from storage.
            Collection = new FetchedGroceryItemCollection(query);
            Collection.ProcessResults(groceries);

            UnsortedItems = new List<Group>();
            
            // Walks every section object for each grocery. If "1 cup sugar" and "2 tbsp sugar"
            // merge into group G, both groceries find G, and UnsortedItems becomes [G, G].
            foreach (var grocery in groceries)
            {
                foreach (var info in Collection.Sections)
                {
                    foreach (object o in info.Objects)
                    {
                        // Every section object is treated as a Group here.
                        var group = o as Group;
                        
                        if (group.Items.Contains(grocery))
                        {
                            UnsortedItems.Add(group);
                        }
                    }
                }
            }
            
            if (CheckPantry)
            {
                foreach (var info in Collection.Sections)
                {
                    foreach (object o in info.Objects)
                    {
                        var group = o as Group;
                        // Stores the pantry lookup on each group, which the adapter's constructor
                        // then uses to choose the starting selection.
                        group.InPantry = PantryManager.Shared.CheckPantryForItem(group);
                    }
                }
            }
        }

        public override void Subscribe()
        {
        }
    }

    public class ChooseIngredientsAdapter : SectionedRecyclerAdapter
    {
        public ChooseIngredientsAdapter(FetchedGroceryItemCollection items) : base(items)
        {
            // The selection list has one slot per collection position. Positions that do not hold
            // a Group, such as section headers, stay false.
            selection = new List<bool>(new bool[collection.Count]);

            // Select all ingredients that are not already in the pantry
            for (int i = 0; i < collection.Count; i++)
            {
                var group = collection[i] as Group;

                if (group != null)
                {
                    selection[i] = !group.InPantry;
                }
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            
            // Rows of other types, such as section headers, are bound only by the base class.
            if (holder.ItemViewType == ITEM_TYPE)
            {
                var vh = holder as ChooseIngredientsViewHolder;
                var item = (ConsolidatedItem<GroceryItem>)collection[position];
                
                var text = GroceryStringBuilder.GenerateIngredientText(vh.ItemView.Context, item);
                
                vh.QuantityText.Text = item.Quantity;
                // Hides the quantity view when the group has no quantity text, so ingredients
                // without an amount show only their name.
                vh.QuantityText.SetVisible(vh.QuantityText.Text.Length > 0);
                vh.IngredientText.SetText(text, TextView.BufferType.Spannable);
                // The checkbox mirrors the adapter's selection state for this position and is
                // reset on every bind because view holders are reused.
                vh.Checkbox.Checked = IsSelected(position);
                vh.SetSelected(false);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == ITEM_TYPE)
            {
                return new ChooseIngredientsViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_choose_ingredient_cell, parent, false), Callback);
            }
            else
            {
                return base.OnCreateViewHolder(parent, viewType);
            }
        }
    }

    public class ChooseIngredientsViewHolder : RecyclerViewHolder
    {
        public TextView IngredientText { get; private set; }
        public TextView QuantityText { get; private set; }
        public CheckBox Checkbox { get; private set; }

        public ChooseIngredientsViewHolder(View view, Callback callback) : base(view, callback)
        {
            IngredientText = view.FindViewById<TextView>(Resource.Id.text_ingredient);
            QuantityText = view.FindViewById<TextView>(Resource.Id.text_quantity);
            Checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
        }
    }
}
