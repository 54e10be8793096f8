/*
 * UI tests that drive the grocery list, lists, aisles and add-from-recipe screens through the
 * hosted activity. They tap rows, menus and dialog buttons and then check both the shown rows and
 * the repositories. Every step that changes the UI is followed by Host.Run, and background work is
 * awaited with Until. The constructor gives each test a fresh list and opens it. Dispose deletes
 * everything whose name starts with the test's tag and restores the four grocery settings it
 * overwrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Groceries;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Xunit;
using static App.Tests.Screen;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// The Groceries section (GroceryListFragment, GroceryListsFragment and their dialogs), the Aisles screen and
	// ChooseIngredientsFragment from a recipe, driven as the user does on the phone. Each test works on a list of its own.
	public class GroceryScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		/// <summary>
		/// "x" plus eight hex digits prefixes every list name and pantry ingredient a test makes,
		/// so Dispose finds exactly those; names like tag + " party" match too.
		/// </summary>
		readonly string tag = "x" + Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the user's values from
		/// before they are overwritten.
		/// </summary>
		readonly string oldViewed = Settings.LastViewedGroceryList, oldUsed = Settings.LastUsedGroceryList;
		readonly int oldFilter = Settings.GroceryListPurchasedFilter, oldSort = Settings.GrocerySortOrder;
		readonly GroceryList list;

		public GroceryScreenTests()
		{
			list = new GroceryList { Name = tag, OrderFlag = Repository.GroceryLists.NextOrderFlag() };
			Repository.GroceryLists.Save(list);
			// Marking the new list as last viewed and used is what makes the Groceries section
			// open it rather than another list.
			Settings.LastViewedGroceryList = Settings.LastUsedGroceryList = list.Uid;
			// Zero filter and zero sort give the aisle-grouped, unfiltered rows that the
			// assertions expect.
			Settings.GroceryListPurchasedFilter = Settings.GrocerySortOrder = 0;
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
			// Opens Groceries through the drawer, as the user does, once the activity has started.
			Section(Resource.Id.navigation_grocery_list);
		}

		public void Dispose()
		{
			// The host is stopped before deleting, so screens no longer react to the removals.
			Host.Stop();
			foreach (var l in Repository.GroceryLists.FetchLists().Where(l => l.Name.StartsWith(tag)))
			{
				// Items are deleted before their list, so none is left pointing at a deleted list.
				Items(l).ForEach(i => i.DeleteEntity());
				l.DeleteEntity();
			}
			foreach (var item in Repository.PantryItems.Fetch(new PantryItemQuery()).Where(i => i.Ingredient.StartsWith(tag)))
				item.DeleteEntity();
			Settings.LastViewedGroceryList = oldViewed;
			Settings.LastUsedGroceryList = oldUsed;
			Settings.GroceryListPurchasedFilter = oldFilter;
			Settings.GrocerySortOrder = oldSort;
		}

		void Section(int id)
		{
			var drawer = activity.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.NavigationView);
			// Selecting the menu item goes through the drawer's listener; Host.Run then lets the
			// fragment transaction finish.
			drawer.PerformItemSelected(drawer.Menu.FindItem(id));
			Host.Run();
		}

		Fragment Split => activity.SupportFragmentManager.FindFragmentByTag("Groceries");
		/// <summary>
		/// Looked up on each access because switching lists replaces the detail fragment, so a
		/// cached view would be stale.
		/// </summary>
		View Screen => Split.ChildFragmentManager.FindFragmentById(Resource.Id.frame_detail).View;
		string Title => Screen.FindViewById<Button>(Resource.Id.title_button).Text;

		static List<GroceryItem> Items(GroceryList l) => Repository.GroceryItems.Fetch(new GroceryItemQuery { List = l }).ToList();
		List<string> Pantry => Repository.PantryItems.Fetch(new PantryItemQuery()).Select(i => i.Ingredient).Where(i => i.StartsWith(tag)).ToList();

		static IEnumerable<View> Rows(View screen)
		{
			var rv = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			// Only children the RecyclerView has laid out are returned, so a row scrolled off
			// screen is not found.
			return Enumerable.Range(0, rv.ChildCount).Select(rv.GetChildAt);
		}

		/// <summary>
		/// Returns null when the row has no view with that id, which is how Shown tells header rows
		/// from item rows.
		/// </summary>
		static string Text(View row, int id) => row.FindViewById<TextView>(id)?.Text;
		/// <summary>
		/// A header row yields its aisle or group name. An item row yields its quantity and text,
		/// e.g. "3 cups milk"; Trim drops the space when the quantity is empty.
		/// </summary>
		List<string> Shown => Rows(Screen).Select(r => Text(r, Resource.Id.nameView) ?? (Text(r, Resource.Id.quantity) + " " + Text(r, Resource.Id.text)).Trim()).ToList();
		/// <summary>
		/// First throws when no row has that text, so looking a row up also asserts that it is
		/// shown.
		/// </summary>
		View Row(string ingredient) => Rows(Screen).First(r => Text(r, Resource.Id.text) == ingredient);
		static View Row(View screen, int id, string text) => Rows(screen).First(r => Text(r, id) == text);

		void Add(string text)
		{
			var field = Screen.FindViewById<AutoCompleteTextView>(Resource.Id.add_text);
			field.Text = text;
			// Fires Done as the keyboard's Enter key would; setting Text alone adds nothing.
			field.OnEditorAction(ImeAction.Done);
			Host.Run();
		}

		void Check(string ingredient) { Row(ingredient).FindViewById<CheckBox>(Resource.Id.purchased).Checked = true; Host.Run(); }

		void Select(string ingredient) { Row(ingredient).PerformLongClick(); Host.Run(); }

		/// <summary>
		/// The newest dialog still showing, so a dialog opened from another dialog is the one
		/// pressed.
		/// </summary>
		static AlertDialog Top => (AlertDialog)Dialog.Open.Last(d => d.IsShowing);
		/// <summary>
		/// which is an Android dialog button constant: -1 positive, -2 negative, -3 neutral.
		/// </summary>
		static void Press(int which) { Top.GetButton(which).PerformClick(); Host.Run(); }
		static void Pick(int item) { Top.PerformItemClick(item); Host.Run(); }
		static void Type(string text) => Top.View.FindViewById<EditText>(Resource.Id.input_name).Text = text;

		// Background work (clear, moves) ends with the rows updated.
		static void Until(Func<bool> done) { for (var i = 0; i < 50 && !done(); i++) Host.Run(100); }

		View OpenLists()
		{
			// The title button opens the lists screen inside the same split fragment, under the
			// tag "grocery_lists".
			Screen.FindViewById<Button>(Resource.Id.title_button).PerformClick();
			Host.Run();
			return Split.ChildFragmentManager.FindFragmentByTag("grocery_lists").View;
		}

		// Typed items go under their aisles, a second milk is added to the first, typing suggests ingredients; Enter on
		// empty text adds nothing.
		[Fact]
		public void TypedItemsGoUnderTheirAislesAndConsolidate()
		{
			Add("");
			Assert.Empty(Items(list));
			Add("2 cups milk");
			Add("1 onion");
			Add("1 cup milk");
			// The second milk is merged into the first, 2 + 1 cups, rather than shown as its own
			// row.
			Assert.Equal(new[] { "Dairy", "3 cups milk", "Produce", "1 onion" }, Shown);

			var field = Screen.FindViewById<AutoCompleteTextView>(Resource.Id.add_text);
			field.Text = "oni";
			Host.Run();
			// The suggestion comes from the adapter's results after a Host.Run, not from a popup
			// row.
			Assert.Contains("onions", ((GroceryAutocompleteAdapter)field.Adapter).Results);
		}

		// "Clear Purchased" removes only the checked items.
		[Fact]
		public void ClearPurchasedRemovesOnlyCheckedItems()
		{
			Add("2 cups milk");
			Add("1 onion");
			Check("onion");
			Menu(Screen, Resource.Id.toolbar, Resource.Id.clear);
			// The neutral button starts the clear; Until then waits for the background delete.
			Press(-3);
			Until(() => Items(list).Count == 1);
			Assert.Equal("milk", Items(list).Single().Ingredient);
			Assert.Equal(new[] { "Dairy", "2 cups milk" }, Shown);
		}

		// Purchased items, then the selected one, then all the rest go to the pantry and leave the list.
		[Fact]
		public void ItemsMoveToThePantry()
		{
			Add(tag + " rice");
			Add(tag + " beans");
			Add(tag + " oats");
			Check(tag + " beans");
			Menu(Screen, Resource.Id.toolbar, Resource.Id.pantry);
			// Here the neutral button moves only the purchased item; the later positive press at
			// the third step moves everything left.
			Press(-3);
			Until(() => Pantry.Count == 1);
			Assert.Equal(new[] { tag + " beans" }, Pantry);

			Select(tag + " rice");
			// The long click put the action bar in selection mode, so this menu acts on the
			// selected row only.
			Menu(Screen, Resource.Id.actionbar, Resource.Id.action_pantry);
			Until(() => Pantry.Count == 2);
			Assert.Contains(tag + " rice", Pantry);

			Menu(Screen, Resource.Id.toolbar, Resource.Id.pantry);
			Press(-1);
			Until(() => Items(list).Count == 0);
			Assert.Equal(3, Pantry.Count);
			Assert.Empty(Shown);
		}

		// A new list made from the title button gets an item moved to it, and shows it when switched to.
		[Fact]
		public void ItemMovesToANewList()
		{
			Add("1 onion");
			var lists = OpenLists();
			Menu(lists, Resource.Id.toolbar, Resource.Id.add);
			Type(tag + " party");
			Press(-1);
			// Fails here if the new list is not shown on the lists screen.
			Row(lists, Resource.Id.name, tag + " party");
			// The toolbar's navigation button leaves the lists screen and returns to the shown
			// list.
			lists.FindViewById<Toolbar>(Resource.Id.toolbar).PerformNavigationClick();
			Host.Run();

			Select("onion");
			Menu(Screen, Resource.Id.actionbar, Resource.Id.action_move);
			var all = Repository.GroceryLists.FetchLists().ToList();
			// The index comes from FetchLists, so the spinner must list the lists in that same
			// order.
			Top.View.FindViewById<Spinner>(Resource.Id.listSpinner).SetSelection(all.FindIndex(l => l.Name == tag + " party"));
			Press(-1);
			Until(() => Items(list).Count == 0);

			// OpenLists is called again because the earlier lists view was left.
			Row(OpenLists(), Resource.Id.name, tag + " party").PerformClick();
			Host.Run();
			Assert.Equal(tag + " party", Title);
			Assert.Equal(new[] { "Produce", "1 onion" }, Shown);
		}

		// Lists are reordered by dragging and renamed; deleting the shown list switches to the default one.
		[Fact]
		public void ListsAreReorderedRenamedAndDeleted()
		{
			var other = new GroceryList { Name = tag + " b", OrderFlag = Repository.GroceryLists.NextOrderFlag() };
			Repository.GroceryLists.Save(other);
			var lists = OpenLists();
			var names = Rows(lists).Select(r => Text(r, Resource.Id.name)).ToList();
			((GroceryListsAdapter)lists.FindViewById<RecyclerView>(Resource.Id.recyclerView).GetAdapter()).OnItemMove(names.IndexOf(other.Name), names.IndexOf(tag));
			Host.Run();
			var order = Repository.GroceryLists.FetchLists().Select(l => l.Name).ToList();
			Assert.True(order.IndexOf(other.Name) < order.IndexOf(tag));

			var row = Row(lists, Resource.Id.name, tag);
			// The long click selects the row, which shows the edit button that the next line
			// presses.
			row.PerformLongClick();
			row.FindViewById(Resource.Id.edit_button).PerformClick();
			Host.Run();
			Type(tag + " renamed");
			Press(-1);
			Assert.Equal(tag + " renamed", Repository.GroceryLists.FindById(list.Id).Name);

			// Deletes the list still selected from the rename.
			Menu(lists, Resource.Id.actionbar, Resource.Id.delete);
			Press(-1);
			// The title changes only after the deletion is done in the background.
			Until(() => Title != tag);
			Assert.Null(Repository.GroceryLists.FetchLists().FirstOrDefault(l => l.Id == list.Id));
			Assert.Equal(Localized.MyGroceryList, Title);
		}

		// The edit dialog changes the quantity; the action bar deletes a selected item.
		[Fact]
		public void ItemsAreEditedAndDeleted()
		{
			Add("2 pears");
			Add("1 onion");
			// A plain click opens the item's edit dialog.
			Row("pears").PerformClick();
			Host.Run();
			Top.View.FindViewById<EditText>(Resource.Id.text_quantity).Text = "5";
			Press(-1);
			Assert.Contains("5 pears", Shown);

			Select("onion");
			Menu(Screen, Resource.Id.actionbar, Resource.Id.delete);
			Press(-1);
			Until(() => Items(list).Count == 1);
			Assert.DoesNotContain("1 onion", Shown);
		}

		// Search narrows by ingredient, "To Buy" hides checked items, and sorting by recipe groups by recipe.
		[Fact]
		public void SearchFilterAndSortChangeTheRows()
		{
			Add("2 cups milk");
			Add("1 onion");
			Check("onion");
			var search = Screen.FindViewById<Toolbar>(Resource.Id.toolbar).Menu.FindItem(Resource.Id.search).ActionView.FindViewById<SearchView>(Resource.Id.searchview);
			// Passing false runs the search on text change without submitting.
			search.SetQuery("oni", false);
			Host.Run();
			Assert.Equal(new[] { "Produce", "1 onion" }, Shown);
			search.SetQuery("", false);
			Host.Run();

			Screen.FindViewById(Resource.Id.filters).PerformClick();
			Host.Run();
			// Opens the purchased-state choices; the third one (index 2) hides the checked onion.
			Top.View.FindViewById(Resource.Id.purchasedButton).PerformClick();
			Host.Run();
			Pick(2);
			Assert.Equal(new[] { "Dairy", "2 cups milk" }, Shown);

			Screen.FindViewById(Resource.Id.sort).PerformClick();
			Host.Run();
			// The second sort choice groups by recipe, and typed items fall under
			// Localized.MyItems.
			Pick(1);
			Assert.Equal(new[] { Localized.MyItems, "2 cups milk" }, Shown);
		}

		// Print writes the list's page; email hands the list's text to a mail app.
		[Fact]
		public void ListIsPrintedAndEmailed()
		{
			Add("2 cups milk");
			Menu(Screen, Resource.Id.toolbar, Resource.Id.print);
			// The printed page is written under DataFolder/Print with the list's name as its file
			// name.
			Assert.Contains("milk", File.ReadAllText(Path.Combine(TestSetup.DataFolder, "Print", tag + ".html")));

			var output = Console.Out;
			var mail = new StringWriter();
			// The mail intent is read from Console output during the menu action, and finally
			// restores Console even if that action throws.
			Console.SetOut(mail);
			try { Menu(Screen, Resource.Id.toolbar, Resource.Id.email); }
			finally { Console.SetOut(output); }
			Assert.Contains("android.intent.action.SEND", mail.ToString());
			Assert.Contains("2 cups milk", mail.ToString());
		}

		// Settings' Aisles row: an aisle is added and renamed; an empty name saves nothing.
		[Fact]
		public void AislesAreAddedAndRenamed()
		{
			Section(Resource.Id.navigation_settings);
			var settings = (Navigator)activity.SupportFragmentManager.FindFragmentByTag("Settings");
			((PreferenceFragmentCompat)settings.ChildFragment).FindPreference("Aisles").PerformClick();
			Host.Run();
			var aisles = ((Fragment)settings.ChildFragment).View;
			var count = Repository.GroceryAisles.FetchAisles().Count();
			Menu(aisles, Resource.Id.toolbar, Resource.Id.add);
			// Saving with no name typed leaves the aisle count unchanged.
			Press(-1);
			Assert.Equal(count, Repository.GroceryAisles.FetchAisles().Count());

			Menu(aisles, Resource.Id.toolbar, Resource.Id.add);
			Type(tag);
			Press(-1);
			Row(aisles, Resource.Id.input_name, tag).FindViewById(Resource.Id.edit_button).PerformClick();
			Host.Run();
			Type(tag + " snacks");
			Press(-1);
			var aisle = Repository.GroceryAisles.FetchAisles().Single(a => a.Name.StartsWith(tag));
			Assert.Equal(tag + " snacks", Text(Row(aisles, Resource.Id.input_name, tag + " snacks"), Resource.Id.input_name));
			// Dispose does not delete aisles, so the test deletes its own here.
			aisle.DeleteEntity();
		}

		// A recipe's ingredients go to the list; the one already in the pantry starts unticked and stays off the list.
		[Fact]
		public void RecipeIngredientsGoToTheListExceptPantryItems()
		{
			var recipe = new Recipe { Name = "Soup " + tag, Ingredients = "2 cups " + tag + " flour\n1 " + tag + " egg", Created = DateTime.Now };
			Repository.Recipes.Save(recipe);
			// The update message tells listening screens about the new recipe, as a save through
			// the app would.
			Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Add), typeof(Recipe));
			var egg = new PantryItem { Ingredient = tag + " egg", Quantity = "", InStock = true, PurchaseDate = DateTime.Today };
			Repository.PantryItems.Save(egg);
			Messenger.Shared.Send(new EntityUpdated(egg, ChangeType.Add), typeof(PantryItem));
			try
			{
				// Opening the Recipes section leaves Groceries, but the fragment's list is still
				// read from the repository.
				Section(Resource.Id.navigation_recipes);
				var recipes = (Navigator)activity.SupportFragmentManager.FindFragmentByTag("Recipes");
				Row(((Fragment)recipes.ChildFragment).ChildFragmentManager.FindFragmentById(Resource.Id.recipes_list).View, Resource.Id.name, recipe.Name).PerformClick();
				Host.Run();
				Menu(((Fragment)recipes.ChildFragment).View, Resource.Id.toolbar, Resource.Id.add_to_grocery_list);
				// The ingredient chooser is found through the recipe screen's fragment manager by
				// its "choose_ingredients" tag.
				var choose = ((Fragment)recipes.ChildFragment).FragmentManager.FindFragmentByTag("choose_ingredients").View;
				Assert.False(Row(choose, Resource.Id.text_ingredient, tag + " egg").FindViewById<CheckBox>(Resource.Id.checkbox).Checked);
				Assert.True(Row(choose, Resource.Id.text_ingredient, tag + " flour").FindViewById<CheckBox>(Resource.Id.checkbox).Checked);
				// Saving adds only the ticked ingredients in the background, so the pantry egg is
				// left out.
				Menu(choose, Resource.Id.toolbar, Resource.Id.saveButton);
				Until(() => Items(list).Count > 0);
				Assert.Equal(new[] { tag + " flour" }, Items(list).Select(i => i.Ingredient));
			}
			finally { Repository.Recipes.FindById(recipe.Id)?.DeleteEntity(); }
		}
	}
}
