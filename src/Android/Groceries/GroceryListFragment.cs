/*
 * Shows one grocery list as a sectioned, selectable RecyclerView, with an entry field for adding
 * items and toolbar controls for sorting, filtering, searching and switching lists. OnViewCreated
 * builds the view model and restores the saved sort and purchased filter into vm.Query. Each
 * control that changes the query then calls Fetch, and FetchComplete swaps in a new adapter built
 * from vm.Collection. Dialogs report back to this fragment through SetTargetFragment and the
 * callback interfaces it implements. Bulk clear, pantry, move and delete work runs on Task.Run
 * through GroceryManager and PantryManager, while single-item adds run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Dialogs;
using Paprika.Android.Utils;
using Paprika.Shared.Utils;
using Paprika.Shared.Models;
using Paprika.Shared.Messages;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Groceries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Ingredients;
using System.Threading.Tasks;
using SearchView = Android.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Html = Paprika.Shared.Utils.Html;
using Messenger = Paprika.Shared.Utils.Messenger;

namespace Paprika.Android.Groceries
{
    using Settings = Paprika.Shared.Utils.Settings;
    /// <summary>
    /// Implements the callback interfaces of the list picker, the filters dialog, the choose-list
    /// dialog and the row view holder, so each of those can call back into this fragment.
    /// </summary>
    class GroceryListFragment : FetchedRecyclerFragment<GroceryListAdapter, GroceryListViewModel>,
                                GroceryListsFragment.Callback, IMenuItemOnActionExpandListener,
                                GroceryItemViewHolder.Callback, ChooseListFragment.Callback,
                                GroceryListFiltersFragment.Callback
    {
        public GroceryListFragment()
        {

        }

        /// <summary>
        /// Created only in single-pane mode. In dual pane it stays null, and UpdateTitle writes to
        /// the toolbar title instead.
        /// </summary>
        Button TitleButton;
        Button SortButton;
        Button FiltersButton;
        AutoCompleteTextView AddText;
        SearchView SearchView;
        IMenuItem SearchItem;

        /// <summary>
        /// Request codes passed to SetTargetFragment, so AlertAcknowledged can tell which
        /// confirmation dialog answered.
        /// </summary>
        static int CONFIRM_CLEAR = 1;
        static int CONFIRM_PANTRY = 2;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_grocerylist, container, false);
        }

        /// <summary>
        /// Order matters here: SetupViewModel must run before vm.Query is touched, and the query
        /// must be restored from Settings before the buttons are labelled from it.
        /// RestoreSearchView needs SearchView already assigned. The messenger subscription is
        /// matched by the unsubscribe in OnDestroyView.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
			base.OnViewCreated(view, savedInstanceState);

            SortButton = view.FindViewById<Button>(Resource.Id.sort);
            SortButton.Click += SortClicked;

            FiltersButton = view.FindViewById<Button>(Resource.Id.filters);
            FiltersButton.Click += FiltersClicked;

            // In single-pane mode the list name sits on a toolbar button that opens the list
            // picker.
            if (!IsDualPane)
            {
                SetNavigationMode(NavigationMode.Menu);

                TitleButton = (Button)LayoutInflater.Inflate(Resource.Layout.button_list, null);
                TitleButton.Click += TitleClicked;
                toolbar.AddView(TitleButton);
            }
            
            toolbar.InflateMenu(Resource.Menu.menu_grocerylist);
            actionbar.InflateMenu(Resource.Menu.action_done);

            emptyTitle.SetText(Resource.String.recipes_empty_title);
			emptyDescription.SetText(Resource.String.recipes_empty_desc);

            AddText = view.FindViewById<AutoCompleteTextView>(Resource.Id.add_text);
			AddText.EditorAction += OnEditorAction;
			AddText.Adapter = new GroceryAutocompleteAdapter();

            SetupViewModel();

            // The settings store plain ints. SortChanged and PurchasedChanged write the same ints
            // back, so the casts round-trip.
            vm.Query.Purchased = (GroceryListPurchasedFilter)Settings.GroceryListPurchasedFilter;
            vm.Query.SortOrder = (GrocerySortOrder)Settings.GrocerySortOrder;

            UpdateTitle();
            UpdateSortButton();
            UpdateFiltersButton();

            SearchItem = toolbar.Menu.FindItem(Resource.Id.search);
            SearchItem.SetOnActionExpandListener(this);
            SearchView = SearchItem.ActionView.FindViewById<SearchView>(Resource.Id.searchview);
            SearchView.QueryTextChange += SearchTextChanged;
            SearchView.Close += SearchViewClosed;
            RestoreSearchView();

            // Keyed on typeof(GroceryList), so EntityUpdated only sees list changes and can move
            // away from a list that was deleted.
            Messenger.Shared.Subscribe<EntityUpdated>(EntityUpdated, typeof(GroceryList));
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Messenger.Shared.Unsubscribe<EntityUpdated>(EntityUpdated, typeof(GroceryList));
        }

        void FiltersClicked(object sender, EventArgs e)
        {
            // Passes the current filter state so the dialog can show it. Setting the target
            // fragment lets the dialog call back into this fragment.
            var dialog = new GroceryListFiltersFragment(vm.Query.Purchased, vm.Query.Recipe, vm.Query.RecipeName);
            dialog.SetTargetFragment(this, 0);
            dialog.Show(FragmentManager, "grocery_list_filters");
        }

        void SortClicked(object sender, EventArgs e)
        {
            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Localized.SortBy)
                .SetSingleChoiceItems(GrocerySortOrders.Titles, (int)vm.Query.SortOrder, SortChanged);
            builder.Create().Show();
        }

        private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Fires on the IME Done action, or on release of a hardware Enter key. e.Event is null
            // for IME actions, hence the null check. Only key-up counts, so one Enter press adds
            // one item.
            if(e.ActionId == global::Android.Views.InputMethods.ImeAction.Done || (e.Event != null && e.Event.Action == KeyEventActions.Up && e.Event.KeyCode == Keycode.Enter))
			{
                // With empty text nothing is saved and the keyboard is simply hidden.
                if(AddText.Text.Length > 0)
				{
                    SaveGroceryListItem();
                    ResetEntryField();
                }
                else
				{
					this.HideSoftKeyboard();
				}
            }
        }

        /// <summary>
        /// The raw text becomes the item name, while IngredientExtractor splits it into quantity,
        /// ingredient and instruction. The aisle is looked up from that parsed group. The item is
        /// saved to the current list with the next order flag and announced as an added
        /// GroceryItem. The ingredient-to-aisle pairing is then stored through SaveIngredient.
        /// </summary>
        private void SaveGroceryListItem()
		{
            var text = AddText.Text;
            var group = IngredientExtractor.Shared.Extract(text, true);
            var aisle = GroceryManager.Shared.FindAisle(group);
            var item = new GroceryItem();
            item.Name = text;
            item.Quantity = group.Quantity;
            item.Ingredient = group.Ingredient;
            item.Instruction = group.Instruction;
            item.AisleUid = aisle.Uid;
            item.AisleName = aisle.Name;
            item.ListUid = vm.Query.List.Uid;
            item.OrderFlag = Repository.GroceryItems.NextOrderFlag(vm.Query.List.Uid);

            Repository.GroceryItems.Save(item);

            Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Add, true), typeof(GroceryItem));

            GroceryManager.Shared.SaveIngredient(item.Ingredient, aisle);
		}

		void ResetEntryField()
		{
			// Runs only after SaveGroceryListItem, which reads AddText.Text, so clearing first
			// would save an empty name.
			AddText.Text = "";
		}

        void TitleClicked(object sender, EventArgs e)
        {
            var dialog = new GroceryListsFragment();
            dialog.SetTargetFragment(this, 0);
            dialog.Show(FragmentManager, "grocery_lists");
        }

        /// <summary>
        /// Changes the list, retitles, refetches and persists the list uid as the last viewed list.
        /// EntityUpdated also calls this when the shown list is removed.
        /// </summary>
        public void GroceryListSelected(GroceryList list)
        {
            vm.Query.List = list;
            UpdateTitle();
            Fetch();

            Settings.LastViewedGroceryList = list.Uid;
        }

        /// <summary>
        /// Collapsing the search action ends the search and clears its text. Returning true lets
        /// the collapse proceed.
        /// </summary>
        public bool OnMenuItemActionCollapse(IMenuItem item)
        {
            CancelSearch();
            this.HideSoftKeyboard();
            return true;
        }

        public bool OnMenuItemActionExpand(IMenuItem item)
        {
            return true;
        }

        /// <summary>
        /// A fresh adapter is built on every fetch from the new vm.Collection. Its Callback is this
        /// fragment, which OnCreateViewHolder later casts to GroceryItemViewHolder.Callback.
        /// </summary>
        protected override void FetchComplete()
        {
            base.FetchComplete();

            adapter = new GroceryListAdapter(vm.Collection);
            adapter.AllowSelection = true;
            adapter.Callback = this;
            recyclerView.SetAdapter(adapter);
        }

        /// <summary>
        /// In editing mode taps go to the base class for selection handling. Otherwise a tapped
        /// ConsolidatedItem opens its edit dialog, and any other row type is ignored.
        /// </summary>
        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            if(adapter.IsEditing)
			{
                base.ItemClicked(position, vh);
                return;
			}

            if (vm.Collection[position] is ConsolidatedItem<GroceryItem> item)
            {
                var dialog = new EditGroceryItemFragment(item);
                dialog.Show(FragmentManager, "edit_grocery_item");
            }
        }

        /// <summary>
        /// Called from the checkbox CheckedChange, which also fires when OnBindViewHolder sets
        /// Checked programmatically. The bounds check covers a LayoutPosition of -1 or a stale one.
        /// The equality test skips writing Purchased when the box only mirrors the stored value.
        /// </summary>
        public void ItemChecked(int position, RecyclerView.ViewHolder viewHolder)
        {
            var holder = (GroceryItemViewHolder)viewHolder;

            if(position >= 0 && position < vm.Collection.Count)
			{
                if(vm.Collection[position] is ConsolidatedItem<GroceryItem> item)
				{
                    if(item.Purchased != holder.Checkbox.Checked)
					{
                        item.Purchased = holder.Checkbox.Checked;
					}
				}
			}
        }
        
        protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // The base class handles its menu items first, then the ids handled here.
            base.MenuItemClicked(sender, e);

            switch (e.Item.ItemId)
            {
                case Resource.Id.clear:
                    ClearClicked();
                    return;
                case Resource.Id.pantry:
                    PantryClicked();
                    return;
                case Resource.Id.print:
                    PrintClicked();
                    return;
                case Resource.Id.email:
                    EmailClicked();
                    return;
                case Resource.Id.search:
                    SearchClicked();
                    return;
            }
        }

        protected override void ActionItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            base.ActionItemClicked(sender, e);

            switch (e.Item.ItemId)
            {
                case Resource.Id.action_move:
                    MoveSelectedToListClicked();
                    return;
                case Resource.Id.action_pantry:
                    MoveSelectedToPantryClicked();
                    return;
            }
        }

        /// <summary>
        /// A Positive button means all items. Any other button sets all to false. The list is read
        /// from vm.Query inside the task, when it runs.
        /// </summary>
        public override void AlertAcknowledged(int requestCode, DialogButtonType button)
        {
            base.AlertAcknowledged(requestCode, button);

            if (requestCode == CONFIRM_CLEAR)
            {
                var all = button == DialogButtonType.Positive ? true : false;
                Task.Run(() =>
                {
                    GroceryManager.Shared.ClearGroceryList(vm.Query.List, all);
                });
                return;
            }

            if (requestCode == CONFIRM_PANTRY)
            {
                var all = button == DialogButtonType.Positive ? true : false;
                Task.Run(() =>
                {
                    PantryManager.Shared.MoveToPantry(vm.Query.List, all);
                });
            }
        }

        private void ClearClicked()
        {
            // CONFIRM_CLEAR as the request code routes the answer to the first branch of
            // AlertAcknowledged.
            var dialog = new AlertFragment(Localized.ClearGroceryList, Localized.ConfirmClearGroceryList, Localized.ClearAllItems, null, Localized.ClearPurchased);
            dialog.SetTargetFragment(this, CONFIRM_CLEAR);
            dialog.Show(FragmentManager, "alert");
        }

        private void PantryClicked()
		{
            // CONFIRM_PANTRY routes the answer to the pantry branch of AlertAcknowledged.
            var dialog = new AlertFragment(Localized.MoveToPantry, null, Localized.MoveAllItems, null, Localized.MovePurchased);
            dialog.SetTargetFragment(this, CONFIRM_PANTRY);
            dialog.Show(FragmentManager, "alert");
		}

        private void MoveSelectedToPantryClicked()
        {
            // The selection is copied with ToList before the task starts, and the action bar is
            // hidden without waiting for the move to finish.
            var items = adapter.SelectedItems.OfType<ConsolidatedItem<GroceryItem>>().ToList();
            Task.Run(() =>
            {
                PantryManager.Shared.MoveToPantry(items);
            });
            HideActionBar();
        }

        private void MoveSelectedToListClicked()
        {
            // The current list is passed in; the chosen list comes back through ListChosen.
            var dialog = new ChooseListFragment(vm.Query.List);
            dialog.SetTargetFragment(this, 0);
            dialog.Show(FragmentManager, "choose_list");
        }

        public void ListChosen(GroceryList list)
        {
            // Snapshots the selected consolidated items before handing them to the background
            // task.
            var items = adapter.SelectedItems.OfType<ConsolidatedItem<GroceryItem>>().ToList();

            // Move them
            if (list != vm.Query.List)
            {
                Task.Run(() =>
                {
                    GroceryManager.Shared.MoveItemsToList(items, list);
                });
            }

            HideActionBar();
        }

        private void PrintClicked()
        {
            // Only a loaded collection is rendered, since Sections is read directly. Print and
            // email use the same HTML generator, differing only in the boolean passed.
            if (vm.IsLoaded)
            {
                var listName = vm.Query.List.DisplayName;
                var html = Html.GroceryHtml(vm.Collection.Sections, listName, false);

                Printer.Shared.PrintHtml(Context, html, listName);
            }
        }

        private void EmailClicked()
        {
            if (vm.IsLoaded)
            {
                var listName = vm.Query.List.DisplayName;
                var html = Html.GroceryHtml(vm.Collection.Sections, listName, true);

                Utils.Mail.Send(Context, listName, html, null, null, null);
            }
        }
        
        void SortChanged(object sender, DialogClickEventArgs e)
        {
            // e.Which indexes GrocerySortOrders.All. The choice is stored as an int so
            // OnViewCreated can restore it.
            vm.Query.SortOrder = GrocerySortOrders.All[e.Which];
            Settings.GrocerySortOrder = (int)vm.Query.SortOrder;
            UpdateSortButton();
            Fetch();
            (sender as AlertDialog)?.Dismiss();
        }

        public void PurchasedClicked()
        {
            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Localized.Show);
            // Same index convention as sorting: the enum value is the row index in
            // GroceryListPurchasedFilters.Titles.
            builder.SetSingleChoiceItems(GroceryListPurchasedFilters.Titles, (int)vm.Query.Purchased, PurchasedChanged);
            builder.Create().Show();
        }

        void PurchasedChanged(object sender, DialogClickEventArgs e)
        {
            // Persisted like the sort order. The filters label is refreshed before the refetch.
            vm.Query.Purchased = GroceryListPurchasedFilters.All[e.Which];
            Settings.GroceryListPurchasedFilter = (int)vm.Query.Purchased;
            UpdateFiltersButton();
            Fetch();
            (sender as AlertDialog)?.Dismiss();
        }

        /// <summary>
        /// Reloads the recipe names for this list into vm.RecipeNames, which RecipeChanged then
        /// indexes. The choice rows are the fixed filter titles followed by the names. Index 0 is
        /// the entire list, 1 is my items, and recipe n sits at n + 2. For example, with names
        /// ["Chili", "Soup"] and "Soup" selected, IndexOf gives 1 and the checked row is 3.
        /// </summary>
        public void RecipeClicked()
        {
            vm.RecipeNames = Repository.GroceryItems.FetchRecipeNames(vm.Query.List).ToList();

            var items = new List<string>(GroceryListRecipeFilters.Titles);
            items.AddRange(vm.RecipeNames);

            var idx = 0;

            if (vm.Query.Recipe == GroceryListRecipeFilter.EntireGroceryList) 
            {
                idx = 0;
            }
            else if (vm.Query.Recipe == GroceryListRecipeFilter.MyItems)
			{
                idx = 1;
            }
            else
            {
                idx = vm.RecipeNames.IndexOf(vm.Query.RecipeName) + 2;
            }

            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Localized.Recipe);
            builder.SetSingleChoiceItems(items.ToArray(), idx, RecipeChanged);
            builder.Create().Show();
        }

        /// <summary>
        /// Inverse of the mapping in RecipeClicked: picking row 3 with names ["Chili", "Soup"]
        /// selects RecipeNames[1], "Soup". Unlike sort and purchased, the recipe filter is not
        /// written to Settings.
        /// </summary>
        void RecipeChanged(object sender, DialogClickEventArgs e)
        {
			if (e.Which == 0) 
            {
				vm.Query.Recipe = GroceryListRecipeFilter.EntireGroceryList;
			}
			else if (e.Which == 1)
			{
				vm.Query.Recipe = GroceryListRecipeFilter.MyItems;
			}
			else
			{
				vm.Query.Recipe = GroceryListRecipeFilter.Recipe;
                vm.Query.RecipeName = vm.RecipeNames[e.Which - 2];
            }
              
            UpdateFiltersButton();
            Fetch();
            (sender as AlertDialog)?.Dismiss();
        }

        protected void SearchClicked()
        {
            // Marks the query as searching, then expands the SearchView by clearing Iconified.
            vm.Query.IsSearching = true;
            SearchView.Iconified = false;
        }

        /// <summary>
        /// Puts saved search text back into a re-created SearchView. Passing false sets the text
        /// without submitting it.
        /// </summary>
        protected void RestoreSearchView()
        {
            if (vm.Query.IsSearching)
            {
                SearchView.SetQuery(vm.Query.SearchText, false);
            }
        }

        /// <summary>
        /// Clearing the SearchView text raises QueryTextChange, so SearchTextChanged resets
        /// SearchText and refetches. When the text is already empty there is nothing to clear.
        /// </summary>
        protected void CancelSearch()
        {
            vm.Query.IsSearching = false;

            if (!string.IsNullOrEmpty(vm.Query.SearchText))
            {
                SearchView.SetQuery("", false);
            }
        }

        protected void SearchViewClosed(object sender, SearchView.CloseEventArgs e)
        {
            // Collapsing the action view leads to OnMenuItemActionCollapse, which cancels the
            // search.
            SearchItem.CollapseActionView();
        }

        protected void SearchTextChanged(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Refetches only when the text actually differs. Non-empty text turns searching on,
            // but empty text does not turn it off; that is left to CancelSearch.
            if(vm.Query.SearchText != e.NewText)
			{
                if (e.NewText.Length > 0)
                {
                    vm.Query.IsSearching = true;
                }
                vm.Query.SearchText = e.NewText;
                Fetch();
            }
        }

        void EntityUpdated(EntityUpdated message)
        {
			// Only the list currently shown matters, matched by Id. Removal, or a status of
			// "deleted", switches to the default list.
			if (message.Entity is GroceryList list)
			{
				if (list.Id == vm.Query.List.Id)
				{
					if (message.Type == ChangeType.Remove || list.Status == "deleted")
					{
						var defaultList = GroceryManager.Shared.GetDefaultList();
						GroceryListSelected(defaultList);
					}
				}
			}
        }

        /// <summary>
        /// Each selected row is a ConsolidatedItem that may group several GroceryItems. Each
        /// underlying item is deleted and announced separately on a background task.
        /// </summary>
        public override void DeleteSelectedItems()
        {
            var objects = adapter.SelectedItems;

            Task.Run(() =>
            {
                // Process each consolidated item
                foreach (var obj in objects)
                {
                    // Process each underlying grocery item
                    foreach (var item in ((ConsolidatedItem<GroceryItem>)obj).Items.ToList())
                    {
                        item.DeleteEntity();

                        Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Remove, true), typeof(GroceryItem));
                    }
                }
            });
        }

        /// <summary>
        /// Uses the toolbar title in dual pane and the title button otherwise, matching what
        /// OnViewCreated created.
        /// </summary>
        void UpdateTitle()
        {
            var title = vm.Query.List.DisplayName;

            if (IsDualPane)
            {
                toolbar.Title = title;
            }
            else
            {
                TitleButton.Text = title;
            }
        }

        /// <summary>
        /// Builds a two-line label: the "Sort By: " prefix in the secondary text color, then the
        /// current order title in the normal color.
        /// </summary>
        void UpdateSortButton()
        {
            var builder = new SpannableStringBuilder();
            var labelColor = Context.GetColorObj(Resource.Color.secondary_text);
            var normalColor = Context.GetColorObj(Resource.Color.normal_text);
            builder.Append(Localized.SortBy + ": ", labelColor, false);
            builder.Append("\n");
            builder.Append(GrocerySortOrders.GetTitle(vm.Query.SortOrder), normalColor, false);
           
            SortButton.SetText(builder, TextView.BufferType.Spannable);
        }

		/// <summary>
		/// Lists only filters that differ from their defaults, joined with commas, or
		/// Localized.None. For example, a non-All purchased filter plus recipe "Chili" yields
		/// "&lt;purchased title&gt;, Chili" under the "Filters: " line.
		/// </summary>
		void UpdateFiltersButton()
		{
			var builder = new SpannableStringBuilder();
			var labelColor = Context.GetColorObj(Resource.Color.secondary_text);
			var normalColor = Context.GetColorObj(Resource.Color.normal_text);
			builder.Append(Localized.Filters + ": ", labelColor, false);
			builder.Append("\n");

            var filters = new List<string>();

            if(vm.Query.Purchased != GroceryListPurchasedFilter.All)
			{
                filters.Add(GroceryListPurchasedFilters.GetTitle(vm.Query.Purchased));
			}

            if(vm.Query.Recipe != GroceryListRecipeFilter.EntireGroceryList)
			{
                if(vm.Query.Recipe == GroceryListRecipeFilter.MyItems)
				{
                    filters.Add(Localized.MyItems);
                }
                else if (vm.Query.Recipe == GroceryListRecipeFilter.Recipe)
                {
                    filters.Add(vm.Query.RecipeName);
                }
			}

            if(filters.Count == 0)
			{
                builder.Append(Localized.None, normalColor, false);
			}
            else
			{
                builder.Append(string.Join(", ", filters), normalColor, false);
            }

            FiltersButton.SetText(builder, TextView.BufferType.Spannable);
        }
	}

    /// <summary>
    /// Holds the query that drives each fetch, plus the recipe names last loaded by RecipeClicked,
    /// which are null until then. PerformLoad fetches matching items and groups them through
    /// FetchedGroceryItemCollection, replacing Collection as a whole.
    /// </summary>
    public class GroceryListViewModel : FetchedViewModel<GroceryItem>
    {
        public GroceryItemQuery Query { get; set; } = new GroceryItemQuery();
        public List<string> RecipeNames { get; set; }

        protected override void PerformLoad()
        {
            var items = Repository.GroceryItems.Fetch(Query);

            var collection = new Paprika.Shared.Database.Collections.FetchedGroceryItemCollection(Query);
            collection.ProcessResults(items);

            Collection = collection;
        }
    }

    /// <summary>
    /// Binds grocery rows. Other view types, such as section rows, fall through to the base
    /// adapter.
    /// </summary>
    public class GroceryListAdapter : SectionedRecyclerAdapter
    {
        public GroceryListAdapter(Paprika.Shared.Database.FetchedCollection<GroceryItem> items) : base(items)
        { 
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder.ItemViewType == TYPE_ITEM)
            {
                var itemHolder = holder as GroceryItemViewHolder;

                // Item rows are expected to hold ConsolidatedItem entries; the cast throws
                // otherwise.
                var item = (ConsolidatedItem<GroceryItem>)collection[position];

                var ingredientText = GroceryStringBuilder.GenerateIngredientText(itemHolder.ItemView.Context, item);

                itemHolder.QuantityText.Text = item.Quantity;
                itemHolder.IngredientText.SetText(ingredientText, TextView.BufferType.Spannable);
                itemHolder.RecipeText.Text = item.RecipeNames;
                // This assignment raises CheckedChange, and the equality check in ItemChecked
                // keeps it from rewriting Purchased.
                itemHolder.Checkbox.Checked = item.Purchased;

                // Read on every bind, so a change to the setting shows up as rows are rebound.
                var showRecipes = Settings.GroceryListShowRecipes;

                // Empty text views are hidden. Recipe text also needs the show-recipes setting.
                itemHolder.IngredientText.SetVisible(itemHolder.IngredientText.Text.Length > 0);
                itemHolder.QuantityText.SetVisible(itemHolder.QuantityText.Text.Length > 0);
                itemHolder.RecipeText.SetVisible(itemHolder.RecipeText.Text.Length > 0 && showRecipes);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == TYPE_ITEM)
            {
                // The adapter's Callback must implement GroceryItemViewHolder.Callback, or this
                // cast throws; GroceryListFragment sets itself.
                return new GroceryItemViewHolder(
                    LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_grocery, parent, false),
                                                   (GroceryItemViewHolder.Callback)Callback);
            }

            return base.OnCreateViewHolder(parent, viewType);
        }
    }

    public class GroceryItemViewHolder : RecyclerViewHolder
    {
        public TextView IngredientText { get; private set; }
        public TextView QuantityText { get; private set; }
        public TextView RecipeText { get; private set; }
        public CheckBox Checkbox { get; private set; }

        /// <summary>
        /// Extends the base row callback with checkbox notifications.
        /// </summary>
        public interface Callback : RecyclerViewHolder.Callback
        {
            void ItemChecked(int position, RecyclerView.ViewHolder vh);
        } 

        public GroceryItemViewHolder(View view, Callback callback) : base(view, callback)
        {
            IngredientText = view.FindViewById<TextView>(Resource.Id.text);
            QuantityText = view.FindViewById<TextView>(Resource.Id.quantity);
            RecipeText = view.FindViewById<TextView>(Resource.Id.recipe);
            Checkbox = view.FindViewById<CheckBox>(Resource.Id.purchased); 
            Checkbox.CheckedChange += (sender, e) =>
            {
                // LayoutPosition can be -1 or out of date during layout, which ItemChecked guards
                // against.
                callback.ItemChecked(LayoutPosition, this);
            };
        }
    }

    /// <summary>
    /// Renders an item as its ingredient, then a space and its instruction when one exists. For
    /// example, ingredient "onion" with instruction "diced" gives "onion diced". Unpurchased items
    /// use the divider color for the ingredient and the hint color for the instruction. Purchased
    /// items use the secondary text color for both. ExclusiveExclusive spans keep later appended
    /// text from inheriting a color.
    /// </summary>
    public class GroceryStringBuilder
    {
        public static SpannableStringBuilder GenerateIngredientText(Context context, ConsolidatedItem<GroceryItem> item)
        {
            var builder = new SpannableStringBuilder();

            var highlightColor = context.GetColorObj(item.Purchased ? Resource.Color.secondary_text : Resource.Color.divider);
            var instructionsColor = context.GetColorObj(item.Purchased ? Resource.Color.secondary_text : Resource.Color.normal_text_hint);

            var itemText = new SpannableString(item.Ingredient);
            itemText.SetSpan(new ForegroundColorSpan(highlightColor), 0, itemText.Length(), SpanTypes.ExclusiveExclusive);
            builder.Append(itemText);

            if (!string.IsNullOrEmpty(item.Instruction))
            {
                builder.Append(" ");

                var instructionsText = new SpannableString(item.Instruction);
                instructionsText.SetSpan(new ForegroundColorSpan(instructionsColor), 0, instructionsText.Length(), SpanTypes.ExclusiveExclusive);
                builder.Append(instructionsText);
            }

            return builder;
        }
    }
}
