/*
 * Detail screen for one menu. It shows the menu's name, its notes and its items grouped into day
 * sections, which can be added, edited, reordered, printed or emailed. The menu comes from the ID
 * argument, and MenuItemViewModel loads its items; FetchComplete then builds a new adapter for
 * each loaded collection. While the view exists it listens for Menu updates, so deleting the shown
 * menu either clears the detail pane (dual pane) or pops back to the list (single pane). Recipe
 * taps are sent to a Navigator whose place in the fragment tree depends on the layout mode.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Recipes;
using Paprika.Android.Utils;
using Paprika.Android.Views;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Menus
{
    internal class MenuFragment : FetchedRecyclerFragment<MenuItemAdapter, MenuItemViewModel>
    {
        private TextView notesLabel;
        private TextView notesText;

        /// <summary>
        /// The argument key for the menu id, shared with MenusSplitFragment.ShowMenu and
        /// ItemEdited.
        /// </summary>
        public const string ID = "id";

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_menu, container, false);
        }

        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            notesLabel = view.FindViewById<TextView>(Resource.Id.notes_label);
            notesText = view.FindViewById<TextView>(Resource.Id.notes);

            // In single-pane mode this screen stands alone and gets a back arrow; in dual pane it
            // sits beside the list.
            if (!IsDualPane)
            {
                SetNavigationMode(NavigationMode.Back);
            }

            toolbar.InflateMenu(Resource.Menu.menu_menu);
            actionbar.InflateMenu(Resource.Menu.menu_menu_actions);

            // Keeps day headers with no items visible, to go with ShowsEmptySections below.
            recyclerView.AddItemDecoration(new EmptySectionItemDecoration());

            emptyTitle.SetText(Resource.String.no_menu_items_title);
            emptyDescription.SetText(Resource.String.no_menu_items_description);

            // The view model must exist before vm.Menu is set from the arguments.
            SetupViewModel();

            // With no arguments, as when MenusSplitFragment first adds an empty right pane, no
            // menu is loaded.
            if (Arguments != null)
            {
                long id = Arguments.GetLong(ID);
                vm.Menu = Repository.Menus.FindById(id);
            }

            // No menu, or an id that is no longer found, shows the empty state instead of notes.
            if (vm.Menu != null)
            {
                toolbar.Title = vm.Menu.Name;
                notesText.Text = vm.Menu.Notes;

                // The notes label and text are shown only when the menu has notes.
                var hasNotes = !string.IsNullOrEmpty(vm.Menu.Notes);
                notesLabel.SetVisible(hasNotes);
                notesText.SetVisible(hasNotes);
            }
            else
            {
                ShowEmptyView();
            }

            // Paired with the Unsubscribe in OnDestroyView so updates stop once the view is gone.
            Messenger.Shared.Subscribe<EntityUpdated>(EntityUpdated, typeof(Menu));

        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Messenger.Shared.Unsubscribe<EntityUpdated>(EntityUpdated, typeof(Menu));
        }


        /// <summary>
        /// Runs after each load and replaces the adapter, so edits that reload the collection
        /// rebuild the rows.
        /// </summary>
        protected override void FetchComplete()
        {
            base.FetchComplete();

            // This can happen on small screens when the detail
            // fragment was loaded but the menu wasn't found.
            if (vm.Menu == null)
            {
                return;
            }

            adapter = new MenuItemAdapter(vm.Collection);
            adapter.AllowEditing = true;
            adapter.Callback = this;
            adapter.ShowsEmptySections = true;
            // Dragging is enabled here; MenuItemAdapter.OnItemMove saves the new day and order.
            adapter.ConfigureForDragging(recyclerView);

            recyclerView.SetAdapter(adapter);
        }

        protected override void AddClicked()
        {
            // Adding is ignored while no menu is shown.
            if (vm.Menu != null)
            {
                var fragment = new AddMenuItemFragment(vm.Menu);
                fragment.Show(FragmentManager, "add_menu_item");
            }
        }

        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            // In edit mode a tap selects rows through the base class instead of opening a recipe.
            if (adapter.IsEditing)
            {
                base.ItemClicked(position, vh);
            } else {
                var menuItem = adapter.GetItem(position) as MenuItem;
                // Items with no RecipeUid, or whose recipe is missing, trashed or "deleted", open
                // nothing.
                if (menuItem.RecipeUid != null)
                { 
                    var recipe = Repository.Recipes.FindByUid(menuItem.RecipeUid);

                    if (recipe != null && !recipe.InTrash && recipe.Status != "deleted")
                    {
                        var fragment = new RecipeFragment(recipe.Id);

                        // In dual pane this fragment sits inside MenusSplitFragment, so the
                        // Navigator is its grandparent; in single pane MenusSplitFragment showed
                        // it through that Navigator, which is therefore the direct parent.
                        if (IsDualPane)
                        {
                            (ParentFragment?.ParentFragment as Navigator)?.ShowFragment(fragment);
                        }
                        else
                        {
                            (ParentFragment as Navigator)?.ShowFragment(fragment, "recipe_container");
                        }
                    }
                }

            }
        }

        public override void ItemEdited(int position, RecyclerView.ViewHolder vh)
        {
            var item = (MenuItem)adapter.GetItem(position);
            var args = new Bundle();
            // Passes only the item's id so the edit dialog loads it itself.
            args.PutLong(ID, item.Id);


            var fragment = new EditMenuItemFragment();
            fragment.Arguments = args;
            fragment.Show(FragmentManager, "edit_menu_item");
        }


        protected override void MenuItemClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            // The base handles its own menu items first; email and print are handled here.
            base.MenuItemClicked(sender, e);
            var itemId = e.Item.ItemId;

            if (itemId == Resource.Id.email)
            {
                EmailClicked();
            }
            else if (itemId == Resource.Id.print)
            {
                PrintClicked();
            }
        }

        private void PrintClicked()
        {
            // Printing and email both wait until the items are loaded and a menu is present.
            if (vm.IsLoaded && vm.Menu != null)
            {
                var title = vm.Menu.Name;
                // The last argument is false here and true for email; it is the only difference
                // between the two HTML builds.
                var html = Html.MenuHtml(vm.Menu, vm.Collection.Sections, false);

                Printer.Shared.PrintHtml(Context, html, title);
            }
        }

        private void EmailClicked()
        {
            if (vm.IsLoaded && vm.Menu != null)
            {
                var title = vm.Menu.Name;
                var html = Html.MenuHtml(vm.Menu, vm.Collection.Sections, true);
                // The HTML is passed as the mail body, with the menu name as subject.
                Mail.Send(Context, title, html, null, null, null);
            }
        }


        private void EntityUpdated(EntityUpdated message)
        {
            if (message.Entity is Menu menu)
            {
                // Only updates to the menu shown here matter.
                if (vm.Menu != null && menu.Id == vm.Menu.Id)
                {
                    // A removal message and a status of "deleted" are treated the same.
                    if (message.Type == ChangeType.Remove || menu.Status == "deleted")
                    {
                        // In dual pane the list stays on screen, so only the detail is cleared; in
                        // single pane this screen is closed.
                        if (IsDualPane) {
                            vm.Menu = null;
                            toolbar.Title = null;
                            ShowEmptyView();
                        } else {
                            FragmentManager.PopBackStack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides notes and rows and shows the empty title and description.
        /// </summary>
        private void ShowEmptyView()
        {
            notesLabel.SetVisible(false);
            notesText.SetVisible(false);
            recyclerView.SetVisible(false);
            emptyTitle.SetVisible(true);
            emptyDescription.SetVisible(true);
        }
    }
}
