/*
 * Loads the meals of one week, sectioned by day. SetWeek stores the week's date and sets the query
 * to run from the first day of that week to the end of its last day. It also records the
 * week-start setting so the fragment can tell when that setting later changes.
 */
using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;

namespace Paprika.Android.Meals.Week
{
  public class MealWeekViewModel : FetchedViewModel<Meal>
  {
    public DateTime CurrentWeek { get; set; } // Maintains the date of the current week being viewed
    public DayOfWeek WeekStartDay { get; set; } // Changes as user settings do

    public MealQuery Query { get; set; } = new MealQuery ();

    public MealWeekViewModel ()
    {
      SetWeek (DateTime.Today);
      WeekStartDay = Date.WeekStartDay;
    }

    protected override void PerformLoad ()
    {
      IEnumerable<Meal> allMeals = Repository.Meals.FetchMeals (Query);
      var fc = new FetchedMealCollection (Query);
      fc.SectionNameCallback = o => ((Meal)o).DateTitle;
      // Dates are taken from the week rather than from the fetched meals, and the adapter reads
      // header dates from this list by section index.
      fc.Dates = CurrentWeek.GetDaysInWeek ();
      fc.ProcessResults (allMeals);
      Collection = fc;
    }

    public void SetWeek (DateTime date)
    {
      CurrentWeek = date;
      Query.StartDate = CurrentWeek.FirstDayOfWeek ();
      Query.EndDate = CurrentWeek.LastDayOfWeek ().EndOfDay ();
      WeekStartDay = Date.WeekStartDay;
    }
  }
}
