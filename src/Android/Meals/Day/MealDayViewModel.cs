/*
 * Loads the meals of a single day, grouped into sections by meal type. SetDay sets both the
 * current day and the query range, and PerformLoad fetches with that query and publishes the
 * result as Collection.
 */
using Paprika.Android.Base;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using System;

namespace Paprika.Android.Meals.Day
{
    public class MealDayViewModel : FetchedViewModel<Meal>
    {
        public DateTime CurrentDay { get; set; }
        /// <summary>
        /// Shared with every load; SetDay narrows its range to one day.
        /// </summary>
        public MealQuery Query { get; set; } = new MealQuery();

        public MealDayViewModel()
        {
            // Starts on today so the first load has a valid range.
            SetDay(DateTime.Today);
        }

        protected override void PerformLoad()
        {
            var meals = Repository.Meals.FetchMeals(Query);
            var mealCollection = new FetchedMealDayCollection(Query);
            // Each meal's section is named from its meal type title.
            mealCollection.SectionNameCallback = o => ((Meal)o).MealTypeTitle;
            mealCollection.ProcessResults(meals);
            Collection = mealCollection;
        }

        /// <summary>
        /// Only updates the day and the query; the list changes on the next load.
        /// </summary>
        public void SetDay(DateTime date)
        {
            CurrentDay = date;
            Query.StartDate = date.StartOfDay();
            Query.EndDate = date.EndOfDay();
        }
    }
}
