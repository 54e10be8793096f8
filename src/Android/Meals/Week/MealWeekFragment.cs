/*
 * Shows one week of meals and lets the user step between weeks. On view creation the week comes,
 * in order of preference, from the "date" argument, then the saved "current_week" state.
 * Otherwise, if the week-start setting has changed, the view model's current week is recomputed.
 * Dates travel through bundles as POSIX strings. Each completed fetch builds a fresh adapter over
 * the view model's collection, and Prev and Next move one week, refetch and report the new week to
 * the parent MealsFragment.
 */
using Android.OS;
using Android.Views;
using Paprika.Android.Base;
using Paprika.Android.Views;
using Paprika.Shared.Database;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Android.Meals.Week
{
  public class MealWeekFragment : BaseMealFragment<MealWeekAdapter, MealWeekViewModel>
  {
    public MealWeekFragment ()
    {
    }

    public MealWeekFragment (DateTime date)
    {
      var b = new Bundle ();
      b.PutString ("date", Date.ToPosix (date));
      Arguments = b;
    }

    public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
      inflater.Inflate (Resource.Layout.fragment_meal_week, container, attachToRoot: false);

    public override void OnViewCreated (View view, Bundle savedInstanceState)
    {
      base.OnViewCreated (view, savedInstanceState);
      recyclerView.AddItemDecoration (new EmptySectionItemDecoration ());
      SetupViewModel ();

      // The argument is removed after use so that a later view recreation falls back to saved
      // state instead of resetting to the first date; an unparseable date falls back to today.
      if (Arguments != null && Arguments.ContainsKey ("date")) {
        vm.SetWeek (Date.FromPosix (Arguments.GetString ("date")) ?? DateTime.Today);
        Arguments.Remove ("date");
        // If the view model has not loaded yet, no fetch is issued here.
        if (vm.IsLoaded) {
          Fetch ();
        }
      } else if (savedInstanceState != null && savedInstanceState.ContainsKey ("current_week")) {
        vm.SetWeek (Date.FromPosix (savedInstanceState.GetString ("current_week")) ?? DateTime.Today);
      } else if (vm.IsLoaded && vm.WeekStartDay != Date.WeekStartDay) {
        vm.SetWeek (vm.CurrentWeek);
        Fetch ();
      }

      UpdateHeader ();
    }

    public override void OnSaveInstanceState (Bundle outState)
    {
      base.OnSaveInstanceState (outState);
      if (vm != null) {
        outState.PutString ("current_week", Date.ToPosix (vm.CurrentWeek));
      }
    }

    protected override void FetchComplete ()
    {
      base.FetchComplete ();
      adapter = new MealWeekAdapter (vm.Collection);
      adapter.AllowEditing = true;
      adapter.Callback = this;
      adapter.ShowsEmptySections = true;
      recyclerView.SetAdapter (adapter);
    }

    protected override void Prev ()
    {
      SetWeek (vm.CurrentWeek.PreviousWeek ());
      (ParentFragment as MealsFragment).DateChangedFromWeekView (vm.CurrentWeek);
    }

    protected override void Next ()
    {
      SetWeek (vm.CurrentWeek.NextWeek ());
      (ParentFragment as MealsFragment).DateChangedFromWeekView (vm.CurrentWeek);
    }

    /// <summary>
    /// Treats every object in the shown week's collection as selected.
    /// </summary>
    public override List<Meal> GetSelectedMeals () => vm.Collection.GetObjects ().Cast<Meal> ().ToList ();

    void SetWeek (DateTime date)
    {
      vm.SetWeek (date);
      UpdateHeader ();
      Fetch ();
    }

    void UpdateHeader () => headerText.Text = vm.CurrentWeek.ToWeekRangeString ();
  }
}
