/*
 * Runs the pantry screen: a recycler list of pantry items with a quick-add field, search, sort,
 * print, email and a bulk removal flow. The view model's Query holds the sort order and search
 * state, and each change to it is followed by Fetch. FetchComplete then builds a new PantryAdapter
 * over the fetched collection. Removal goes through two dialogs. An alert picks which items to
 * offer, then a chooser returns the selected indexes to IngredientsSelected, which resolves them
 * against the list kept in ItemsToRemove. Saves and deletes are announced through Messenger as
 * EntityUpdated messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Groceries;
using Paprika.Android.Pantry;
using Paprika.Android.Utils;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Groceries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AndroidX.AppCompat.App;
using AndroidAlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Paprika.Android.Extensions;
using AndroidX.AppCompat.Widget;
using Paprika.Shared.Database;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using SearchView = Android.Widget.SearchView;

namespace Paprika.Android.Fragments
{
    using Settings = Paprika.Shared.Utils.Settings;
    internal class PantryFragment : FetchedRecyclerFragment<PantryAdapter, PantryViewModel>, IMenuItemOnActionExpandListener, Groceries.ChooseIngredientsFragment.Callback
    {
        /// <summary>
        /// Request code sent with the move alert, so AlertAcknowledged can tell its answer apart
        /// from other alerts.
        /// </summary>
        private static int CONFIRM_MOVE = 1;

        private AutoCompleteTextView addText;
        private Button titleButton;
        private SearchView SearchView;
        private IMenuItem SearchItem;

        /// <summary>
        /// Copy of the list last shown in the chooser. IngredientsSelected maps the returned
        /// indexes onto it, and it stays null until a chooser has been shown.
        /// </summary>
        private List<PantryItem> ItemsToRemove;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_pantry, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (ShowMenuButton)
            {
                base.SetNavigationMode(NavigationMode.Menu);
            }
			
			toolbar.SetTitle(Resource.String.pantry_title);
			toolbar.InflateMenu(Resource.Menu.menu_pantry);
			actionbar.InflateMenu(Resource.Menu.menu_pantry_action);
			
			emptyTitle.SetText(Resource.String.empty_pantry_title);
			emptyDescription.SetText(Resource.String.empty_pantry_description);
			
            addText = view.FindViewById<AutoCompleteTextView>(Resource.Id.add_text);
            addText.EditorAction += OnEditorAction;
            addText.Adapter = new GroceryAutocompleteAdapter();

            SetupViewModel();
            // The view model has to exist before its Query is touched, and the stored sort order
            // is applied before the menu title is built from it.
            vm.Query.SortOrder = (PantrySortOrder)Settings.PantrySortOrder;
            UpdateMenuItems();

            SearchItem = toolbar.Menu.FindItem(Resource.Id.search);
            SearchItem.SetOnActionExpandListener(this);
            SearchView = SearchItem.ActionView.FindViewById<SearchView>(Resource.Id.search_view);
            SearchView.QueryTextChange += SearchTextChanged;
            SearchView.Close += SearchViewClosed;

            // If the Query is still marked as searching, its text is put back into the search
            // field without submitting.
            RestoreSearchView();
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();

            // A new adapter is built over each fetched collection, so selection and the click
            // callback are set again on every fetch.
            adapter = new PantryAdapter(vm.Collection);
            adapter.AllowSelection = true;
            adapter.Callback = this;
            recyclerView.SetAdapter(adapter);
        }

        #region Events

        protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            base.MenuItemClicked(sender, e);

            switch (e.Item.ItemId)
            {
                case Resource.Id.move:
                    MoveClicked();
                    break;
                case Resource.Id.print:
                    PrintClicked();
                    break;
                case Resource.Id.email:
                    EmailClicked();
                    break;
                case Resource.Id.sort:
                    SortClicked();
                    break;
                case Resource.Id.search:
                    SearchClicked();
                    break;
            }
        }

        protected override void ActionItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            base.ActionItemClicked(sender, e);

            switch (e.Item.ItemId)
            {
                case Resource.Id.move:
                    MoveSelectedClicked();
                    break;
            }
        }

        public override void AlertAcknowledged(int requestCode, [GeneratedEnum] DialogButtonType button)
        {
            base.AlertAcknowledged(requestCode, button);

            if (requestCode == CONFIRM_MOVE)
            {
                // Starts from every object in the collection and narrows the list by the button
                // pressed. Positive keeps all items, negative keeps items whose expiration date is
                // before today, and neutral keeps items not in stock.
                IEnumerable<PantryItem> items = vm.Collection.GetObjects().Cast<PantryItem>();
                if (button == DialogButtonType.Positive)
                {
                    //all items selected by default
                }
                else if (button == DialogButtonType.Negative)
                {
                    items = items.Where(o => o.ExpirationDate.HasValue && o.ExpirationDate.Value < DateTime.Today);
                }
                else if (button == DialogButtonType.Neutral)
                {
                    items = items.Where(o => !o.InStock);
                }

                ShowChooseIngredients(items.ToList());
            }
        }

        private void MoveClicked()
        {
            AlertFragment alert = new AlertFragment(Localized.MoveToGroceryList, null, Localized.MoveAllItems, Localized.MoveExpired, Localized.MoveOutOfStock);
            // The answer comes back to AlertAcknowledged under CONFIRM_MOVE through the target
            // fragment.
            alert.SetTargetFragment(this, CONFIRM_MOVE);
            alert.Show(FragmentManager, "alert");
        }

        private void MoveSelectedClicked()
        {
            // OfType keeps only the PantryItem entries of the current selection.
            List<PantryItem> items = adapter.SelectedItems.OfType<PantryItem>().ToList();
            ShowChooseIngredients(items);
        }

        private void PrintClicked()
        {
            // Nothing is printed until the view model has loaded, because the HTML is built from
            // the collection's sections.
            if (vm.IsLoaded)
            {
                string title = Localized.Pantry;
                string html = Html.PantryHtml(vm.Collection.Sections, false);
                Printer.Shared.PrintHtml(Context, html, title);
            }
        }

        private void EmailClicked()
        {
            // Same guard as printing. The HTML differs only in the second argument, which is true
            // here and false for print.
            if (vm.IsLoaded)
            {
                string title = Localized.Pantry;
                string html = Html.PantryHtml(vm.Collection.Sections, true);
                Mail.Send(Context, title, html);
            }
        }

        private void SortClicked()
        {
            // The checked row is the sort order's integer value, so the title list must follow the
            // enum's numeric order. SortChanged maps the chosen index back through
            // PantrySortOrders.All.
            new AndroidAlertDialog.Builder(Context)
                .SetTitle(Resource.String.sort_by)
                .SetSingleChoiceItems(PantrySortOrders.Titles, (int)vm.Query.SortOrder, SortChanged)
                .Create().Show();
        }

        private void SortChanged(object sender, DialogClickEventArgs e)
        {
            vm.Query.SortOrder = PantrySortOrders.All[e.Which];
            // Stored as an int so the next OnViewCreated restores it. The menu title is updated
            // before the list is fetched again in the new order.
            Settings.PantrySortOrder = (int)vm.Query.SortOrder;
            UpdateMenuItems();
            Fetch();
            (sender as AndroidAlertDialog)?.Dismiss();
        }

        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            // In editing mode a tap goes to the base class for selection. Otherwise a tap on an
            // item row opens its edit dialog, and taps on anything that is not a PantryItem do
            // nothing.
            if (adapter.IsEditing)
            {
                base.ItemClicked(position, vh);
            }
            else if (vm.Collection[position] is PantryItem item)
            {
                EditPantryItemFragment dialog = new EditPantryItemFragment(item);
                dialog.Show(FragmentManager, "edit_pantry_item");
            }
        }

        private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Accepts either the keyboard's Done action or the release of an Enter key event. An
            // empty field only dismisses the keyboard.
            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done || (e.Event != null && e.Event.Action == KeyEventActions.Up && e.Event.KeyCode == Keycode.Enter))
            {
                if (addText.Text.Length > 0)
                {
                    SavePantryItem();
                    ResetEntryField();
                }
                else
                {
                    this.HideSoftKeyboard();
                }
            }
        }

        public bool OnMenuItemActionCollapse(IMenuItem item)
        {
            // Collapsing the search item ends the search and clears its text, which refreshes the
            // list.
            CancelSearch();
            this.HideSoftKeyboard();
            return true;
        }

        public bool OnMenuItemActionExpand(IMenuItem item)
        {
            return true;
        }

        protected void SearchClicked()
        {
            vm.Query.IsSearching = true;
            SearchView.Iconified = false;
        }

        protected void RestoreSearchView()
        {
            if (vm.Query.IsSearching)
            {
                SearchView.SetQuery(vm.Query.SearchText, false);
            }
        }

        protected void CancelSearch()
        {
            vm.Query.IsSearching = false;

            if (!string.IsNullOrEmpty(vm.Query.SearchText))
            {
                // Setting the query raises QueryTextChange, so SearchTextChanged stores the empty
                // text and fetches again. When the text is already empty, no fetch is needed.
                SearchView.SetQuery("", false);
            }
        }

        protected void SearchViewClosed(object sender, SearchView.CloseEventArgs e)
        {
            // Closing the search view also collapses its menu item, which in turn calls
            // OnMenuItemActionCollapse.
            SearchItem.CollapseActionView();
        }

        protected void SearchTextChanged(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Skips events whose text matches the query's current text, such as SetQuery from
            // RestoreSearchView, so no extra fetch runs. Empty text does not clear IsSearching;
            // only CancelSearch does that.
            if (vm.Query.SearchText != e.NewText)
            {
                if (e.NewText.Length > 0)
                {
                    vm.Query.IsSearching = true;
                }

                vm.Query.SearchText = e.NewText;
                Fetch();
            }
        }

        #endregion

        #region Entry

        private void SavePantryItem()
        {
            var text = addText.Text;
            // The typed line is split into quantity and ingredient, and the aisle found for that
            // ingredient supplies both the uid and the name on the new item.
            IngredientGroup ingredient = IngredientExtractor.Shared.Extract(text, true);
            GroceryAisle aisle = GroceryManager.Shared.FindAisle(ingredient);

            PantryItem item = new PantryItem();
            item.InStock = true;
            item.Quantity = ingredient.Quantity;
            item.Ingredient = ingredient.Ingredient;
            // New entries count as in stock and bought today, so the row shows today's date as its
            // bought date.
            item.PurchaseDate = DateTime.Today;
            item.AisleUid = aisle.Uid;
            item.AisleName = aisle.Name;

            Repository.PantryItems.Save(item);
            // Broadcasts the addition to PantryItem listeners; this method does not add the row to
            // the adapter itself.
            Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Add, true), typeof(PantryItem));
        }

        private void ResetEntryField()
        {
            addText.Text = "";
        }

        #endregion

        #region Remove

        public void IngredientsSelected(List<int> indexes)
        {
            if (ItemsToRemove != null)
            {
                // Indexes refer to positions in ItemsToRemove, not in the adapter. For example,
                // indexes 0 and 2 of a three-item list pick the first and third items.
                IEnumerable<PantryItem> items = ItemsToRemove.ObjectsAtIndexes(indexes);
                // Deletion runs on a background task that is not awaited, so the action bar is
                // hidden before the deletes finish. Each deleted item is announced as a removal.
                Task.Run(() =>
                {
                    foreach (PantryItem item in items)
                    {
                        item.DeleteEntity();
                        Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Remove, true), typeof(PantryItem));
                    }
                });

                base.HideActionBar();
            }
        }

        private void ShowChooseIngredients(List<PantryItem> items)
        {
            // Stores a copy, so later changes to the passed list cannot shift the indexes the
            // chooser returns.
            ItemsToRemove = items.ToList();

            ChooseIngredientsFragment fragment = new ChooseIngredientsFragment(ItemsToRemove);
            // The chooser reports back through IngredientsSelected, from the
            // ChooseIngredientsFragment.Callback interface this class implements.
            fragment.SetTargetFragment(this, 0);
            fragment.Show(FragmentManager, "choose_ingredients");
        }

        #endregion

        #region Menu

        private void UpdateMenuItems()
        {
            var sort = toolbar.Menu.FindItem(Resource.Id.sort);
            // Runs during setup and after each sort change, so the menu title always names the
            // order in use.
            var text = $"{Localized.SortBy}: {PantrySortOrders.GetTitle(vm.Query.SortOrder)}";
            sort.SetTitle(text);
        }

        #endregion
    }
}
