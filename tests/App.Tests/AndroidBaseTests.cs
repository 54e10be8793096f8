using System;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Categories;
using Paprika.Android.Fragments;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Xunit;
using static App.Tests.Screen;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// The list screens' base classes (Navigator, FetchedRecyclerFragment, RecyclerAdapter, BaseRecipesFragment,
	// CategoriesFragment) driven as the user does on the phone.
	public class AndroidBaseTests : IDisposable
	{
		readonly FragmentActivity activity;
		readonly string tag = Guid.NewGuid().ToString("N");

		public AndroidBaseTests()
		{
			foreach (var name in new[] { "Apple", "Banana" })
				Repository.Recipes.Save(new Recipe { Name = name + " " + tag, Created = DateTime.Now });
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		public void Dispose()
		{
			Host.Stop();
			Repository.Recipes.FetchAll(false).Where(r => r.Name?.EndsWith(tag) == true).ToList().ForEach(r => r.DeleteEntity());
		}

		BaseRecipesFragment RecipeList => (BaseRecipesFragment)((Fragment)((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Recipes")).ChildFragment)
			.ChildFragmentManager.FindFragmentById(Resource.Id.recipes_list);

		// Long press selects a recipe, the action bar's delete moves it to the trash, and undo in the trash brings it back.
		[Fact]
		public void DeletedRecipeGoesToTrashAndUndoRestoresIt()
		{
			var list = RecipeList;
			Row(list.View, "Banana " + tag).PerformLongClick();
			Menu(list.View, Resource.Id.actionbar, Resource.Id.delete);
			Assert.Null(Row(list.View, "Banana " + tag));
			Assert.NotNull(Row(list.View, "Apple " + tag));

			list.CategorySelected(CategoryFilter.Trash);
			Host.Run();
			Row(list.View, "Banana " + tag).PerformLongClick();
			Menu(list.View, Resource.Id.actionbar, Resource.Id.undodelete);
			Assert.Null(Row(list.View, "Banana " + tag));
			Assert.DoesNotContain(Repository.Recipes.FetchRecipes(new RecipeQuery { Category = CategoryFilter.Trash }), r => r.Name == "Banana " + tag);
		}

		// The search view's text narrows the list; collapsing the search shows every recipe again.
		[Fact]
		public void SearchTextFiltersTheRecipes()
		{
			var list = RecipeList;
			var item = list.View.FindViewById<Toolbar>(Resource.Id.toolbar).Menu.FindItem(Resource.Id.search);
			Menu(list.View, Resource.Id.toolbar, Resource.Id.search);
			((SearchView)item.ActionView).SetQuery("Apple " + tag, false);
			Host.Run();
			Assert.NotNull(Row(list.View, "Apple " + tag));
			Assert.Null(Row(list.View, "Banana " + tag));

			item.CollapseActionView();
			Host.Run();
			Assert.NotNull(Row(list.View, "Banana " + tag));
		}

		// The category pane (a Navigator targeting the recipe list) shows the chosen smart folder in the list.
		[Fact]
		public void CategoryPaneChoosesTheRecipesShown()
		{
			var list = RecipeList;
			var pane = new Navigator(new CategoriesFragment());
			pane.SetTargetFragment(list, 0);
			pane.Show(list.FragmentManager, "categories");
			Host.Run();
			var categories = ((Fragment)pane.ChildFragment).View;
			Assert.NotNull(Row(categories, "Trash"));

			Row(categories, "Trash").PerformClick();
			Host.Run();
			Assert.Null(Row(list.View, "Apple " + tag));
			Assert.Equal("Trash", list.View.FindViewById<Toolbar>(Resource.Id.toolbar).Title);
		}

		// Menus: a new menu appears in the list, opens on its own screen, back returns to the list, and the action
		// bar's delete asks first, then deletes the selected menu.
		[Fact]
		public void MenuIsAddedOpenedAndDeletedAfterConfirmation()
		{
			var drawer = activity.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.NavigationView);
			drawer.PerformItemSelected(drawer.Menu.FindItem(Resource.Id.navigation_menus));
			Host.Run();
			var menus = (Navigator)activity.SupportFragmentManager.FindFragmentByTag("Menus");
			Menu(menus.View, Resource.Id.toolbar, Resource.Id.add);
			var dialog = (AlertDialog)Dialog.Open.Last();
			dialog.View.FindViewById<EditText>(Resource.Id.name).Text = "Menu " + tag;
			dialog.GetButton(-1).PerformClick();
			Host.Run();

			Row(menus.View, "Menu " + tag).PerformClick();
			Host.Run();
			Assert.Equal("MenuFragment", menus.ChildFragment.GetType().Name);
			activity.OnBackPressed();
			Host.Run();
			Assert.Equal("MenusSplitFragment", menus.ChildFragment.GetType().Name);

			Row(menus.View, "Menu " + tag).PerformLongClick();
			Menu(menus.View, Resource.Id.actionbar, Resource.Id.delete);
			Assert.NotNull(Row(menus.View, "Menu " + tag));
			((AlertDialog)Dialog.Open.Last()).GetButton(-1).PerformClick();
			Host.Run();
			Assert.Null(Row(menus.View, "Menu " + tag));
			Assert.DoesNotContain(Repository.Menus.FetchMenus(new MenuQuery()), m => m.Name == "Menu " + tag);
		}
	}
}
