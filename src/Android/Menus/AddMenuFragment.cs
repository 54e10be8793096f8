/*
 * Adds an item to a menu through the meal wizard base, with pages for meal kind, recipe, meal type
 * and, when the menu requires it, a day. The chosen day flows from ChooseMenuDayFragment back to
 * AddMenuItemFragment through DaySelected and survives recreation in saved state. SaveClicked
 * builds a MenuItem from the wizard's choices, saves it, records the meal type's use and
 * broadcasts an add message. DayAdapter lists days as 1-based numbers with a selection flag per
 * row, and DayViewHolder holds each row's label and checkbox.
 */
using Android.OS;
using Android.Views;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Android.Widget;
using Paprika.Android.Base;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Extensions;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Android.Menus
{
    public class AddMenuItemFragment : Meals.Wizard.AddMealFragment
    {
        /// <summary>
        /// Reloaded in OnCreate from the "menu_id" argument put there by the menu constructor.
        /// </summary>
        private Paprika.Shared.Models.Menu Menu;
        /// <summary>
        /// Days are 1-based, matching DayAdapter.GetItem, which returns position + 1.
        /// </summary>
        private long Day = 1; // The default day

        public AddMenuItemFragment() { }

        /// <summary>
        /// Only the menu id goes into Arguments, so the menu can be looked up again after
        /// recreation.
        /// </summary>
        public AddMenuItemFragment(Paprika.Shared.Models.Menu menu)
        {
            var bundle = new Bundle();
            bundle.PutLong("menu_id", menu.Id);

            Arguments = bundle;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                // Restores the day written by OnSaveInstanceState.
                Day = savedInstanceState.GetLong("day");

                // There's no default for meal type, make sure it's always valid
                if (!savedInstanceState.ContainsKey("type"))
                {
                    Type = null;
                }
            }

            // Runs on every create, so the menu is re-read from the repository after each
            // recreation.
            Menu = Repository.Menus.FindById(Arguments.GetLong("menu_id"));
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutLong("day", Day);
        }

        public void DaySelected(int day)
        {
            Day = day;
        }

        protected override void SetupFragments()
        {
            // Pages are added in wizard order: kind, recipe, type, then the optional day page.
            var chooseKind = new Meals.Wizard.ChooseMealKindFragment(false);
            var chooseRecipe = new Meals.Wizard.ChooseMealRecipeFragment();
            var chooseType = new Meals.Wizard.ChooseMealTypeFragment(Type, true);

            PagerAdapter.Fragments.Add(chooseKind);
            PagerAdapter.Fragments.Add(chooseRecipe);
            PagerAdapter.Fragments.Add(chooseType);

            // The day page is added only when the menu requires a day choice; otherwise Day keeps
            // its default of 1 or its restored value.
            if (Menu.RequiresDayChoice)
            {
                // The day page receives the menu's day count and the current Day so the current
                // choice shows as checked.
                var chooseDay = new ChooseMenuDayFragment((int)Menu.Days, (int)Day);
                PagerAdapter.Fragments.Add(chooseDay);
            }
        }

        protected override void SaveClicked()
        {
            var item = new MenuItem();
            // Notes take the typed note text as the name, other kinds the recipe's display name;
            // RecipeUid is set only for the recipe kind.
            item.Name = (Kind == Meal.Kind.Note) ? Note : Recipe.DisplayName;
            item.RecipeUid = Kind == Meal.Kind.Recipe ? Recipe.Uid : null;
            item.TypeUid = Type?.Uid;
            item.MenuUid = Menu.Uid;
            item.Day = Day;
            // The order flag comes from the repository's next value for this menu's uid.
            item.OrderFlag = Repository.MenuItems.NextOrderFlag(Menu.Uid);

            if (Type != null)
            {
                Repository.MealTypes.UpdateLastUsed(Type);
            }
            
            Repository.MenuItems.Save(item);
            // The addition is broadcast on the shared messenger, keyed by the MenuItem type.
            Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Add), typeof(MenuItem));

            Dismiss();
        }
    }

    /// <summary>
    /// Wizard page listing the menu's days; ItemClicked keeps exactly one day checked and reports
    /// it to the parent AddMenuItemFragment.
    /// </summary>
    public class ChooseMenuDayFragment : RecyclerFragment
    {
        private DayAdapter Adapter;

        private int Days;
        private int SelectedDay;

        public ChooseMenuDayFragment() { }

        /// <summary>
        /// Both values travel in Arguments; selectedDay is 1-based.
        /// </summary>
        public ChooseMenuDayFragment(int days, int selectedDay)
        {
            var args = new Bundle();
            args.PutInt("days", days);
            args.PutInt("selected_day", selectedDay);

            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.card_option, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);
            toolbar.SetTitle(Resource.String.choose_day);

            Days = Arguments.GetInt("days");

            // Saved state takes precedence over the arguments, so a choice made before recreation
            // is kept.
            if (savedInstanceState != null)
            {
                SelectedDay = savedInstanceState.GetInt("selected_day");
            }
            else
            {
                SelectedDay = Arguments.GetInt("selected_day");
            }

            Adapter = new DayAdapter(Days);
            Adapter.Callback = this;

            // Checks row SelectedDay - 1: with 7 days and SelectedDay 3, row 2 is checked. A
            // SelectedDay outside 1..Days checks nothing.
            for (var i = 0; i < Days; i++)
            {
                if (i == (SelectedDay - 1))
                {
                    Adapter.SelectItem(i);
                }
            }

            recyclerView.SetAdapter(Adapter);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt("selected_day", SelectedDay);
        }

        protected override void NavigationClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
        {
            (ParentFragment as AddMenuItemFragment)?.NavigateBack();
        }

        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            // Checks the clicked row and unchecks every other row, so a single day stays selected.
            for (var i = 0; i < Adapter.ItemCount; i++)
            {
                if (i == position)
                {
                    Adapter.SelectItem(i);
                }
                else
                {
                    Adapter.DeselectItem(i);
                }
            }

            // GetItem maps position 0 to day 1, and the day is passed on to the parent wizard.
            SelectedDay = (int)Adapter.GetItem(position);

            (ParentFragment as AddMenuItemFragment)?.DaySelected(SelectedDay);
        }
    }

    /// <summary>
    /// Adapter whose rows are days 1..Days, each with its own selection flag.
    /// </summary>
    public class DayAdapter : RecyclerAdapter
    {
        int Days;

        public DayAdapter(int days)
        {
            Days = days;
            // One selection flag per day, all starting unchecked.
            selection = new List<bool>(new bool[days]);
        }

        public override int ItemCount { get { return Days; } }

        public override object GetItem(int position)
        {
            return position + 1;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as DayViewHolder;
            var item = (int)GetItem(position);

            // Each row's label is the 1-based day number formatted into the localized template.
            vh.Name.Text = string.Format(Localized.MenuDayNumber, item);
            vh.Checkbox.Checked = IsSelected(position);

            // The checkbox shows the choice, while the row's own selected state is cleared on each
            // bind.
            vh.SetSelected(false);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new DayViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recycler_cell_so_option, parent, false), Callback);
        }
    }

    public class DayViewHolder : RecyclerViewHolder
    {
        public TextView Name { get; private set; }
        public CheckBox Checkbox { get; private set; }

        public DayViewHolder(View view, Callback callback) : base(view, callback)
        {
            Name = view.FindViewById<TextView>(Resource.Id.name);
            Checkbox = view.FindViewById<CheckBox>(Resource.Id.selected);
        }
    }
}
