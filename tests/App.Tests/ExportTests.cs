/*
 * Round-trip tests for PaprikaExporter over the recipes that the constructor imports from a
 * Paprika file and a MealMaster file, three recipes in all. The HTML test reads back the index and
 * the per-recipe pages. It also checks the copied photos and the gallery script. The
 * .paprikarecipes test compares a snapshot of the store before export with one taken after wiping
 * it and importing the file again.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Exporters;
using Paprika.Shared.Managers;
using Xunit;
using Format = Paprika.Shared.Importers.PaprikaImporter.Format;

namespace App.Tests
{
	public class ExportTests
	{
		/// <summary>
		/// xUnit runs the constructor before every test, so each test starts from the same freshly
		/// imported recipes.
		/// </summary>
		public ExportTests()
		{
			ImportTests.ClearRecipes();
			ImportTests.Import(ImportTests.Data("recipe.paprikarecipe"), "Pesto Pasta.paprikarecipe", Format.Paprika);
			ImportTests.Import(ImportTests.Data("recipes.mmf"), "recipes.mmf", Format.MealMaster);
		}

		static string NewFolder(string name)
		{
			// The "N" GUID suffix gives each call its own folder, so runs never read files left by
			// an earlier export.
			var path = Path.Combine(TestSetup.DataFolder, name + "-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		[Fact]
		public void ExportsHtml()
		{
			var folder = NewFolder("html");
			var recipes = Repository.Recipes.FetchAll(false);
			// The boolean passed as true is the same in both tests; the returned count must match
			// the three imported recipes.
			Assert.Equal(3, new PaprikaExporter().Export(recipes, ExportFormat.Html, folder, true));

			var index = File.ReadAllText(Path.Combine(folder, "index.html"));
			var pesto = ImportTests.Find("Pesto Pasta");
			foreach (var recipe in recipes)
			{
				Assert.Contains($"href=\"Recipes/{recipe.FileTitle}.html\">{recipe.Name}</a>", index);
				// Tags are stripped so the name and ingredient lines match as plain text, whatever
				// markup surrounds them.
				var text = Regex.Replace(File.ReadAllText(Path.Combine(folder, "Recipes", recipe.FileTitle + ".html")), "<[^>]+>", "");
				Assert.Contains(recipe.Name, text);
				// Each ingredient line must survive separately, so a page that merged lines fails
				// here.
				Assert.All(recipe.Ingredients.Split('\n'), line => Assert.Contains(line, text));
			}
			// The thumbnail and the gallery photo are copied beside the pages, with the gallery script they use.
			var page1 = File.ReadAllText(Path.Combine(folder, "Recipes", "Pesto Pasta.html"));
			// Single() throws unless the pesto recipe has exactly one gallery photo.
			var photo = Repository.RecipePhotos.FetchPhotosForRecipe(pesto.Uid).Single();
			foreach (var file in new[] { pesto.Photo, photo.Filename })
			{
				Assert.True(File.Exists(Path.Combine(folder, "Recipes", "Images", pesto.Uid, file)), file);
				Assert.Contains($"Images/{pesto.Uid}/{file}", page1);
			}
			Assert.Contains("Resources/photoswipe.min.js", page1);
			Assert.True(File.Exists(Path.Combine(folder, "Recipes", "Resources", "photoswipe.min.js")));
		}

		[Fact]
		public void PaprikaRecipesExportReimports()
		{
			var path = Path.Combine(NewFolder("paprika"), "Export.paprikarecipes");
			// Uid is part of each line, so the reimport must keep the same identities, not just
			// equal content. Categories are sorted, so their order does not matter. The thumbnail
			// appears only as true or false, and photos only as a count.
			string Snapshot() => string.Join("\n", Repository.Recipes.FetchAll(false).OrderBy(r => r.Name).Select(r =>
				string.Join("|", r.Uid, r.Name, r.Ingredients, r.Directions, r.Servings, r.Rating,
					string.Join(",", Repository.RecipeCategories.FetchCategoriesForRecipe(r).Select(c => c.Name).OrderBy(n => n)),
					PhotoManager.Shared.FilePathForThumbnail(r, false) != null, Repository.RecipePhotos.FetchPhotosForRecipe(r.Uid).Count())));
			var before = Snapshot();

			Assert.Equal(3, new PaprikaExporter().Export(Repository.Recipes.FetchAll(false), ExportFormat.PaprikaRecipes, path, true));
			// The count check proves the compared snapshot can only come from the reimport.
			ImportTests.ClearRecipes();
			Assert.Equal(0, Repository.Recipes.GetRecipeCount());

			// The importer must report the pair (3, 0) for the file just written.
			Assert.Equal((3, 0), new Paprika.Shared.Importers.PaprikaImporter().Import(path, Format.Paprika));
			Assert.Equal(before, Snapshot());
		}
	}
}
