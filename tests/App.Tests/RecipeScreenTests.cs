/*
 * Each test saves one uniquely named recipe, starts the app host, and drives the Recipes section
 * through its Navigator's current child fragment, using the shared Screen helpers for toolbar
 * items and list rows. Every tap is followed by Host.Run so the UI has caught up before anything
 * is checked. Assertions look at both the views (web view HTML, list rows, dialog items) and the
 * repository. Dispose stops the host and deletes the recipe, and tests that change settings or add
 * categories undo that themselves.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Fragments;
using Paprika.Android.Recipes;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Xunit;
using static App.Tests.Screen;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// The recipe screen, the search options with the category chooser, and the trash, driven as the user does.
	public class RecipeScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		/// <summary>
		/// A full GUID appended to the recipe name, so row lookups by name can only match this
		/// test's recipe in a database shared with other tests.
		/// </summary>
		readonly string tag = Guid.NewGuid().ToString("N");
		readonly Recipe recipe;

		public RecipeScreenTests()
		{
			// Ingredients are separate lines, so scaling by 2 turns the "2 eggs" line into "4
			// eggs".
			recipe = new Recipe { Name = "Pancakes " + tag, Ingredients = "1 cup milk\n2 eggs", Directions = "Fry for 3 minutes.", Notes = "Serve warm.", Created = DateTime.Now };
			Repository.Recipes.Save(recipe);
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		public void Dispose()
		{
			// The null-conditional lets Dispose pass when FindById no longer finds the recipe, as
			// after the empty-trash test.
			Host.Stop();
			Repository.Recipes.FindById(recipe.Id)?.DeleteEntity();
		}

		/// <summary>
		/// The Navigator tagged "Recipes"; its ChildFragment is whichever screen is current, either
		/// the list screen or a RecipeFragment.
		/// </summary>
		Navigator Recipes => (Navigator)activity.SupportFragmentManager.FindFragmentByTag("Recipes");
		/// <summary>
		/// Only valid while the list screen is current; after Open it would look inside a
		/// RecipeFragment instead.
		/// </summary>
		View List => ((Fragment)Recipes.ChildFragment).ChildFragmentManager.FindFragmentById(Resource.Id.recipes_list).View;
		/// <summary>
		/// Takes the last showing dialog, so when a chooser is open over the search options, the
		/// chooser is returned.
		/// </summary>
		static AlertDialog TopDialog => (AlertDialog)Dialog.Open.Last(d => d.IsShowing);

		static void Press(Action action)
		{
			action();
			Host.Run();
		}

		View Open()
		{
			Press(() => Row(List, recipe.Name).PerformClick());
			Assert.IsType<RecipeFragment>(Recipes.ChildFragment);
			return ((Fragment)Recipes.ChildFragment).View;
		}

		/// <summary>
		/// Collapses every run of tags and whitespace into one space, so "&lt;li&gt;2
		/// eggs&lt;/li&gt;" reads " 2 eggs " and a phrase split by markup or line breaks still
		/// matches.
		/// </summary>
		static string Page(View screen, int id) => System.Text.RegularExpressions.Regex.Replace(screen.FindViewById<WebView>(id).Html, @"(<[^>]*>|\s)+", " ");

		// A recipe opened from the list shows its ingredients, and its directions with the notes on the second page.
		[Fact]
		public void OpenedRecipeShowsIngredientsAndDirections()
		{
			var screen = Open();
			Assert.Equal(recipe.Name, screen.FindViewById<Toolbar>(Resource.Id.toolbar).Title);
			Assert.Contains("2 eggs", Page(screen, Resource.Id.ingredients_view));
			// Tab 1 is the second page, which holds the directions and notes.
			Press(() => screen.FindViewById<TabLayout>(Resource.Id.tabLayout).GetTabAt(1).Select());
			Assert.Contains("Fry for", Page(screen, Resource.Id.directions_view));
			Assert.Contains("Serve warm.", Page(screen, Resource.Id.directions_view));
		}

		// Scale 2 doubles the amounts and is saved with the recipe; Metric converts the units.
		[Fact]
		public void ScaleDoublesAmountsAndMetricConvertsThem()
		{
			var screen = Open();
			Menu(screen, Resource.Id.toolbar, Resource.Id.scale);
			TopDialog.View.FindViewById<EditText>(Resource.Id.scale_text).Text = "2";
			// -1 is the positive button in Android's DialogInterface constants, -2 the negative
			// and -3 the neutral.
			Press(() => TopDialog.GetButton(-1).PerformClick());
			Assert.Contains("4 eggs", Page(screen, Resource.Id.ingredients_view));
			Assert.Equal("2", Repository.Recipes.FindById(recipe.Id).Scale);

			Menu(screen, Resource.Id.toolbar, Resource.Id.scale);
			// Only the units change here; "4 eggs" still showing afterwards means the saved scale
			// of 2 carried into the second dialog.
			TopDialog.View.FindViewById<Spinner>(Resource.Id.units_spinner).SetSelection(1);
			Press(() => TopDialog.GetButton(-1).PerformClick());
			Assert.Contains("473.18", Page(screen, Resource.Id.ingredients_view));
			Assert.Contains("4 eggs", Page(screen, Resource.Id.ingredients_view));
		}

		// An ingredient checked off on the page is saved and selected again when the recipe is reopened.
		[Fact]
		public void CheckedIngredientIsKeptAfterReopening()
		{
			var page = Open().FindViewById<WebView>(Resource.Id.ingredients_view);
			// Calls the bridge registered as "Paprika" directly, as the page's script would when
			// an ingredient is tapped.
			Press(() => ((RecipeJavascriptInterface)page.JavascriptInterfaces["Paprika"]).changeSelectedIngredients("1"));
			// Going back and reopening builds a new RecipeFragment, so the selection must come
			// from the saved recipe.
			Press(activity.OnBackPressed);
			Assert.Equal("1", ((RecipeWebView)Open().FindViewById(Resource.Id.ingredients_view)).SelectedIngredients);
			Assert.Equal("1", Repository.Recipes.FindById(recipe.Id).SelectedIngredients);
		}

		// A pinned recipe is listed in the drawer and opens from there; unpinning removes it.
		[Fact]
		public void PinnedRecipeOpensFromTheDrawer()
		{
			Menu(Open(), Resource.Id.toolbar, Resource.Id.pin);
			Press(activity.OnBackPressed);
			var drawer = activity.FindViewById<NavigationView>(Resource.Id.NavigationView);
			Press(() => activity.FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.DrawerLayout).OpenDrawer((int)GravityFlags.Left));
			// The pinned submenu's item id is the recipe's Id cast to int.
			var pinned = drawer.Menu.FindItem(Resource.Id.pinned_menu).SubMenu.FindItem((int)recipe.Id);
			Assert.Equal(recipe.Name, pinned.TitleFormatted);

			Press(() => drawer.PerformItemSelected(pinned));
			var screen = ((Fragment)Recipes.ChildFragment).View;
			Assert.Equal(recipe.Name, screen.FindViewById<Toolbar>(Resource.Id.toolbar).Title);
			// The same toolbar item toggles the pin off.
			Menu(screen, Resource.Id.toolbar, Resource.Id.pin);
			Assert.False(Repository.Recipes.FindById(recipe.Id).IsPinned);
		}

		// A word only in the ingredients finds nothing by name (the empty message says so), but does once the
		// search options add Ingredients and a category chosen in the category chooser.
		[Fact]
		public void SearchFindsIngredientWordInChosenCategory()
		{
			var category = new RecipeCategory { Name = "Breakfast " + tag };
			Repository.RecipeCategories.Save(category);
			// The category is linked by Uid; the finally block deletes it and resets
			// RecipeSearchContext so later searches go back to names only.
			Repository.Recipes.AddRecipeCategoryRelationship(recipe, category.Uid);
			try
			{
				Menu(List, Resource.Id.toolbar, Resource.Id.search);
				// "milk" appears only in the ingredients, so a name-only search finds nothing.
				Press(() => ((SearchView)List.FindViewById<Toolbar>(Resource.Id.toolbar).Menu.FindItem(Resource.Id.search).ActionView).SetQuery("milk", false));
				Assert.Null(Row(List, recipe.Name));
				Assert.Equal("No Search Results", List.FindViewById<TextView>(Resource.Id.empty_title_label).Text);

				Menu(List, Resource.Id.toolbar, Resource.Id.search_options);
				// Kept in a variable because TopDialog moves to each nested chooser in turn.
				var options = TopDialog;
				Press(() => options.View.FindViewById<EditText>(Resource.Id.searchContext).PerformClick());
				Press(() => TopDialog.PerformItemClick(1));
				// The search context list is closed by hand to return to the options dialog.
				Press(TopDialog.Dismiss);
				Press(() => options.View.FindViewById<EditText>(Resource.Id.categories).PerformClick());
				// Looked up by name, since the chooser also lists categories other tests have left
				// in the database.
				Press(() => TopDialog.PerformItemClick(Array.IndexOf(TopDialog.Items, category.Name)));
				Press(() => TopDialog.GetButton(-1).PerformClick());
				Assert.Equal(category.Name, options.View.FindViewById<EditText>(Resource.Id.categories).Text);
				Press(() => options.GetButton(-1).PerformClick());
				Assert.NotNull(Row(List, recipe.Name));
			}
			finally
			{
				Paprika.Shared.Utils.Settings.RecipeSearchContext = null;
				category.DeleteEntity();
			}
		}

		// The category chooser's Edit adds, renames, nests and deletes categories.
		[Fact]
		public void CategoriesAreAddedRenamedNestedAndDeleted()
		{
			Menu(List, Resource.Id.toolbar, Resource.Id.search_options);
			Press(() => TopDialog.View.FindViewById<EditText>(Resource.Id.categories).PerformClick());
			// The neutral button (-3) opens the category editor.
			Press(() => TopDialog.GetButton(-3).PerformClick());
			void Add(string name)
			{
				// Item 0 of the editor list is the entry that adds a category.
				Press(() => TopDialog.PerformItemClick(0));
				TopDialog.View.FindViewById<EditText>(Resource.Id.name).Text = name;
				Press(() => TopDialog.GetButton(-1).PerformClick());
			}
			// Taps the named category (compared after Trim, so padding in item text does not
			// matter), then picks from its action menu: 0 renames, 1 moves it under another
			// category, 2 deletes.
			void Act(string name, int action) => Press(() => { TopDialog.PerformItemClick(Array.FindIndex(TopDialog.Items, i => i.Trim() == name)); TopDialog.PerformItemClick(action); });
			RecipeCategory Find(string name) => Repository.RecipeCategories.FindByName(name);

			Add("Soups " + tag);
			Add("Cold " + tag);
			Act("Cold " + tag, 0);
			TopDialog.View.FindViewById<EditText>(Resource.Id.name).Text = "Chilled " + tag;
			Press(() => TopDialog.GetButton(-1).PerformClick());
			Act("Chilled " + tag, 1);
			Press(() => TopDialog.PerformItemClick(Array.IndexOf(TopDialog.Items, "Soups " + tag)));
			Assert.Equal(Find("Soups " + tag).Uid, Find("Chilled " + tag).ParentUid);

			// Deleting the parent leaves the child at the top level rather than deleting it too.
			Act("Soups " + tag, 2);
			Press(() => TopDialog.GetButton(-1).PerformClick());
			Assert.Null(Find("Chilled " + tag).ParentUid);
			Assert.Null(Find("Soups " + tag));
			// Closing the editor returns to the chooser, which still lists the renamed category.
			Press(() => TopDialog.GetButton(-1).PerformClick());
			Assert.Contains("Chilled " + tag, TopDialog.Items);
			Find("Chilled " + tag).DeleteEntity();
		}

		// Empty trash deletes the recipes moved to the trash.
		[Fact]
		public void EmptyTrashDeletesTrashedRecipes()
		{
			// A long click starts selection; the action bar's delete only moves the recipe to the
			// trash, as the next assertion shows.
			Press(() => Row(List, recipe.Name).PerformLongClick());
			Menu(List, Resource.Id.actionbar, Resource.Id.delete);
			Assert.True(Repository.Recipes.FindById(recipe.Id).InTrash);
			Press(() => Row(((Fragment)Recipes.ChildFragment).View.FindViewById(Resource.Id.categories_list), "Trash").PerformClick());
			Assert.NotNull(Row(List, recipe.Name));

			Menu(List, Resource.Id.toolbar, Resource.Id.empty_trash);
			Press(() => TopDialog.GetButton(-1).PerformClick());
			// A longer pump than the plain Run before the list and repository are checked.
			Host.Run(500);
			Assert.Null(Row(List, recipe.Name));
			Assert.DoesNotContain(Repository.Recipes.FetchRecipes(new RecipeQuery { Category = CategoryFilter.Trash }), r => r.Id == recipe.Id);
		}

		// Print writes the recipe's page; email sends the recipe with a .paprikarecipes attachment.
		[Fact]
		public void RecipeIsPrintedAndEmailed()
		{
			var screen = Open();
			Menu(screen, Resource.Id.toolbar, Resource.Id.print);
			// Print first opens a dialog, and its print button writes the page file.
			Press(() => Dialog.Open.Last().Window.DecorView.FindViewById<Button>(Resource.Id.btnPrint).PerformClick());
			Host.Run(500);
			Assert.Contains(recipe.Name, File.ReadAllText(Path.Combine(TestSetup.DataFolder, "Print", "1 recipe.html")));

			var output = Console.Out;
			var mail = new StringWriter();
			Console.SetOut(mail);
			// The mail intent is written to the console, so output is captured here and restored
			// in finally even if the menu action throws.
			try { Menu(screen, Resource.Id.toolbar, Resource.Id.email); }
			finally { Console.SetOut(output); }
			Assert.Contains("android.intent.action.SEND", mail.ToString());
			// The match relies on the recipe's name ending with the tag.
			Assert.Contains(tag + ".paprikarecipes", mail.ToString());
		}
	}
}
