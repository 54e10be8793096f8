/*
 * Declares day, week and month meal views, plus the editing, deletion and selection members a meal
 * view implements; the selected date may be null.
 */
using System;
using System.Collections.Generic;
using Paprika.Shared.Models;

namespace Paprika.Android.Meals
{
	public enum MealViewType
	{
		Day,
		Week,
		Month
	}

	public interface MealViewFragment
	{
		void ShowActionBar();

		void StartEditing();
		void EndEditing();
		void DeleteSelectedItems();

		List<Meal> GetSelectedMeals();
		DateTime? GetSelectedDate();
    }
}
