/*
 * Master list of all menus. It builds a draggable MenuAdapter after each fetch and opens a tapped
 * menu through the parent MenusSplitFragment. Adding or editing opens EditMenuFragment, with the
 * menu's id as argument only when editing.
 */
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Views;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

namespace Paprika.Android.Menus
{
    public class MenusFragment : FetchedRecyclerFragment<MenuAdapter, MenusViewModel>
    {
        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_menu_list, container, false);
        }

        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The navigation icon is set only when the list stands alone in single pane.
            if (!IsDualPane)
            {
                SetNavigationMode(NavigationMode.Menu);
            }

            toolbar.SetTitle(Resource.String.menu_title);
            toolbar.InflateMenu(Resource.Menu.menu_menulist);
            actionbar.InflateMenu(Resource.Menu.menu_menulist_actions);

            emptyTitle.SetText(Resource.String.no_menus_title);
            emptyDescription.SetText(Resource.String.no_menus_description);

            // Starts the load whose completion builds the adapter in FetchComplete.
            SetupViewModel();
        }

        /// <summary>
        /// A new adapter is built on every completed load, so reloads replace the rows.
        /// </summary>
        protected override void FetchComplete()
        {
            base.FetchComplete();

            adapter = new MenuAdapter(vm.Collection);
            adapter.AllowEditing = true;
            adapter.Callback = this;

            adapter.ConfigureForDragging(recyclerView);

            recyclerView.SetAdapter(adapter);
        }

        /// <summary>
        /// Opens the edit dialog with no arguments, unlike ItemEdited, which passes the menu's id.
        /// </summary>
        protected override void AddClicked()
        {
            var fragment = new EditMenuFragment();
            fragment.Show(FragmentManager, "edit_menu");
        }

        /// <summary>
        /// In edit mode taps change the selection; otherwise the menu opens in the split fragment.
        /// </summary>
        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            if (adapter.IsEditing)
            {
                base.ItemClicked(position, vh);
            } else {
                // Reads the menu from the view model's collection, the same data the adapter was
                // built on.
                var menu = (Menu)vm.Collection[position];
                (ParentFragment as MenusSplitFragment)?.ShowMenu(menu);
            }
        }

        public override void ItemEdited(int position, RecyclerView.ViewHolder vh)
        {
            var menu = (Menu)adapter.GetItem(position);
            var args = new Bundle();
            // The key is the literal "id", the same value as MenuFragment.ID.
            args.PutLong("id", menu.Id);

            var fragment = new EditMenuFragment();
            fragment.Arguments = args;
            fragment.Show(FragmentManager, "edit_menu");
        }
    }
}
