/*
 * UI tests for Settings' Import and Export screens and for a recipe file opened from outside the
 * app, run on the hosted activity. Each test gets its own folder and a GUID tag in its recipe
 * names. Tests reach a screen by opening Settings from the drawer and clicking a preference by
 * key. They then wait on Host.Run and read the last AlertDialog to see the outcome. Dispose
 * deletes the tagged recipes and stops the host.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Settings;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Xunit;

namespace App.Tests
{
	// Settings' Import and Export screens and the import of a recipe file that another app opens, driven as the
	// user does on the phone.
	public class ImportScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		/// <summary>
		/// The full GUID goes into every recipe name a test creates, so Dispose deletes only those.
		/// </summary>
		readonly string tag = Guid.NewGuid().ToString("N");
		readonly string folder;

		public ImportScreenTests()
		{
			folder = Directory.CreateDirectory(Path.Combine(TestSetup.DataFolder, "ImportScreen-" + tag)).FullName;
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		// The recipes a test made are deleted as the app deletes them, so the trial limit stays free for others.
		public void Dispose()
		{
			// Host.Stop is in finally so the activity stops even if deleting throws.
			try { Repository.Recipes.FetchAll(false).Where(r => r.Name.Contains(tag) || r.Name.StartsWith("IMPX Shared ")).ToList().ForEach(r => r.DeleteEntity()); }
			finally { Host.Stop(); }
		}

		T OpenSettingsRow<T>(string key) where T : Fragment
		{
			var drawer = activity.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.NavigationView);
			drawer.PerformItemSelected(drawer.Menu.FindItem(Resource.Id.navigation_settings));
			Host.Run();
			var settings = (Navigator)activity.SupportFragmentManager.FindFragmentByTag("Settings");
			((PreferenceFragmentCompat)settings.ChildFragment).FindPreference(key).PerformClick();
			Host.Run();
			// The cast throws if the clicked row opens a screen of another type.
			return (T)settings.ChildFragment;
		}

		// Chooses a file on the Import screen; the import runs in the background until its alert shows.
		ImportRecipesFragment PickOnImportScreen(string path)
		{
			var screen = OpenSettingsRow<ImportRecipesFragment>("ImportRecipes");
			screen.View.FindViewById<Button>(Resource.Id.import_button).PerformClick();
			// Host.Pick hands the path to the file picker the button opened; Host.Run(500) gives
			// the background import time to show its alert.
			Host.Pick(path);
			Host.Run(500);
			return screen;
		}

		/// <summary>
		/// CallerFilePath resolves to this source file, so the path is the Data folder beside it.
		/// </summary>
		static string Data(string path, [CallerFilePath] string source = null) => Path.Combine(Path.GetDirectoryName(source), "Data", path);

		/// <summary>
		/// The last AlertDialog opened, whether or not it is still showing.
		/// </summary>
		static AlertDialog Alert => Dialog.Open.OfType<AlertDialog>().Last();

		string Yaml(params string[] names)
		{
			var path = Path.Combine(folder, "recipes.yml");
			// Each name becomes a two-line entry, e.g. "- name: Soup x" then "  ingredients: 1
			// egg".
			File.WriteAllLines(path, names.SelectMany(n => new[] { "- name: " + n, "  ingredients: 1 egg" }));
			return path;
		}

		[Fact]
		public void ImportScreenImportsTheChosenFile()
		{
			PickOnImportScreen(Yaml("Soup " + tag, "Stew " + tag));

			Assert.Equal(Localized.ImportComplete, Alert.Title);
			// Two names in the file give two imported recipes.
			Assert.Equal("2 recipes imported.", Alert.Message);
			Assert.NotNull(Repository.Recipes.FetchAll(false).SingleOrDefault(r => r.Name == "Stew " + tag));
		}

		// A zip fits two formats, so the user picks one.
		[Fact]
		public void ZipFileAsksForItsFormat()
		{
			var path = Path.Combine(folder, "export.zip");
			// The zip holds one HTML entry, which both offered formats can read.
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
				zip.CreateEntryFromFile(Data("Import/copymethat.html"), "recipe.html");
			PickOnImportScreen(path);
			Assert.Equal(new[] { "Copy Me That", "Pepperplate" }, Alert.Items);

			// Index 0 is "Copy Me That", which then runs the import.
			Alert.PerformItemClick(0);
			Host.Run(500);
			Assert.Equal(Localized.ImportComplete, Alert.Title);
		}

		[Fact]
		public void FileOfUnknownExtensionIsRefused()
		{
			var path = Path.Combine(folder, "notes.txt");
			// The content is valid YAML, so the refusal comes from the .txt extension.
			File.WriteAllText(path, "- name: Notes " + tag);
			PickOnImportScreen(path);

			Assert.Equal(Localized.ImportFailed, Alert.Title);
			Assert.Equal(Localized.FileNotRecognized, Alert.Message);
		}

		[Fact]
		public void ImportPastTheTrialLimitOpensThePurchaseScreen()
		{
			// Filler recipes carry the tag, so Dispose removes them again.
			while (Repository.Recipes.GetRecipeCount() < PurchaseManager.TrialRecipeLimit)
				Repository.Recipes.Save(new Recipe { Name = "Filler " + tag, Created = DateTime.Now });
			var screen = PickOnImportScreen(Yaml("Cake " + tag));

			Assert.IsType<Paprika.Android.Trial.PurchaseFragment>(screen.FragmentManager.FindFragmentByTag("purchase"));
			// The limit stops the import before the cake is saved.
			Assert.DoesNotContain(Repository.Recipes.FetchAll(false), r => r.Name == "Cake " + tag);
		}

		// A category chosen in the category dialog is exported as HTML and as a .paprikarecipes file into Downloads.
		[Fact]
		public void ExportScreenWritesTheCategoryIntoDownloads()
		{
			var category = new RecipeCategory { Name = "Export " + tag };
			Repository.RecipeCategories.Save(category);
			var recipe = new Recipe { Name = "Tart " + tag, Created = DateTime.Now };
			Repository.Recipes.Save(recipe);
			Repository.Recipes.AddRecipeCategoryRelationship(recipe, category.Uid);

			var screen = OpenSettingsRow<ExportRecipesFragment>("ExportRecipes");
			screen.View.FindViewById<EditText>(Resource.Id.categories).PerformClick();
			Host.Run();
			// Items are compared trimmed because the dialog's entries may carry padding.
			var index = Array.FindIndex(Alert.Items, i => i.Trim() == category.Name);
			Alert.PerformItemClick(index);
			// The item click ticks the category; the positive button confirms the choice.
			Alert.GetButton(-1).PerformClick();
			Host.Run();
			Assert.Equal(category.Name, screen.View.FindViewById<EditText>(Resource.Id.categories).Text);

			// Format 0 writes HTML into a folder; format 1 writes a single .paprikarecipes file.
			foreach (var format in new[] { 0, 1 })
			{
				screen.View.FindViewById<Spinner>(Resource.Id.format_spinner).SetSelection(format);
				screen.View.FindViewById<Button>(Resource.Id.export_button).PerformClick();
				Host.Run(500);
				Assert.Equal(Localized.ExportComplete, Alert.Title);
				// The written path is the second line of the alert message.
				var path = Alert.Message.Split('\n')[1];
				Assert.Equal(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path, Path.GetDirectoryName(path));
				// For HTML the path is a folder holding Recipes/<name>.html; otherwise it is the
				// file itself.
				Assert.True(format == 0 ? File.Exists(Path.Combine(path, "Recipes", "Tart " + tag + ".html")) : File.Exists(path));
				// Dismisses the alert so the next round reads a new one.
				Alert.GetButton(-1).PerformClick();
				Host.Run();
			}
		}

		// Photos still in the cloud are offered for download first; Continue Anyway exports without them.
		[Fact]
		public void ExportAsksAboutPhotosStillInTheCloud()
		{
			var recipe = new Recipe { Name = "Pie " + tag, Created = DateTime.Now };
			Repository.Recipes.Save(recipe);
			// IsDownloaded false marks the photo as still in the cloud, which triggers the dialog.
			Repository.RecipePhotos.Save(new RecipePhoto { RecipeUid = recipe.Uid, Name = "Pie", IsDownloaded = false });

			var screen = OpenSettingsRow<ExportRecipesFragment>("ExportRecipes");
			screen.View.FindViewById<Spinner>(Resource.Id.format_spinner).SetSelection(1);
			screen.View.FindViewById<Button>(Resource.Id.export_button).PerformClick();
			Host.Run();
			Assert.Equal("Cloud Photos", Alert.Title);

			// The positive button continues the export without the photo.
			Alert.GetButton(-1).PerformClick();
			Host.Run(500);
			Assert.Equal(Localized.ExportComplete, Alert.Title);
		}

		// Another app opens a .paprikarecipes file: its recipes are listed, and Import imports the checked ones.
		[Fact]
		public void SharedRecipesFileIsListedAndImported()
		{
			var intent = new Android.Content.Intent(Host.Application, activity.GetType()) { Action = Android.Content.Intent.ActionView };
			// An ActionView intent with a file Uri is how another app hands over the file.
			intent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(Data("ImportScreen/shared.paprikarecipes"))));
			Host.Application.StartActivity(intent);
			Host.Run();
			var screen = activity.SupportFragmentManager.FindFragmentByTag("import");
			// Both recipes in the shared file are listed as rows.
			Assert.Equal(2, screen.View.FindViewById<RecyclerView>(Resource.Id.recyclerView).ChildCount);

			screen.View.FindViewById<Button>(Resource.Id.import_button).PerformClick();
			Host.Run(500);
			Assert.Equal(Localized.ImportComplete, Alert.Title);
			// This message ends with a space, unlike the message from the Settings Import screen.
			Assert.Equal("2 recipes imported. ", Alert.Message);
		}
	}
}
