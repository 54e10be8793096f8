/*
 * Holds the month screen's state: the month shown, the 42 visible dates, the selected day and the
 * week start day the dates were built with. SetMonth keeps Dates and the meal query range in step,
 * and PerformLoad fetches meals in that range into a collection given the same Dates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Paprika.Android.Base;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Android.Meals.Month
{
    public class MealMonthViewModel : FetchedViewModel<Meal>
    {
        public DateTime CurrentMonth { get; set; }
        public DateTime? SelectedDate { get; set; }
        public List<DateTime> Dates { get; set; }
        public DayOfWeek WeekStartDay { get; set; }

        public MealQuery Query { get; set; } = new MealQuery();

        public MealMonthViewModel()
        {
            // Default to current date and month
            SetMonth(DateTime.Today);
            SelectedDate = DateTime.Today;
            WeekStartDay = Paprika.Shared.Utils.Date.WeekStartDay;
        }

        protected override void PerformLoad()
        {
            var meals = Repository.Meals.FetchMeals(Query);
            var collection = new FetchedMealCollection(Query);
            collection.SectionNameCallback = (object o) => { return ((Meal)o).DateTitle; };
            collection.Dates = Dates;
            collection.ProcessResults(meals);
            Collection = collection;
        }

        // Sets the current month and updates the Dates and date query range to match
        public void SetMonth(DateTime date)
        {
            this.CurrentMonth = date;
            // Dates always spans 42 days from the first visible day, and the query runs from its
            // first day to the end of its last day, so meals on the leading and trailing days of
            // neighbouring months are fetched too. WeekStartDay records the setting used, and the
            // fragment compares it to detect a change.
            Dates = date.FirstVisibleDayOfMonth().ListOfDates(42);
            Query.StartDate = Dates.First();
            Query.EndDate = Dates.Last().EndOfDay();
            WeekStartDay = Paprika.Shared.Utils.Date.WeekStartDay;
        }
    }
}
