/*
 * Drives the recipe form and its photo dialogs through the running app with taps, typed text and
 * toolbar menu clicks, then checks what the repository stored. Each test starts the app with
 * Host.Start and calls Host.Run after actions so the resulting screens and dialogs appear. Screens
 * are found by their fragment tags. Recipe names carry a per-instance Guid tag, so Dispose deletes
 * only what its own test created after stopping the host.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Fragments;
using Paprika.Android.Recipes;
using Paprika.Android.Trial;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Xunit;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// The recipe form (EditRecipeFragment) and its photo screens, driven as the user does on the phone.
	public class EditRecipeScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		/// <summary>
		/// xUnit creates one instance per test, so each test gets its own tag.
		/// </summary>
		readonly string tag = Guid.NewGuid().ToString("N");

		public EditRecipeScreenTests()
		{
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		public void Dispose()
		{
			Host.Stop();
			// Dispose lists recipes with an empty query and deletes those whose name contains the
			// tag. ToList collects the matches before any DeleteEntity runs.
			foreach (var recipe in Repository.Recipes.FetchRecipes(new Paprika.Shared.Database.Queries.RecipeQuery()).Where(r => r.Name.Contains(tag)).ToList())
				recipe.DeleteEntity();
		}

		/// <summary>
		/// Goes from the activity's fragment tagged Recipes, a Navigator, to its child fragment,
		/// then to the fragment in that child's recipes_list container.
		/// </summary>
		BaseRecipesFragment RecipeList => (BaseRecipesFragment)((Fragment)((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Recipes")).ChildFragment)
			.ChildFragmentManager.FindFragmentById(Resource.Id.recipes_list);

		/// <summary>
		/// toolbarId defaults to the screen's main toolbar. The item is clicked through
		/// PerformMenuItemClick, then Host.Run lets the resulting dialog or save take place.
		/// </summary>
		static void Menu(View screen, int itemId, int toolbarId = Resource.Id.toolbar)
		{
			var toolbar = screen.FindViewById<Toolbar>(toolbarId);
			toolbar.PerformMenuItemClick(toolbar.Menu.FindItem(itemId));
			Host.Run();
		}

		/// <summary>
		/// Requests focus before setting the text, as typing would happen in a focused field. No
		/// Host.Run follows.
		/// </summary>
		static void Type(View screen, int id, string text) { var field = screen.FindViewById<EditText>(id); field.RequestFocus(); field.Text = text; }
		static void Tap(View view) { view.PerformClick(); Host.Run(); }
		/// <summary>
		/// Gives the most recently opened AlertDialog that is still showing; dismissed dialogs left
		/// in Dialog.Open are skipped.
		/// </summary>
		static AlertDialog TopDialog => (AlertDialog)Dialog.Open.Last(d => d.IsShowing && d is AlertDialog);
		/// <summary>
		/// which is an Android dialog button constant; -1 is the positive button.
		/// </summary>
		static void Press(AlertDialog dialog, int which) => Tap(dialog.GetButton(which));

		/// <summary>
		/// Opens the form for an existing recipe. The recipe is serialized with
		/// EditRecipeInfo.ToJSON into the edit_recipe_info argument, and the form is shown as a
		/// dialog tagged edit_recipe_dialog.
		/// </summary>
		EditRecipeFragment OpenEditor(Recipe recipe)
		{
			var editor = new EditRecipeFragment { Arguments = new Bundle() };
			editor.Arguments.PutString("edit_recipe_info", new EditRecipeInfo(recipe).ToJSON());
			editor.Show(activity.SupportFragmentManager, "edit_recipe_dialog");
			Host.Run();
			return editor;
		}

		static string Photo([CallerFilePath] string source = null) => Path.Combine(Path.GetDirectoryName(source), "Data", "Sync", "photo.jpg");
		/// <summary>
		/// FindFirstRecipeIdByName returns a nullable id, and .Value throws when no recipe has the
		/// name, failing the test here.
		/// </summary>
		Recipe SavedRecipe(string name) => Repository.Recipes.FindById(Repository.Recipes.FindFirstRecipeIdByName(name).Value);

		// The list's add button opens the form; name, ingredients, directions, a time and a category are saved and the list shows the recipe.
		[Fact]
		public void AddedRecipeIsSavedWithItsFields()
		{
			var category = new RecipeCategory { Name = "Soups " + tag };
			Repository.RecipeCategories.Save(category);
			var list = RecipeList;
			Menu(list.View, Resource.Id.add);
			var form = ((DialogFragment)list.FragmentManager.FindFragmentByTag("edit_recipe_dialog")).View;
			Type(form, Resource.Id.name, "Soup " + tag);
			Type(form, Resource.Id.ingredients, "2 tomatoes\n1 onion\n1 cup broth");
			Type(form, Resource.Id.directions, "Chop.\nSimmer.");
			// The prep time field opens its own text dialog; the value is typed there and
			// confirmed with the positive button.
			Tap(form.FindViewById(Resource.Id.prep_time));
			TopDialog.View.FindViewById<EditText>(Resource.Id.text).Text = "10 min";
			Press(TopDialog, -1);
			Tap(form.FindViewById(Resource.Id.categories));
			// The categories dialog lists names, so this category's index in Items selects its
			// row.
			TopDialog.PerformItemClick(Array.IndexOf(TopDialog.Items, category.Name));
			Press(TopDialog, -1);
			Menu(form, Resource.Id.saveButton);

			var recipe = SavedRecipe("Soup " + tag);
			Assert.Equal(("2 tomatoes\n1 onion\n1 cup broth", "Chop.\nSimmer.", "10 min"), (recipe.Ingredients, recipe.Directions, recipe.PrepTime));
			Assert.Equal(new[] { category.Uid }, Repository.Recipes.FetchCategoryUidsForRecipe(recipe));
			// Only rows laid out by the RecyclerView are its children, so the search covers
			// ChildCount rows.
			var rows = list.View.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			Assert.Contains(Enumerable.Range(0, rows.ChildCount), i => rows.GetChildAt(i).FindViewById<TextView>(Resource.Id.name).Text == "Soup " + tag);
			category.DeleteEntity();
		}

		// Back on a changed form asks first; discarding keeps the saved text, and saving later stores the change.
		[Fact]
		public void CancelledEditKeepsTheOldTextAndSaveStoresTheNew()
		{
			var recipe = new Recipe { Name = "Bread " + tag, Ingredients = "1 cup flour" };
			Repository.Recipes.Save(recipe);
			var editor = OpenEditor(recipe);
			Type(editor.View, Resource.Id.ingredients, "2 cups flour");
			// Back is sent through the form dialog's OnBackPressed. Because a field changed, the
			// Discard Changes? prompt appears, and its positive button closes the form.
			editor.Dialog.OnBackPressed();
			Host.Run();
			Assert.Equal("Discard Changes?", TopDialog.Title);
			Press(TopDialog, -1);
			Assert.Null(editor.Dialog);
			Assert.Equal("1 cup flour", SavedRecipe(recipe.Name).Ingredients);

			editor = OpenEditor(recipe);
			// The reopened form shows the stored text, not the discarded edit.
			Assert.Equal("1 cup flour", editor.View.FindViewById<EditText>(Resource.Id.ingredients).Text);
			Type(editor.View, Resource.Id.ingredients, "3 cups flour");
			Menu(editor.View, Resource.Id.saveButton);
			Assert.Equal("3 cups flour", SavedRecipe(recipe.Name).Ingredients);
		}

		// A picked picture becomes a photo and the thumbnail; it is renamed in the gallery and saved, then deleted there.
		[Fact]
		public void PickedPhotoIsRenamedSavedAndDeleted()
		{
			var recipe = new Recipe { Name = "Cake " + tag };
			Repository.Recipes.Save(recipe);
			var editor = OpenEditor(recipe);
			Tap(editor.View.FindViewById(Resource.Id.photos_button));
			var photos = (DialogFragment)activity.SupportFragmentManager.FindFragmentByTag("edit_photos");
			// Adding a photo shows a chooser dialog. Its first item is taken, and Host.Pick
			// supplies the test picture as the result.
			Menu(photos.View, Resource.Id.action_add_photo);
			TopDialog.PerformItemClick(0);
			Host.Pick(Photo());
			Host.Run();
			var cells = photos.View.FindViewById<RecyclerView>(Resource.Id.cover_recyclerview);
			// Tapping the first cell opens the photo gallery; its edit button shows the rename
			// dialog.
			Tap(cells.GetChildAt(0));
			var gallery = (DialogFragment)activity.SupportFragmentManager.FindFragmentByTag("photo_gallery_dialog");
			Menu(gallery.View, Resource.Id.editButton);
			TopDialog.View.FindViewById<EditText>(Resource.Id.input_name).Text = "Top " + tag;
			Press(TopDialog, -1);
			gallery.Dismiss();
			Host.Run();
			// In change-thumbnail mode, tapping the first cell picks that photo. Back closes the
			// photos dialog, and Save stores the thumbnail and the renamed photo.
			Menu(photos.View, Resource.Id.action_change_thumbnail);
			Tap(cells.GetChildAt(0));
			photos.Dialog.OnBackPressed();
			Host.Run();
			Menu(editor.View, Resource.Id.saveButton);
			Assert.NotNull(SavedRecipe(recipe.Name).Photo);
			Assert.Equal(new[] { "Top " + tag }, Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid).Select(p => p.Name));

			// The second pass deletes the photo from the gallery; after back and Save, no photos
			// remain for the recipe.
			editor = OpenEditor(recipe);
			Tap(editor.View.FindViewById(Resource.Id.photos_button));
			photos = (DialogFragment)activity.SupportFragmentManager.FindFragmentByTag("edit_photos");
			Tap(photos.View.FindViewById<RecyclerView>(Resource.Id.cover_recyclerview).GetChildAt(0));
			Menu(((DialogFragment)activity.SupportFragmentManager.FindFragmentByTag("photo_gallery_dialog")).View, Resource.Id.deleteButton);
			photos.Dialog.OnBackPressed();
			Host.Run();
			Menu(editor.View, Resource.Id.saveButton);
			Assert.Empty(Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid));
		}

		// A photo whose download failed opens the error dialog with the reason and a retry, not the gallery.
		[Fact]
		public void PhotoWithDownloadErrorShowsTheReason()
		{
			var recipe = new Recipe { Name = "Stew " + tag };
			Repository.Recipes.Save(recipe);
			// The photo is stored already marked as failed with a message, so tapping its cell
			// must show that message instead of the gallery.
			Repository.RecipePhotos.Save(new RecipePhoto { RecipeUid = recipe.Uid, Name = "1", IsDownloadErrored = true, DownloadErrorMessage = "Gone " + tag });
			var editor = OpenEditor(recipe);
			Tap(editor.View.FindViewById(Resource.Id.photos_button));
			var photos = (DialogFragment)activity.SupportFragmentManager.FindFragmentByTag("edit_photos");
			Tap(photos.View.FindViewById<RecyclerView>(Resource.Id.cover_recyclerview).GetChildAt(0));
			Assert.Equal((Localized.PhotoError, "Gone " + tag, Localized.Retry), (TopDialog.Title, TopDialog.Message, TopDialog.GetButton(-1).Text));
			Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("photo_gallery_dialog"));
		}

		// A recipe saved without a name is kept and shows as Untitled.
		[Fact]
		public void RecipeWithoutNameIsSavedAsUntitled()
		{
			var list = RecipeList;
			Menu(list.View, Resource.Id.add);
			var form = ((DialogFragment)list.FragmentManager.FindFragmentByTag("edit_recipe_dialog")).View;
			Type(form, Resource.Id.ingredients, "salt " + tag);
			Menu(form, Resource.Id.saveButton);
			// Each listed recipe is reloaded with FindById before its ingredients are compared.
			// The form saved no name, so the ingredients identify the row.
			var recipe = Repository.Recipes.FetchRecipes(new Paprika.Shared.Database.Queries.RecipeQuery()).Select(r => Repository.Recipes.FindById(r.Id)).Single(r => r.Ingredients == "salt " + tag);
			// The stored Name stays empty, while DisplayName gives Untitled.
			Assert.Equal(("", "Untitled"), (recipe.Name, recipe.DisplayName));
			recipe.DeleteEntity();
		}

		// Duplicate in the form of a saved recipe opens a second form over the copy, which saves as a new recipe.
		[Fact]
		public void DuplicateSavesACopy()
		{
			var recipe = new Recipe { Name = "Pie " + tag, Directions = "Bake." };
			Repository.Recipes.Save(recipe);
			var editor = OpenEditor(recipe);
			Menu(editor.View, Resource.Id.duplicate);
			// The copy is the newest EditRecipeFragment in the manager, a second instance over the
			// first form.
			var copy = activity.SupportFragmentManager.Fragments.OfType<EditRecipeFragment>().Last();
			Assert.NotSame(editor, copy);
			Menu(copy.View, Resource.Id.saveButton);
			// The copy is named after the original with " (Copy)" appended, and it keeps the
			// directions.
			Assert.Equal("Bake.", SavedRecipe("Pie " + tag + " (Copy)").Directions);
		}

		// At the trial's limit the add button opens the purchase screen instead of the form.
		[Fact]
		public void AddAtTheRecipeLimitShowsThePurchaseScreen()
		{
			// Starting from the current count, fillers are saved until the count reaches
			// TrialRecipeLimit. With count c, that is limit minus c fillers, or none when c is
			// already at or above the limit.
			for (var i = Repository.Recipes.GetRecipeCount(); i < Paprika.Android.Billing.PurchaseManager.TrialRecipeLimit; i++)
				Repository.Recipes.Save(new Recipe { Name = $"Filler {i} {tag}" });
			var list = RecipeList;
			Menu(list.View, Resource.Id.add);
			// The add button opens the purchase screen, and no form dialog is created.
			Assert.IsType<PurchaseFragment>(list.FragmentManager.FindFragmentByTag("purchase"));
			Assert.Null(list.FragmentManager.FindFragmentByTag("edit_recipe_dialog"));
		}

		// A new recipe's form opened one below the limit: once another recipe arrives, its Save opens the purchase screen and stores nothing.
		[Fact]
		public void SaveOfANewRecipeAtTheRecipeLimitShowsThePurchaseScreen()
		{
			// The loop stops one below the limit, so the add button still opens the form.
			for (var i = Repository.Recipes.GetRecipeCount(); i < Paprika.Android.Billing.PurchaseManager.TrialRecipeLimit - 1; i++)
				Repository.Recipes.Save(new Recipe { Name = $"Filler {i} {tag}" });
			var list = RecipeList;
			Menu(list.View, Resource.Id.add);
			var form = ((DialogFragment)list.FragmentManager.FindFragmentByTag("edit_recipe_dialog")).View;
			Type(form, Resource.Id.name, "Late " + tag);
			// A recipe saved elsewhere while the form is open raises the count to the limit.
			Repository.Recipes.Save(new Recipe { Name = "Shared " + tag });
			Menu(form, Resource.Id.saveButton);
			Assert.IsType<PurchaseFragment>(list.FragmentManager.FindFragmentByTag("purchase"));
			// The form's Save opened the purchase screen, so no recipe with the form's name
			// exists.
			Assert.Null(Repository.Recipes.FindFirstRecipeIdByName("Late " + tag));
		}
	}
}
