/*
 * Shows a six-week month grid of meals, with a list of the selected day's meals below it. The
 * month and selected day come from the "date" argument or from saved state; otherwise they stay as
 * the view model has them. Both are saved back in OnSaveInstanceState. Each completed fetch
 * subscribes to the view model's collection, fills every cell and rebuilds the selected-day
 * adapter. Later collection changes refresh only the cell and list touched by the changed meal,
 * and a reset redraws all cells. Grid position, vm.Dates and the collection's Sections share one
 * index, so cell i shows Dates[i] and Sections[i].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

using Android.Views;
using Android.OS;

using Paprika.Android.Base;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;
using Paprika.Shared.Extensions;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Database.Collections;

namespace Paprika.Android.Meals.Month
{
    public class MealMonthFragment : BaseMealFragment<MealMonthSelectedDayAdapter, MealMonthViewModel>
    {
        private MealMonthView monthView;
        private ViewGroup WeekdayLabels;

        public MealMonthFragment() { }
        public MealMonthFragment(DateTime date)
        {
            var args = new Bundle();
            args.PutString("date", Paprika.Shared.Utils.Date.ToPosix(date));
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_meal_month, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            WeekdayLabels = view.FindViewById<ViewGroup>(Resource.Id.weekday_labels);
            monthView = view.FindViewById<MealMonthView>(Resource.Id.month_view);
            monthView.ItemClick += DayClicked;

            SetupViewModel();

            if (Arguments != null && Arguments.ContainsKey("date"))
            {
                // A date from the arguments both selects that day and opens its month. The
                // argument is then removed so that later view creations keep the current month.
                var date = Paprika.Shared.Utils.Date.FromPosix(Arguments.GetString("date")) ?? DateTime.Today;
                vm.SelectedDate = date;
                vm.SetMonth(date);
                Arguments.Remove("date");
                if (vm.IsLoaded) Fetch();
            }
            else if (savedInstanceState != null)
            {
                if (savedInstanceState.ContainsKey("current_month")) vm.SetMonth(Paprika.Shared.Utils.Date.FromPosix(savedInstanceState.GetString("current_month")) ?? DateTime.Today);
                // Month and selection are restored separately; a missing selected_date key leaves
                // the view model's selection unchanged.
                if (savedInstanceState.ContainsKey("selected_date")) vm.SelectedDate = Paprika.Shared.Utils.Date.FromPosix(savedInstanceState.GetString("selected_date"));
            }
            else if (vm.IsLoaded && vm.WeekStartDay != Paprika.Shared.Utils.Date.WeekStartDay)
            {
                // If the week start setting differs from the one recorded when Dates was built,
                // recomputing the same month refreshes Dates and the recorded WeekStartDay, and
                // the fetch reloads the grid.
                vm.SetMonth(vm.CurrentMonth);
                Fetch();
            }

            UpdateHeader();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (vm != null) outState.PutString("current_month", Paprika.Shared.Utils.Date.ToPosix(vm.CurrentMonth));
            if (vm != null && vm.SelectedDate != null) outState.PutString("selected_date", Paprika.Shared.Utils.Date.ToPosix(vm.SelectedDate));
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaches the handler so that collection changes after the view is gone no longer
            // reach this fragment's cells.
            if (vm != null && vm.Collection != null) vm.Collection.CollectionChanged -= CollectionChanged;
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();

            // Detaching before attaching keeps a single subscription when the same collection
            // object passes through here again. Removing a handler that was never attached has no
            // effect.
            if (vm.Collection != null) vm.Collection.CollectionChanged -= CollectionChanged;
            vm.Collection.CollectionChanged += CollectionChanged;

            // Cells are configured before the adapter is created. The selected day's meals are
            // loaded only after the new adapter exists, since UpdateSelectedDate writes into
            // adapter.
            RenderMonthView();

            // Set up the child adapter for the selected day
            adapter = new MealMonthSelectedDayAdapter(this);
            adapter.AllowEditing = true;
            adapter.Callback = this;
            recyclerView?.SetAdapter(adapter);

            if (vm.SelectedDate != null) UpdateSelectedDate(vm.SelectedDate.Value);
        }

        protected override void Prev()
        {
            SetMonth(vm.CurrentMonth.PreviousMonth());
            (ParentFragment as MealsFragment)?.DateChangedFromMonthView(vm.CurrentMonth);
        }

        protected override void Next()
        {
            SetMonth(vm.CurrentMonth.NextMonth());
            (ParentFragment as MealsFragment)?.DateChangedFromMonthView(vm.CurrentMonth);
        }

        public override List<Meal> GetSelectedMeals() => vm.Collection.GetObjects().Cast<Meal>().ToList();

        // Sets the current month and refetches the data
        // Also updates the weekday labels
        void SetMonth(DateTime date)
        {
            vm.SetMonth(date);
            UpdateHeader();
            Fetch();
        }

        void UpdateHeader()
        {
            headerText.Text = vm.CurrentMonth.ToMonthAndYearString();

            // GetDaysInWeek supplies the seven dates heading the columns. Children 0 to 6 of
            // WeekdayLabels must be TextViews, or the cast throws.
            var days = vm.CurrentMonth.GetDaysInWeek();
            for (int i = 0; i < 7; i++)
            {
                var label = (global::Android.Widget.TextView)WeekdayLabels.GetChildAt(i);
                var date = days[i];
                label.Text = date.ToShortDayOfWeekString();
            }
        }

        protected virtual void DayClicked(object sender, int position)
        {
            // position is the index of the tapped child in MealMonthView. It matches vm.Dates
            // because cell i is configured with Dates[i].
            var date = vm.Dates[position];
            vm.SelectedDate = date;
            UpdateSelectedDate(date);
            (ParentFragment as MealsFragment)?.DateChangedFromMonthView(date);
        }

        void UpdateSelectedDate(DateTime date)
        {
            // A date outside the visible days clears the list. ResetSelection runs after Meals is
            // replaced so that the selection is sized to the new meal count.
            var index = vm.Dates.IndexOf(date);
            if (index >= 0)
            {
                var groupInSection = vm.Collection.Sections[index];
                adapter.Meals = groupInSection.Objects.Cast<Meal>().ToList();
            }
            else adapter.Meals = new List<Meal>();

            adapter.ResetSelection();
            adapter.NotifyDataSetChanged();
        }

        void ConfigureCell(View view, int position)
        {
            // Pushes the date, that day's meals, month membership and selection state into the
            // cell; Invalidate then rebuilds its labels, and Activated marks the selected day.
            var cell = (MealMonthCell)view;
            var groupInSection = vm.Collection.Sections[position];
            var date = vm.Dates[position];
            cell.Date = date;
            cell.Meals = groupInSection.Objects.Cast<Meal>().ToList();
            cell.IsCurrentMonth = vm.CurrentMonth.IsSameMonth(date);
            cell.Activated = vm.SelectedDate != null && vm.SelectedDate.Value.IsSameDay(date);
            cell.Invalidate();
        }

        public override DateTime? GetSelectedDate()
        {
            return vm.SelectedDate;
        }

        #region Events

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of NewItems or OldItems is handled, so each event is treated as
            // a single meal. Replace refreshes the old and new meals' days, which are both updated
            // when they differ. Move refreshes the moved meal's day, and Reset reconfigures every
            // cell.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    UpdateMonthCellForMeal(e.NewItems[0] as Meal);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    UpdateMonthCellForMeal(e.OldItems[0] as Meal);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    UpdateMonthCellForMeal(e.OldItems[0] as Meal);
                    UpdateMonthCellForMeal(e.NewItems[0] as Meal);
                    break;
                case NotifyCollectionChangedAction.Move:
                    UpdateMonthCellForMeal(e.OldItems[0] as Meal);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RenderMonthView();
                    break;
            }
        }

        void UpdateMonthCellForMeal(Meal meal)
        {
            // Meals without a date have no cell. The date is matched by DateTime equality against
            // the visible dates, and the list below is refreshed when the meal's date equals the
            // selection, even if no cell matched.
            if (meal == null || meal.Date == null) return;

            var index = vm.Dates.IndexOf(meal.Date.Value);
            if (index >= 0)
            {
                var view = monthView.GetChildAt(index);
                ConfigureCell(view, index);
            }

            if (vm.SelectedDate != null && vm.SelectedDate == meal.Date)
                UpdateSelectedDate(vm.SelectedDate.Value);
        }

        void RenderMonthView()
        {
            // ChildCount is the 42 cells that MealMonthView creates, one per entry in vm.Dates.
            for (int i = 0; i < monthView.ChildCount; i++)
            {
                var view = monthView.GetChildAt(i);
                ConfigureCell(view, i);
            }
        }

        #endregion
    }
}
