/*
 * Hosts the day, week and month meal views as child fragments in one container, switched by a tab
 * bar. Tab positions are cast directly to MealViewType, so the tab order must match the enum. Each
 * child is tagged with its enum name and is detached rather than removed when another tab is
 * chosen. Toolbar actions act on whichever child is current, through MealViewFragment. A date
 * change in one view is copied into the arguments of the others.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

using Paprika.Android.Base;
using Paprika.Android.Meals.Day;
using Paprika.Android.Meals.Month;
using Paprika.Android.Meals.Week;
using Paprika.Android.Meals.Wizard;
using Paprika.Android.Recipes;
using Paprika.Android.Utils;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

using Google.Android.Material.Tabs;

namespace Paprika.Android.Meals
{
	using Settings = Paprika.Shared.Utils.Settings;
	public class MealsFragment : BaseFragment
	{
		private TabLayout tabLayout;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{  
			return inflater.Inflate(Resource.Layout.fragment_meals, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			if (ShowMenuButton)
			{
				SetNavigationMode(NavigationMode.Menu);
			}

			toolbar.InflateMenu(Resource.Menu.meals);
			actionbar.InflateMenu(Resource.Menu.action_item);

			tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
			// The saved setting serves as both tab index and enum value. The first tab is shown
			// without a back-stack entry, and the handler is attached only after selecting it, so
			// this selection bypasses TabSelected.
			MealViewType selectedIndex = (MealViewType)Settings.MealPlannerView;

			SelectTab(selectedIndex, false);
			tabLayout.GetTabAt((int)selectedIndex).Select();
			tabLayout.TabSelected += TabSelected;
		}

		protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
				case Resource.Id.action_add:
					AddClicked();
					break;
				case Resource.Id.action_print:
					PrintClicked();
					break;
				case Resource.Id.action_email:
					EmailClicked();
					break;
				case Resource.Id.action_add_grocery_list:
					AddToGroceryListClicked();
					break;
				case Resource.Id.action_edit:
					EditClicked();
					break;
			}
		}

		private void AddClicked()
		{
			DateTime? date = GetSelectedDate();

			new AddMealFragment(date).Show(FragmentManager, "add_meal");
		}

		private void PrintClicked()
		{
			List<Meal> meals = GetSelectedMeals();
			// Print and email both use the localized meal plan label followed by the selected
			// meals' date range in parentheses.
			string title = Localized.MealPlan + " (" + Meal.DateRange(meals) + ")";
			string html = Html.MealHtml(meals, false);

			Printer.Shared.PrintHtml(this.Context, html, title);
		}

		private void EmailClicked()
		{
			List<Meal> meals = GetSelectedMeals();
			string subject = Localized.MealPlan + " (" + Meal.DateRange(meals) + ")";
			string body = Html.MealHtml(meals, true);

			Mail.Send(this.Context, subject, body, null, null, null);
		}

		private void AddToGroceryListClicked()
		{
			List<Meal> meals = GetSelectedMeals();

			new Groceries.ChooseIngredientsFragment(meals).Show(FragmentManager, "choose_ingredients");
		}

		private void EditClicked()
		{
			(GetCurrentFragment() as MealViewFragment)?.ShowActionBar();
		}

		private void TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
		{
			// The setting is written only when the position changed, and each tab switch made here
			// adds a back-stack entry.
			if (Settings.MealPlannerView != e.Tab.Position)
			{
				Settings.MealPlannerView = e.Tab.Position;
			}
			SelectTab((MealViewType)e.Tab.Position, true);
		}

		/// <summary>
		/// Ending the action bar also ends editing in the current child, and DeleteClicked relies
		/// on this after deleting.
		/// </summary>
		public override void HideActionBar()
		{
			base.HideActionBar();
			(GetCurrentFragment() as MealViewFragment)?.EndEditing();
		}

		protected override void ActionItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.menu_action_delete)
			{
				DeleteClicked();
			}
		}

		protected virtual void DeleteClicked()
		{
			(GetCurrentFragment() as MealViewFragment)?.DeleteSelectedItems();
			HideActionBar();
		}

		public void UpdateMealActionBarTitle(string title)
		{
			actionbar.Title = title;
		}

		public List<Meal> GetSelectedMeals()
		{
			// Returns null when no child is shown or the child is not a MealViewFragment.
			return (GetCurrentFragment() as MealViewFragment)?.GetSelectedMeals();
		}

		public DateTime? GetSelectedDate()
		{
			return (GetCurrentFragment() as MealViewFragment)?.GetSelectedDate();
		}

		public void ShowRecipe(long recipeId)
		{
			Bundle args = new Bundle();
			args.PutLong("id", recipeId);
			RecipeFragment fragment = new RecipeFragment();
			fragment.Arguments = args;

			(ParentFragment as Navigator)?.ShowFragment(fragment, null);
		}

		private Fragment SelectTab(MealViewType type, bool addToBackStack)
		{
			Fragment currentFragment = GetCurrentFragment();

			// Choosing the view already shown does nothing. This also keeps the tab sync in
			// BackPressed from pushing another back-stack entry.
			if (currentFragment?.Tag == type.ToString())
			{
				return currentFragment;
			}

			FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();

			if (currentFragment != null)
			{
				// Detaching keeps the old view registered under its tag, so GetFragment can find
				// and reattach it later.
				transaction.Detach(currentFragment);
			}

			Fragment newFragment = GetFragment(type);

			if (newFragment != null)
			{
				transaction.Attach(newFragment);
			}
			else
			{
				// On the first visit, the view is created for StartDate and added with its enum
				// name as tag, for example "Week" for MealViewType.Week.
				newFragment = CreateFragment(type);

				transaction.Add(Resource.Id.childContainer, newFragment, type.ToString());
			}

			if (addToBackStack)
			{
				transaction.AddToBackStack(null);
			}
			transaction.Commit();

			return newFragment;
		}

		private Fragment GetCurrentFragment()
		{
			return ChildFragmentManager.FindFragmentById(Resource.Id.childContainer);
		}

		private Fragment GetFragment(MealViewType type)
		{
			return ChildFragmentManager.FindFragmentByTag(type.ToString());
		}

		private Fragment CreateFragment(MealViewType type)
		{
			switch (type)
			{
				case MealViewType.Day:
					return new MealDayFragment(StartDate);
				case MealViewType.Week:
					return new MealWeekFragment(StartDate);
				case MealViewType.Month:
					return new MealMonthFragment(StartDate);
				default:
					return null;
			}
		}

		public override bool BackPressed()
		{
			if (base.BackPressed())
			{
				return true;
			}

			// One tab switch is undone, and then the tab bar is moved to match the fragment now
			// shown.
			if (ChildFragmentManager.BackStackEntryCount > 0)
			{
				ChildFragmentManager.PopBackStackImmediate();

				if (GetCurrentFragment() is MealDayFragment)
				{
					tabLayout.GetTabAt((int)MealViewType.Day).Select();
				}
				else if (GetCurrentFragment() is MealWeekFragment)
				{
					tabLayout.GetTabAt((int)MealViewType.Week).Select();
				}
				else if (GetCurrentFragment() is MealMonthFragment)
				{
					tabLayout.GetTabAt((int)MealViewType.Month).Select();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// The date new child views start from. It begins as today and follows the latest date
		/// change from any view.
		/// </summary>
		private DateTime StartDate = DateTime.Today;

		public void DateChangedFromMonthView(DateTime date)
		{
			// The date, converted with Date.ToPosix, is stored under "date" in the arguments of
			// the existing day and week views. Views not yet created get it through StartDate
			// instead.
			StartDate = date;

			{
				Fragment fragment = GetFragment(MealViewType.Day);

				if (fragment != null)
				{
					fragment.Arguments.PutString("date", Date.ToPosix(date));
				}
			}
			{
				Fragment fragment = GetFragment(MealViewType.Week);

				if (fragment != null)
				{
					fragment.Arguments.PutString("date", Date.ToPosix(date));
				}
			}
		}

		public void DateChangedFromWeekView(DateTime date)
		{
			// This mirrors the month-view handler but updates the day and month views.
			StartDate = date;

			{
				Fragment fragment = GetFragment(MealViewType.Day);

				if (fragment != null)
				{
					fragment.Arguments.PutString("date", Date.ToPosix(date));
				}
			}
			{
				Fragment fragment = GetFragment(MealViewType.Month);

				if (fragment != null)
				{
					fragment.Arguments.PutString("date", Date.ToPosix(date));
				}
			}
		}

		public void DateChangedFromDayView(DateTime date)
		{
			// This updates the week and month views.
			StartDate = date;

			{
				Fragment fragment = GetFragment(MealViewType.Week);

				if (fragment != null)
				{
					fragment.Arguments.PutString("date", Date.ToPosix(date));
				}
			}
			{
				Fragment fragment = GetFragment(MealViewType.Month);

				if (fragment != null)
				{
					fragment.Arguments.PutString("date", Date.ToPosix(date));
				}
			}
		}
	}
}
