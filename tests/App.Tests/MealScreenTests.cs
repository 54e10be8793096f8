using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Tabs;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Meals;
using Paprika.Android.Meals.Month;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Android.Views;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Xunit;
using static App.Tests.Screen;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// The Meal Plan and Menus sections (MealsFragment with its day, week and month views, the add-meal wizard,
	// EditMealFragment, MealTypesFragment, MenusFragment, MenuFragment, AddMenuItemFragment, EditMenuItemFragment)
	// driven as the user does on the phone.
	public class MealScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		readonly string tag = "m" + Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly Recipe recipe;
		Paprika.Shared.Models.Menu menu;

		public MealScreenTests()
		{
			recipe = new Recipe { Name = "Soup " + tag, Ingredients = "2 carrots", Created = DateTime.Now };
			Repository.Recipes.Save(recipe);
			// The default meal types, as the meal planner seeds them once per process (another test may have moved
			// the process to a fresh database since).
			var manager = typeof(Repository).Assembly.GetType("Paprika.Shared.Meals.MealManager");
			foreach (var type in Enum.GetValues<MealType.Default>())
				manager.GetMethod("GetDefaultMealType").Invoke(manager.GetProperty("Shared").GetValue(null), new object[] { type });
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		public void Dispose()
		{
			foreach (var meal in Repository.Meals.FetchAll(false).Where(m => m.RecipeUid == recipe.Uid || m.Name.EndsWith(tag)))
				meal.DeleteEntity();
			menu?.DeleteEntity();
			recipe.DeleteEntity();
			Host.Run();
			Host.Stop();
		}

		static string TypeOf(Meal meal) => Repository.MealTypes.FindByUid(meal.TypeUid)?.Name;

		static MealType Type(string name) => Repository.MealTypes.FetchMealTypes().First(t => t.DisplayName == name);

		Meal Planned(string name, DateTime day, string type)
		{
			var meal = new Meal { Name = name, Date = day, TypeUid = Type(type).Uid, OriginalType = (long)Type(type).OriginalType, RecipeUid = name == recipe.Name ? recipe.Uid : null };
			Repository.Meals.Save(meal);
			return meal;
		}

		Paprika.Shared.Models.Menu TwoDayMenu()
		{
			menu = new Paprika.Shared.Models.Menu { Name = "Menu " + tag, Days = 2 };
			Repository.Menus.Save(menu);
			Repository.MenuItems.Save(new MenuItem { Name = recipe.Name, RecipeUid = recipe.Uid, MenuUid = menu.Uid, Day = 1, TypeUid = Type("Dinner").Uid });
			Repository.MenuItems.Save(new MenuItem { Name = "Leftovers " + tag, MenuUid = menu.Uid, Day = 2 });
			return menu;
		}

		Fragment Section(int drawerId, string section)
		{
			var drawer = activity.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.NavigationView);
			drawer.PerformItemSelected(drawer.Menu.FindItem(drawerId));
			Host.Run();
			return (Fragment)((Navigator)activity.SupportFragmentManager.FindFragmentByTag(section)).ChildFragment;
		}

		MealsFragment Meals() => (MealsFragment)Section(Resource.Id.navigation_meal_plan, "Meals");

		// The day (0), week (1) or month (2) view after choosing its tab.
		static View Tab(MealsFragment meals, int tab)
		{
			meals.View.FindViewById<TabLayout>(Resource.Id.tabLayout).GetTabAt(tab).Select();
			Host.Run();
			return Shown(meals);
		}

		static View Shown(MealsFragment meals) => meals.ChildFragmentManager.FindFragmentById(Resource.Id.childContainer).View;

		static void Click(View screen, int id) { screen.FindViewById(id).PerformClick(); Host.Run(); }

		static IEnumerable<string> Texts(View v) => v is TextView t ? new[] { t.Text } :
			v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Texts(g.GetChildAt(i))) : Enumerable.Empty<string>();

		static View Row(View screen, string text)
		{
			var list = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).FirstOrDefault(r => Texts(r).Contains(text));
		}

		static void Tap(View screen, string text) { Row(screen, text).PerformClick(); Host.Run(); }

		// Taps the rows with these texts on the wizard's pages one after another, then Save.
		static void Wizard(Fragment host, string dialogTag, params string[] rows)
		{
			var wizard = host.FragmentManager.FindFragmentByTag(dialogTag).View;
			foreach (var text in rows)
				Tap(wizard, text);
			Menu(wizard, Resource.Id.toolbar, Resource.Id.saveButton);
		}

		// What the printer writes goes to the app's data folder.
		static string PrintFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Print");

		static AlertDialog Top => (AlertDialog)Dialog.Open.Last(d => d.IsShowing);

		// Plan a recipe for dinner and a note for lunch today; the day and week views list both and the month
		// view's cell for today holds both.
		[Fact]
		public void RecipeAndNotePlannedShowInDayWeekAndMonthViews()
		{
			var meals = Meals();
			var day = Tab(meals, 0);
			Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_add);
			Wizard(meals, "add_meal", "Recipe", recipe.Name, "Dinner");

			Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_add);
			var wizard = meals.FragmentManager.FindFragmentByTag("add_meal").View;
			Tap(wizard, "Note");
			var note = wizard.FindViewById<EditText>(Resource.Id.note);
			note.Text = "Salad " + tag;
			note.OnEditorAction(ImeAction.Done);
			Host.Run();
			Wizard(meals, "add_meal", "Lunch");

			Assert.NotNull(Row(day, recipe.Name));
			Assert.NotNull(Row(day, "Salad " + tag));
			Assert.Equal("Lunch", TypeOf(Repository.Meals.FetchAll(false).Single(m => m.Name == "Salad " + tag)));
			var week = Tab(meals, 1);
			Assert.NotNull(Row(week, recipe.Name));
			Assert.NotNull(Row(week, "Salad " + tag));
			var cells = Tab(meals, 2).FindViewById<ViewGroup>(Resource.Id.month_view);
			var today = Enumerable.Range(0, cells.ChildCount).Select(i => (MealMonthCell)cells.GetChildAt(i)).Single(c => c.Date == DateTime.Today);
			Assert.Contains(recipe.Name, today.Meals.Select(m => m.DisplayName));
			Assert.Contains("Salad " + tag, today.Meals.Select(m => m.DisplayName));
		}

		// Next and previous (buttons and swipes) move the day view a day and the week view a week.
		[Fact]
		public void NextPreviousAndSwipeMoveTheViews()
		{
			Planned("Tea " + tag, DateTime.Today.AddDays(1), "Snacks");
			var meals = Meals();
			var day = Tab(meals, 0);
			Click(day, Resource.Id.next_day_button);
			Assert.NotNull(Row(day, "Tea " + tag));
			((SwipeableLinearLayout)day).Callback.OnSwipeRight();
			Host.Run();
			Assert.Null(Row(day, "Tea " + tag));

			var week = Tab(meals, 1);
			((SwipeableLinearLayout)week).Callback.OnSwipeLeft();
			Host.Run();
			Assert.Equal(DateTime.Today.AddDays(7).ToWeekRangeString(), week.FindViewById<TextView>(Resource.Id.day_name).Text);
			Click(week, Resource.Id.prev_day_button);
			Assert.Equal(DateTime.Today.ToWeekRangeString(), week.FindViewById<TextView>(Resource.Id.day_name).Text);
		}

		// From the week view (no day chosen) a whole menu is planned from the date picked on saving: day 1's recipe
		// keeps its Dinner type, day 2's untyped note takes the chosen Lunch.
		[Fact]
		public void MenuPlannedFromThePickedDate()
		{
			TwoDayMenu();
			var meals = Meals();
			Tab(meals, 1);
			Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_add);
			Wizard(meals, "add_meal", "Menu", menu.Name, "Lunch");
			var picker = (DatePickerDialog)Top;
			var start = DateTime.Today.AddDays(7);
			picker.DatePicker.UpdateDate(start.Year, start.Month - 1, start.Day);
			picker.GetButton(-1).PerformClick();
			Host.Run();

			var planned = Repository.Meals.FetchMeals(new MealQuery { StartDate = start, EndDate = start.AddDays(2) }).ToList();
			var dinner = planned.Single(m => m.RecipeUid == recipe.Uid);
			Assert.Equal((start, "Dinner"), (dinner.Date.Value, TypeOf(dinner)));
			var lunch = planned.Single(m => m.Name == "Leftovers " + tag);
			Assert.Equal((start.AddDays(1), "Lunch"), (lunch.Date.Value, TypeOf(lunch)));
		}

		// The edit button of a planned note opens EditMealFragment; the new text and type are saved and shown.
		[Fact]
		public void NoteIsEdited()
		{
			Planned("Salad " + tag, DateTime.Today, "Lunch");
			var meals = Meals();
			var day = Tab(meals, 0);
			Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_edit);
			Row(day, "Salad " + tag).FindViewById(Resource.Id.edit_button).PerformClick();
			Host.Run();
			Top.View.FindViewById<EditText>(Resource.Id.note).Text = "Green salad " + tag;
			Top.View.FindViewById<Spinner>(Resource.Id.menu_item_type).SetSelection(Repository.MealTypes.FetchMealTypes().FindIndex(t => t.Name == "Dinner"));
			Top.GetButton(-1).PerformClick();
			Host.Run();

			Assert.NotNull(Row(day, "Green salad " + tag));
			Assert.Equal("Dinner", TypeOf(Repository.Meals.FetchAll(false).Single(m => m.Name == "Green salad " + tag)));
		}

		// A long press selects a meal and the action bar's delete removes it from the day.
		[Fact]
		public void MealIsDeleted()
		{
			Planned(recipe.Name, DateTime.Today, "Dinner");
			var meals = Meals();
			var day = Tab(meals, 0);
			Row(day, recipe.Name).PerformLongClick();
			Host.Run();
			Menu(meals.View, Resource.Id.actionbar, Resource.Id.menu_action_delete);
			Host.Run(500);

			Assert.Null(Row(day, recipe.Name));
			Assert.Empty(Repository.Meals.FetchMealsForRecipe(recipe.Uid));
		}

		// Tapping a planned recipe opens it on the recipe screen.
		[Fact]
		public void MealOpensItsRecipe()
		{
			Planned(recipe.Name, DateTime.Today, "Dinner");
			var meals = Meals();
			Tap(Tab(meals, 0), recipe.Name);

			var recipeScreen = ((Navigator)meals.ParentFragment).ChildFragment;
			Assert.Equal("RecipeFragment", recipeScreen.GetType().Name);
			Assert.Equal(recipe.Id, recipeScreen.Arguments.GetLong("id"));
		}

		// The week's meals' ingredients go to the grocery list, marked with the recipe.
		[Fact]
		public void WeekIngredientsGoToTheGroceryList()
		{
			Planned(recipe.Name, DateTime.Today, "Dinner");
			var meals = Meals();
			Tab(meals, 1);
			Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_add_grocery_list);
			Host.Run(500);
			Menu(meals.FragmentManager.FindFragmentByTag("choose_ingredients").View, Resource.Id.toolbar, Resource.Id.saveButton);

			var items = Repository.GroceryItems.FetchAll(false).Where(i => i.RecipeName == recipe.Name).ToList();
			Assert.Contains(items, i => i.Name.Contains("carrot"));
			foreach (var item in items) item.DeleteEntity();
		}

		// Print writes the week's plan; email hands the same plan to the mail app.
		[Fact]
		public void WeekIsPrintedAndEmailed()
		{
			Planned(recipe.Name, DateTime.Today, "Dinner");
			var meals = Meals();
			Tab(meals, 1);
			var printed = DateTime.Now.AddSeconds(-1);
			Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_print);
			var file = new DirectoryInfo(PrintFolder).GetFiles().Single(f => f.LastWriteTime >= printed);
			Assert.Contains(recipe.Name, File.ReadAllText(file.FullName));

			var output = Console.Out;
			var mail = new StringWriter();
			Console.SetOut(mail);
			try { Menu(meals.View, Resource.Id.toolbar, Resource.Id.action_email); }
			finally { Console.SetOut(output); }
			Assert.Contains("Dinner: " + recipe.Name, mail.ToString());
		}

		// The menu's screen, opened from the Menus list.
		Fragment OpenMenu()
		{
			var menus = Section(Resource.Id.navigation_menus, "Menus");
			Tap(menus.View, menu.Name);
			return ((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Menus")).ChildFragment;
		}

		// The menu's add goes through the wizard with a day page: a recipe with no meal type lands on day 2.
		[Fact]
		public void MenuItemIsAddedOnTheChosenDay()
		{
			TwoDayMenu();
			var screen = OpenMenu();
			Menu(screen.View, Resource.Id.toolbar, Resource.Id.add);
			Wizard(screen, "add_menu_item", "Recipe", recipe.Name, "None", "Day 2");

			var added = Repository.MenuItems.FetchMenuItemsForMenu(menu.Uid).Single(i => i.RecipeUid == recipe.Uid && i.Day == 2);
			Assert.Null(added.TypeUid);
			Assert.Equal(2, Enumerable.Range(0, screen.View.FindViewById<RecyclerView>(Resource.Id.recyclerView).ChildCount)
				.Count(i => Texts(screen.View.FindViewById<RecyclerView>(Resource.Id.recyclerView).GetChildAt(i)).Contains(recipe.Name)));
		}

		// A menu item's edit button opens EditMenuItemFragment (note, day, type); the action bar deletes an item
		// after confirmation.
		[Fact]
		public void MenuItemIsEditedAndDeleted()
		{
			TwoDayMenu();
			var screen = OpenMenu();
			Row(screen.View, "Leftovers " + tag).PerformLongClick();
			Host.Run();
			Row(screen.View, "Leftovers " + tag).FindViewById(Resource.Id.edit_button).PerformClick();
			Host.Run();
			Top.View.FindViewById<EditText>(Resource.Id.note).Text = "Stew " + tag;
			Top.View.FindViewById<Spinner>(Resource.Id.day).SetSelection(0);
			Top.GetButton(-1).PerformClick();
			Host.Run();
			var item = Repository.MenuItems.FetchMenuItemsForMenu(menu.Uid).Single(i => i.Name == "Stew " + tag);
			Assert.Equal(1, item.Day);

			Row(screen.View, "Stew " + tag).PerformLongClick();
			Menu(screen.View, Resource.Id.actionbar, Resource.Id.delete);
			Top.GetButton(-1).PerformClick();
			Host.Run(500);
			Assert.Null(Row(screen.View, "Stew " + tag));
			Assert.DoesNotContain(Repository.MenuItems.FetchMenuItemsForMenu(menu.Uid), i => i.Name == "Stew " + tag);
		}

		// In editing mode a Dinner item dragged from day 2 above day 1's Dinner recipe moves there, and the reopened
		// menu shows it in that place.
		[Fact]
		public void MenuItemIsDraggedToAnotherDay()
		{
			TwoDayMenu();
			Repository.MenuItems.Save(new MenuItem { Name = "Roast " + tag, MenuUid = menu.Uid, Day = 2, TypeUid = Type("Dinner").Uid });
			var screen = OpenMenu().View;
			Row(screen, "Roast " + tag).PerformLongClick();
			Host.Run();
			var list = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			var adapter = (RecyclerAdapter)list.GetAdapter();
			adapter.OnItemMove(list.IndexOfChild(Row(screen, "Roast " + tag)), list.IndexOfChild(Row(screen, recipe.Name)));
			adapter.OnClear();
			Host.Run();
			var expected = new[] { "Day 1", "Roast " + tag, recipe.Name, "Day 2", "Leftovers " + tag };
			IEnumerable<string> Shown() => Enumerable.Range(0, list.ChildCount).Select(i => Texts(list.GetChildAt(i)).Last());
			Assert.Equal(expected, Shown());
			// The first back ends editing mode, the second returns to the Menus list.
			for (var i = 0; i < 2; i++) { activity.OnBackPressed(); Host.Run(); }
			list = OpenMenu().View.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			Assert.Equal(expected, Shown());
		}

		// Print writes the menu by day; tapping its recipe opens the recipe screen.
		[Fact]
		public void MenuIsPrintedAndOpensItsRecipe()
		{
			TwoDayMenu();
			var screen = OpenMenu();
			Menu(screen.View, Resource.Id.toolbar, Resource.Id.print);
			var html = File.ReadAllText(Path.Combine(PrintFolder, menu.Name + ".html"));
			Assert.Contains(recipe.Name, html);
			Assert.Contains("Leftovers " + tag, html);

			Tap(screen.View, recipe.Name);
			var recipeScreen = ((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Menus")).ChildFragment;
			Assert.Equal(recipe.Id, ((Fragment)recipeScreen).Arguments.GetLong("id"));
		}

		// A menu's edit button opens EditMenuFragment (name, days); dragging a menu above another saves the order.
		[Fact]
		public void MenuIsEditedAndReordered()
		{
			var first = new Paprika.Shared.Models.Menu { Name = "First " + tag, Days = 1, OrderFlag = Repository.Menus.NextOrderFlag() };
			Repository.Menus.Save(first);
			TwoDayMenu();
			menu.OrderFlag = first.OrderFlag + 1;
			Repository.Menus.Save(menu);
			var menus = Section(Resource.Id.navigation_menus, "Menus").View;
			Row(menus, menu.Name).PerformLongClick();
			Host.Run();
			Row(menus, menu.Name).FindViewById(Resource.Id.edit_button).PerformClick();
			Host.Run();
			Top.View.FindViewById<EditText>(Resource.Id.name).Text = "Week " + tag;
			Top.View.FindViewById<Spinner>(Resource.Id.days).SetSelection(6);
			Top.GetButton(-1).PerformClick();
			Host.Run();
			menu = Repository.Menus.FindById(menu.Id);
			Assert.Equal(("Week " + tag, 7L), (menu.Name, menu.Days));

			var list = menus.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			var from = list.IndexOfChild(Row(menus, menu.Name));
			var adapter = (RecyclerAdapter)list.GetAdapter();
			adapter.OnItemMove(from, list.IndexOfChild(Row(menus, first.Name)));
			adapter.OnClear();
			Host.Run();
			Assert.True(Repository.Menus.FindById(menu.Id).OrderFlag < Repository.Menus.FindById(first.Id).OrderFlag);
			first.DeleteEntity();
		}

		// Settings' Meal Types row opens MealTypesFragment: a new type gets its name and colour, can be dragged to
		// the top, and is deleted after confirmation.
		[Fact]
		public void MealTypeIsAddedReorderedAndDeleted()
		{
			var settings = (AndroidX.Preference.PreferenceFragmentCompat)Section(Resource.Id.navigation_settings, "Settings");
			settings.FindPreference("MealTypes").PerformClick();
			Host.Run();
			var screen = ((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Settings")).ChildFragment.View;
			Menu(screen, Resource.Id.toolbar, Resource.Id.add);
			Top.View.FindViewById<EditText>(Resource.Id.name).Text = "Brunch " + tag;
			Top.View.FindViewById<Spinner>(Resource.Id.color).SetSelection(4);
			Top.GetButton(-1).PerformClick();
			Host.Run();
			Assert.Equal(MealType.Colors[4].Hex, Type("Brunch " + tag).Color);

			var list = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			var adapter = (RecyclerAdapter)list.GetAdapter();
			adapter.OnItemMove(list.IndexOfChild(Row(screen, "Brunch " + tag)), 0);
			adapter.OnClear();
			Host.Run();
			Assert.Equal("Brunch " + tag, Repository.MealTypes.FetchMealTypes()[0].Name);

			Row(screen, "Brunch " + tag).PerformLongClick();
			Host.Run();
			Menu(screen, Resource.Id.actionbar, Resource.Id.delete);
			Top.GetButton(-1).PerformClick();
			Host.Run(500);
			Assert.Null(Row(screen, "Brunch " + tag));
			Assert.DoesNotContain(Repository.MealTypes.FetchMealTypes(), t => t.Name == "Brunch " + tag);
		}
	}
}
