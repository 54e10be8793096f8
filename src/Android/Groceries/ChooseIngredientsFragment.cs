/*
 * Lets the user pick consolidated grocery items built from recipes, pantry items or meals, and
 * adds the picked items to a chosen grocery list. Each constructor stores one kind of source ID in
 * Arguments, and OnViewCreated copies those IDs onto the view model and fills the list spinner.
 * Once the base class finishes fetching, FetchComplete builds a selectable adapter over
 * vm.Collection. SaveClicked gives the selected items the chosen list and consecutive order flags,
 * saves them on a background task, reports their indexes to the target fragment and dismisses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Groceries;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Groceries
{
    public class ChooseIngredientsFragment : FetchedRecyclerFragment<ChooseIngredientsAdapter, ChooseIngredientsViewModel>
    {
        public interface Callback
        {
            /// <summary>
            /// Each index is the position of a selected consolidated item in vm.UnsortedItems, or
            /// -1 when IndexOf does not find it.
            /// </summary>
            void IngredientsSelected(List<int> indexes);
        }

        /// <summary>
        /// Declared with new, so it hides the base class member of the same name.
        /// </summary>
        private new Spinner ListSpinner;
        private List<GroceryList> Lists;

        public ChooseIngredientsFragment() : base() { }

        public ChooseIngredientsFragment(List<Recipe> recipes) : base()
        {
            // The IDs go into the Arguments bundle rather than a field, so they survive when
            // Android recreates the fragment through the empty constructor.
            long[] ids = recipes.Select((o) => { return o.Id; }).ToArray();
            var args = new Bundle();
            args.PutLongArray("recipe_ids", ids);
            Arguments = args;
        }

        public ChooseIngredientsFragment(List<PantryItem> items) : base()
        {
            long[] ids = items.Select((o) => { return o.Id; }).ToArray();
            var args = new Bundle();
            args.PutLongArray("pantry_item_ids", ids);
            Arguments = args;
        }

        public ChooseIngredientsFragment(List<Meal> meals) : base()
        {
            long[] ids = meals.Select((o) => { return o.Id; }).ToArray();
            var args = new Bundle();
            args.PutLongArray("meal_ids", ids);
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_add_ingredients, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ListSpinner = view.FindViewById<Spinner>(Resource.Id.listSpinner);
            toolbar.SetTitle(Resource.String.add_ingredients_title);
            toolbar.InflateMenu(Resource.Menu.menu_dialog_save);
            emptyTitle.SetText(Resource.String.add_ingredients_empty_title);

            SetupViewModel();
            // Each constructor sets only one of these three keys, so the other two read back as
            // null.
            vm.RecipeIds = Arguments.GetLongArray("recipe_ids");
            vm.PantryItemIds = Arguments.GetLongArray("pantry_item_ids");
            vm.MealIds = Arguments.GetLongArray("meal_ids");

            Lists = Repository.GroceryLists.FetchLists().ToList();
            ListSpinner.Adapter = new SpinnerArrayAdapter<GroceryList>(Activity, Lists, (o) => { return o.DisplayName; });
            // vm.List is read here, so SetupViewModel must have set it. If no list has a matching
            // Uid, FindIndex passes -1.
            ListSpinner.SetSelection(Lists.FindIndex((o) => { return o.Uid == vm.List.Uid; }));
            ListSpinner.ItemSelected += ListSelected;
        }

        private void ListSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // e.Position indexes Lists directly because the spinner adapter was built over this
            // same list.
            vm.List = Lists[e.Position];
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();
            // Without a view model there is no collection to show, so no adapter is built.
            if (vm == null)
            {
                return;
            }

            adapter = new ChooseIngredientsAdapter(vm.Collection);
            adapter.AllowSelection = true;
            // The adapter reports row clicks back to this fragment, which handles them in
            // ItemClicked.
            adapter.Callback = this;
            recyclerView.SetAdapter(adapter);
        }

        protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.saveButton)
            {
                SaveClicked();
            }
        }

        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            // A click only toggles the row's selection, and nothing is saved until Save is
            // pressed.
            adapter.ToggleSelection(position);
        }

        private void SaveClicked()
        {
            var list = new List<GroceryItem>();

            var listUid = vm.List.Uid;
            // The first saved item gets the next order flag and each later item gets one more. For
            // example, if the next flag is 10 and the rows hold 2 and 1 items, the flags are 10,
            // 11 and 12.
            var orderFlag = Repository.GroceryItems.NextOrderFlag(listUid);

            for (var i = 0; i < adapter.ItemCount; i++)
            {
                // Only selected consolidated rows count, and every underlying grocery item of such
                // a row is added.
                if (adapter.GetItem(i) is ConsolidatedItem<GroceryItem> item && adapter.IsSelected(i))
                {
                    foreach (var groceryItem in item.Items)
                    {
                        groceryItem.ListUid = listUid;
                        groceryItem.OrderFlag = orderFlag;
                        list.Add(groceryItem);
                        orderFlag += 1;
                    }
                }
            }

            // The saves are not awaited, so the dialog dismisses before they finish. Each item
            // sends an EntityUpdated add message, and the list is remembered as the last one used.
            Task.Run(() =>
            {
                foreach (var item in list)
                {
                    Repository.GroceryItems.Save(item);
                    Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Add, true), typeof(GroceryItem));
                }

                Shared.Utils.Settings.LastUsedGroceryList = listUid;
            });

            // This maps the adapter's selected rows back to positions in the unsorted collection
            // before the target fragment is called.
            var indexes = adapter.SelectedItems.Select((o) => { return vm.UnsortedItems.IndexOf(o as ConsolidatedItem<GroceryItem>); }).ToList();
            (TargetFragment as Callback)?.IngredientsSelected(indexes);
            Dismiss();
        }
    }
}
