/*
 * Shows one day's meals in a list with editable sections, a header with the long date, and
 * previous/next navigation that moves one day at a time. The day comes from the constructor's
 * "date" argument on first creation or from saved state after recreation, and it is written back
 * on save. Changing the day updates the view model and the header, then refetches. Each completed
 * fetch builds a new adapter over the view model's collection. Day changes made here are also
 * reported to the parent meals fragment.
 */
using System;
using AndroidX.RecyclerView.Widget;
using System.Linq;
using Android.Views;
using Android.OS;
using Paprika.Shared.Utils;
using Paprika.Android.Base;
using Paprika.Shared.Extensions;
using System.Collections.Generic;
using Paprika.Shared.Models;
using Paprika.Android.Views;

namespace Paprika.Android.Meals.Day
{
    public class MealDayFragment : BaseMealFragment<MealDayAdapter, MealDayViewModel>
    {
        public MealDayFragment() { }
        /// <summary>
        /// Stores the day as a POSIX string under "date" so that a fragment recreated through the
        /// empty constructor still finds it in Arguments.
        /// </summary>
        public MealDayFragment(DateTime date)
        {
            var args = new Bundle();
            args.PutString("date", Paprika.Shared.Utils.Date.ToPosix(date));
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_meal_day, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            recyclerView.AddItemDecoration(new EmptySectionItemDecoration());

            // Must run before the day is applied below, since every branch after it reads or
            // writes vm.
            SetupViewModel();

            if (Arguments != null && Arguments.ContainsKey("date"))
            {
                vm.SetDay(Paprika.Shared.Utils.Date.FromPosix(Arguments.GetString("date")) ?? DateTime.Today);
                // Removing the argument means a later view creation without saved state keeps the
                // current day instead of going back to the day the fragment was created with. A
                // view model that has already loaded is refetched for the new day.
                Arguments.Remove("date");
                if (vm.IsLoaded) Fetch();
            }
            else if (savedInstanceState != null)
            {
                // A null result from FromPosix falls back to today.
                if (savedInstanceState.ContainsKey("current_day")) vm.SetDay(Paprika.Shared.Utils.Date.FromPosix(savedInstanceState.GetString("current_day")) ?? DateTime.Today);
            }

            UpdateHeader();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (vm != null) outState.PutString("current_day", Paprika.Shared.Utils.Date.ToPosix(vm.CurrentDay));
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();

            // Set/setup the Adapter
            adapter = new MealDayAdapter(vm.Collection);
            // A new adapter is built on every completed fetch, so these settings are applied again
            // each time rather than once.
            adapter.AllowEditing = true;
            adapter.Callback = this;
            adapter.ShowsEmptySections = true;
            recyclerView.SetAdapter(adapter);
        }

        protected override void Prev()
        {
            SetDay(vm.CurrentDay.PreviousDay());
            (ParentFragment as MealsFragment).DateChangedFromDayView(vm.CurrentDay);
        }

        protected override void Next()
        {
            SetDay(vm.CurrentDay.NextDay());
            (ParentFragment as MealsFragment).DateChangedFromDayView(vm.CurrentDay);
        }

        public override List<Meal> GetSelectedMeals() => vm.Collection.GetObjects().Cast<Meal>().ToList();

        // Sets the current day and refetches the data
        void SetDay(DateTime date)
        {
            vm.SetDay(date);
            UpdateHeader();
            Fetch();
        }

        void UpdateHeader()
        {
            headerText.Text = vm.CurrentDay.ToLongDateString();
        }

        public override DateTime? GetSelectedDate()
        {
            return vm.CurrentDay;
        }
    }
}
