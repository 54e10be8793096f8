/*
 * Drives the recipe list screen on top of BaseRecipesFragment, adding sort and view-mode buttons,
 * toolbar and selection actions, and a trash view with restore and empty-trash. The sort order and
 * view mode are read from Settings when the view is created. They are written back when the user
 * changes them, and each change is followed by a Fetch. Whether the query's category is the trash
 * filter decides which menu items show and whether tapping a recipe opens it. Changes to recipes
 * are saved through the repository or the entity and announced through Messenger as EntityUpdated
 * messages.
 */
using System.Threading.Tasks;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Recipes;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AndroidAlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AndroidX.AppCompat.App;
using Paprika.Android.Billing;
using Paprika.Android.Trial;
using Paprika.Android.Extensions;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Fragments
{
	using Settings = Paprika.Shared.Utils.Settings;
	internal class RecipesFragment : BaseRecipesFragment
    {
        private RecipesViewMode Mode;
        private Button sortButton, modeButton;
        /// <summary>
        /// Request code for the empty-trash confirmation, checked in AlertAcknowledged.
        /// </summary>
        private static int CONFIRM_EMPTY_TRASH = 1;

        private bool IsViewingTrash => vm.Query.Category is CategoryFilter.Trash;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_recipes, container, false);
        }

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            sortButton = view.FindViewById<Button>(Resource.Id.sort_button);
            sortButton.Click += SortClicked;

            modeButton = view.FindViewById<Button>(Resource.Id.mode_button);
            modeButton.Click += ModeClicked;

            if (!IsDualPane)
            {
                base.SetNavigationMode(NavigationMode.Menu);
            }

			toolbar.InflateMenu(Resource.Menu.menu_recipes);
			actionbar.InflateMenu(Resource.Menu.menu_recipe_actions);
            
            // The stored sort order is applied before the title and buttons are drawn from the
            // query.
            vm.Query.SortOrder = (RecipeSortOrder)Settings.RecipeSortOrder;
            UpdateTitle();
            UpdateSortButton();
            UpdateModeButton();

            // Mode starts as List, and SetMode runs only when the stored view differs, so a stored
            // list view changes nothing here.
            Mode = RecipesViewMode.List;
            RecipesViewMode mode = (RecipesViewMode)Settings.RecipesView;
            if (Mode != mode)
			{
                SetMode(mode);
			}
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();

            // Selection and the current Mode are applied only when an adapter exists.
            if (adapter != null)
            {
                adapter.AllowSelection = true;
                adapter.Mode = Mode;
			}
		}

        protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            base.MenuItemClicked(sender, e);

            switch (e.Item.ItemId)
            {
                case Resource.Id.add:
                    AddRecipeClicked();
                    break;
                case Resource.Id.search:
                    SearchClicked();
                    break;
                case Resource.Id.empty_trash:
                    EmptyTrashClicked();
                    break;
            }
        }

        protected override void ActionItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.delete:
                    DeleteClicked();
                    break;
                case Resource.Id.undodelete:
                    UndoDeleteClicked();
                    break;
                case Resource.Id.print:
                    PrintClicked();
                    break;
            }
        }

        #region UI

        protected override void UpdateTitle()
        {
            base.UpdateTitle();

            if (vm == null)
            {
                return;
            }

            // In the trash, add, search and search options are hidden and empty trash is shown.
            // The selection bar swaps delete and print for undo delete.
            bool isTrash = IsViewingTrash;

            toolbar.Menu.FindItem(Resource.Id.add).SetVisible(!isTrash);
            toolbar.Menu.FindItem(Resource.Id.search).SetVisible(!isTrash);
            toolbar.Menu.FindItem(Resource.Id.search_options).SetVisible(!isTrash);
            toolbar.Menu.FindItem(Resource.Id.empty_trash).SetVisible(isTrash);

            actionbar.Menu.FindItem(Resource.Id.delete).SetVisible(!isTrash);
            actionbar.Menu.FindItem(Resource.Id.undodelete).SetVisible(isTrash);
            actionbar.Menu.FindItem(Resource.Id.print).SetVisible(!isTrash);
        }

        private void AddRecipeClicked()
        {
            // When the recipe limit check fails, a purchase dialog is shown instead of the recipe
            // editor.
            if (!PurchaseManager.Shared.CheckRecipeLimit())
            {
                PurchaseFragment purchase = new PurchaseFragment(false, true);
                purchase.Show(FragmentManager, "purchase");
			}
			else
			{
                EditRecipeFragment fragment = new EditRecipeFragment();
                fragment.Show(FragmentManager, "edit_recipe_dialog");
            }
		}

        private void ModeClicked(object sender, System.EventArgs e)
        {
            // The checked row is adapter.Mode as an integer, so the titles must follow
            // RecipesViewMode's numeric order. ModeChanged maps the index back through
            // RecipesViewModes.All.
            new AndroidAlertDialog.Builder(Context)
                .SetTitle(Resource.String.recipes_view_title)
                .SetSingleChoiceItems(RecipesViewModes.Titles, (int)adapter.Mode, ModeChanged)
                .Create().Show();
        }

        private void ModeChanged(object sender, DialogClickEventArgs e)
        {
            var mode = RecipesViewModes.All[e.Which];
            SetMode(mode);
            (sender as AndroidAlertDialog)?.Dismiss();
        }

        private void SortClicked(object sender, System.EventArgs e)
        {
            // The checked row is the sort order's integer value, and SortChanged maps the chosen
            // index back through RecipeSortOrders.All.
            new AndroidAlertDialog.Builder(Context)
                .SetTitle(Resource.String.sort_by)
                .SetSingleChoiceItems(RecipeSortOrders.Titles, (int)vm.Query.SortOrder, SortChanged)
                .Create().Show();
        }

        private void SortChanged(object sender, DialogClickEventArgs e)
		{
            vm.Query.SortOrder = RecipeSortOrders.All[e.Which];
            // Stored as an int for the next OnViewCreated. The button label is updated before the
            // list is fetched again.
            Settings.RecipeSortOrder = (int)vm.Query.SortOrder;
            UpdateSortButton();
            Fetch();
            (sender as AndroidAlertDialog)?.Dismiss();
        }

        private void EmptyTrashClicked()
		{
            AlertFragment alert = new AlertFragment(Localized.EmptyTrash, Localized.EmptyTrashWarning, Localized.Empty, Localized.Cancel);
            alert.SetTargetFragment(this, CONFIRM_EMPTY_TRASH);
            alert.Show(FragmentManager, "alert");
        }

        private void UndoDeleteClicked()
		{
            var items = adapter.SelectedItems;

            // Each selected recipe is taken out of the trash, saved with SaveInTrash and announced
            // as an update. The selection bar is hidden afterwards.
            foreach (Recipe recipe in items)
            {
                recipe.InTrash = false;
                Repository.Recipes.SaveInTrash(recipe);
                Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
            }

            HideActionBar();
        }

        private void PrintClicked()
        {
            // Only the Recipe entries of the selection are printed, and the selection bar closes
            // once the print dialog is shown.
            var recipes = adapter.SelectedItems.OfType<Recipe>().ToList();
            PrintRecipeFragment print = new PrintRecipeFragment(recipes);
            print.Show(FragmentManager, "print_recipe");
            HideActionBar();
        }

        public override async void AlertAcknowledged(int requestCode, global::Android.Content.DialogButtonType button)
        {
            base.AlertAcknowledged(requestCode, button);

            // Only the positive answer to the empty-trash alert goes on.
            if (requestCode == CONFIRM_EMPTY_TRASH && button == DialogButtonType.Positive)
            {
                var items = vm.Collection.GetObjects();

                // Walks the objects of the current collection on a background task and deletes
                // just those marked InTrash, announcing each removal.
                await Task.Run(() =>
                {
                    foreach (Recipe recipe in items)
                    {
                        if (recipe.InTrash)
                        {
                            recipe.DeleteEntity();
                            Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Remove, true), typeof(Recipe));
                        }
                    }
                });
            }
        }

        public override void ItemClicked(int position, AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder vh)
        {
            // In editing mode a tap toggles selection through the base class, and in the trash
            // taps do nothing. Otherwise the recipe is passed to a parent RecipesSplitFragment, if
            // there is one, and the keyboard is hidden.
            if (adapter.IsEditing)
            {
                base.ItemClicked(position, vh);
            }
            else if (!IsViewingTrash)
            {
                Recipe recipe = (Recipe)vm.Collection[position];

                if (ParentFragment is RecipesSplitFragment split)
                {
                    split.ShowRecipe(recipe);
                }

                this.HideSoftKeyboard();
            }
        }

        #endregion

        #region List Mode

        private void SetMode(RecipesViewMode mode)
		{
            Mode = mode;
            // Decorations from the previous layout are removed before a new layout is applied.
            recyclerView.RemoveItemDecorations();

            if (adapter != null)
            {
                adapter.Mode = mode;
            }

            // List mode calls SetupRecyclerView and removes padding. Grid mode uses an auto grid
            // layout manager with 5 dp of padding on every side.
            if (mode == RecipesViewMode.List)
            {
                SetupRecyclerView();
                recyclerView.SetPadding(0, 0, 0, 0);
            }
            else
            {
                var grid = new Views.AutoGridLayoutManager(Context);
                recyclerView.SetLayoutManager(grid);

                int padding = Context.DpToPx(5);
                recyclerView.SetPadding(padding, padding, padding, padding);
            }

            // The adapter is attached again after the layout manager changes.
            recyclerView.SetAdapter(adapter);

            int modeInt = (int)mode;
            // Writes the setting only when it has actually changed, and fetches again: the fetch
            // reads it to choose the grid's columns (its times).
            if (Settings.RecipesView != modeInt)
			{
                Settings.RecipesView = modeInt;
                Fetch();
			}

            // The mode button label is refreshed last, after Mode has been set.
            UpdateModeButton();
        }

        private void UpdateModeButton()
        {
            // Builds a two-line label: the gray view caption, a line break, then the current
            // mode's title in orange.
            var text = new global::Android.Text.SpannableStringBuilder();
            
            var gray = Context.GetColorObj(Resource.Color.dark_gray);
            var orange = Context.GetColorObj(Resource.Color.orange);

            text.Append(Localized.View + ": ", gray);
            text.Append("\n");
            text.Append(RecipesViewModes.GetTitle(Mode), orange);

            modeButton.SetText(text, TextView.BufferType.Spannable);
        }

        private void UpdateSortButton()
        {
            // Same two-line layout as the mode button, with the sort caption and the current sort
            // order's title.
            var text = new global::Android.Text.SpannableStringBuilder();
            
            var gray = Context.GetColorObj(Resource.Color.dark_gray);
            var orange = Context.GetColorObj(Resource.Color.orange);
            
            text.Append(Localized.SortBy + ": ", gray);
            text.Append("\n");
            text.Append(RecipeSortOrders.GetTitle(vm.Query.SortOrder), orange);
            
            sortButton.SetText(text, TextView.BufferType.Spannable);
        }

        #endregion
    }
}
