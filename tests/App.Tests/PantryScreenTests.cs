using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Xunit;
using static App.Tests.Screen;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// The Pantry section (PantryFragment, EditPantryItemFragment with DatePickerFragment, the move through
	// ChooseIngredientsFragment) driven as the user does on the phone.
	public class PantryScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		readonly string tag = "x" + Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly View screen;

		public PantryScreenTests()
		{
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
			var drawer = activity.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.NavigationView);
			drawer.PerformItemSelected(drawer.Menu.FindItem(Resource.Id.navigation_pantry));
			Host.Run();
			screen = ((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Pantry")).ChildFragment.View;
		}

		public void Dispose()
		{
			foreach (var item in Repository.PantryItems.Fetch(new PantryItemQuery()).Where(i => i.Ingredient.StartsWith(tag)))
				item.DeleteEntity();
			Host.Stop();
		}

		void Add(string text)
		{
			var field = screen.FindViewById<AutoCompleteTextView>(Resource.Id.add_text);
			field.Text = text;
			field.OnEditorAction(ImeAction.Done);
			Host.Run();
		}

		PantryItem Saved(string ingredient) => Repository.PantryItems.Fetch(new PantryItemQuery()).FirstOrDefault(i => i.Ingredient == tag + " " + ingredient);

		View Row(string ingredient)
		{
			var list = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt)
				.FirstOrDefault(v => v.FindViewById<TextView>(Resource.Id.pantry_item_ingredient)?.Text == tag + " " + ingredient);
		}

		static AlertDialog Top => (AlertDialog)Dialog.Open.Last(d => d.IsShowing);

		static void Press(int which) { Top.GetButton(which).PerformClick(); Host.Run(); }

		// Items with expired eggs and out-of-stock flour, as the edit dialog leaves them.
		void Stock()
		{
			Add("3 " + tag + " eggs");
			Add(tag + " flour");
			var eggs = Saved("eggs");
			eggs.ExpirationDate = DateTime.Today.AddDays(-2);
			eggs.HasExpiration = true;
			Repository.PantryItems.Save(eggs);
			var flour = Saved("flour");
			flour.InStock = false;
			Repository.PantryItems.Save(flour);
			Menu(screen, Resource.Id.toolbar, Resource.Id.sort);
			Top.PerformItemClick(0);
			Host.Run();
		}

		bool OnGroceryList(string ingredient) => Repository.GroceryItems.Fetch(new GroceryItemQuery()).Any(i => i.Ingredient == tag + " " + ingredient);

		// Typed text becomes an in-stock item bought today, its quantity split off; Enter on empty text adds nothing.
		[Fact]
		public void TypedTextIsAddedWithItsQuantity()
		{
			var count = Repository.PantryItems.Fetch(new PantryItemQuery()).Count();
			Add("");
			Assert.Equal(count, Repository.PantryItems.Fetch(new PantryItemQuery()).Count());

			Add("3 " + tag + " eggs");
			Assert.Equal("3", Row("eggs").FindViewById<TextView>(Resource.Id.pantry_item_qty).Text);
			Assert.Equal("Bought: " + DateTime.Today.ToShortDateString(), Row("eggs").FindViewById<TextView>(Resource.Id.pantry_item_date).Text);
			Assert.True(Saved("eggs").InStock);
		}

		// The edit dialog: the expiry date comes from the date picker, In Stock is unticked, Save keeps both.
		[Fact]
		public void EditSetsExpiryDateAndStock()
		{
			Add("3 " + tag + " eggs");
			Row("eggs").PerformClick();
			Host.Run();
			Top.View.FindViewById<EditText>(Resource.Id.expires).PerformClick();
			Host.Run();
			var picker = (DatePicker)Top.View;
			var year = picker.FindViewById<NumberPicker>(Android.Resource.Id.Year);
			year.PickValue(year.Value - 1);
			Press(-1);
			Top.View.FindViewById<CheckBox>(Resource.Id.in_stock).Checked = false;
			Press(-1);

			var eggs = Saved("eggs");
			Assert.Equal(DateTime.Today.AddYears(-1), eggs.ExpirationDate);
			Assert.False(eggs.InStock);
			Assert.Contains("Expired: " + DateTime.Today.AddYears(-1).ToShortDateString(), Row("eggs").FindViewById<TextView>(Resource.Id.pantry_item_date).Text);
		}

		// Sorting by expiry puts the expired eggs in the first section; the choice is kept for the next visit.
		[Fact]
		public void SortByExpiryShowsExpiredFirst()
		{
			Stock();
			Menu(screen, Resource.Id.toolbar, Resource.Id.sort);
			Top.PerformItemClick(2);
			Host.Run();
			var list = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			Assert.Equal("Expired", list.GetChildAt(0).FindViewById<TextView>(Resource.Id.nameView).Text);
			var firstOther = Enumerable.Range(1, list.ChildCount - 1).First(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.nameView) != null);
			Assert.True(list.IndexOfChild(Row("eggs")) < firstOther);
			Assert.True(list.IndexOfChild(Row("flour")) > firstOther);
			Assert.Equal((int)PantrySortOrder.Expires, Paprika.Shared.Utils.Settings.PantrySortOrder);
		}

		// The search text narrows the list to matching items.
		[Fact]
		public void SearchNarrowsTheList()
		{
			Stock();
			Menu(screen, Resource.Id.toolbar, Resource.Id.search);
			var search = screen.FindViewById<Toolbar>(Resource.Id.toolbar).Menu.FindItem(Resource.Id.search).ActionView.FindViewById<SearchView>(Resource.Id.search_view);
			search.SetQuery(tag + " eggs", false);
			Host.Run();
			Assert.NotNull(Row("eggs"));
			Assert.Null(Row("flour"));
		}

		// "Move Expired" offers the expired items; saving puts them on the grocery list and takes them out of the pantry.
		[Fact]
		public void MoveExpiredGoesToTheGroceryList()
		{
			Stock();
			Menu(screen, Resource.Id.toolbar, Resource.Id.move);
			Press(-2);
			Menu(Dialog.Open.Last().Window.DecorView, Resource.Id.toolbar, Resource.Id.saveButton);
			Assert.True(OnGroceryList("eggs"));
			Assert.False(OnGroceryList("flour"));
			Assert.Null(Row("eggs"));
			Assert.Null(Saved("eggs"));
			Assert.NotNull(Row("flour"));
		}

		// Selected items: the action bar's move sends just them; its delete asks, then deletes them.
		[Fact]
		public void SelectedItemsAreMovedOrDeleted()
		{
			Stock();
			Row("flour").PerformLongClick();
			Menu(screen, Resource.Id.actionbar, Resource.Id.move);
			Menu(Dialog.Open.Last().Window.DecorView, Resource.Id.toolbar, Resource.Id.saveButton);
			Assert.True(OnGroceryList("flour"));
			Assert.Null(Saved("flour"));

			Row("eggs").PerformLongClick();
			Menu(screen, Resource.Id.actionbar, Resource.Id.delete);
			Press(-1);
			Assert.Null(Row("eggs"));
			Assert.Null(Saved("eggs"));
			Assert.False(OnGroceryList("eggs"));
		}

		// Print writes the pantry's page; email hands a message naming the items to the mail app.
		[Fact]
		public void PrintAndEmailCarryTheItems()
		{
			Stock();
			Menu(screen, Resource.Id.toolbar, Resource.Id.print);
			Assert.Contains(tag + " eggs", File.ReadAllText(Path.Combine(TestSetup.DataFolder, "Print", "Pantry.html")));

			var output = Console.Out;
			var mail = new StringWriter();
			Console.SetOut(mail);
			try { Menu(screen, Resource.Id.toolbar, Resource.Id.email); }
			finally { Console.SetOut(output); }
			Assert.Contains("android.intent.action.SEND", mail.ToString());
			Assert.Contains(tag + " flour", mail.ToString());
		}
	}
}
