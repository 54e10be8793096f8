/*
 * Checks that PaprikaImporter reads each supported file format into stored recipes, categories and
 * photos. Each test builds a file from fixtures under Data/Import beside this source, or zips or
 * generates one in memory. It passes the bytes through Import and compares the returned (new,
 * updated) counts. It then reads the stored recipes back through AssertRecipe. The repository and
 * photo store are shared by every test, so the constructor empties recipes first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Data.Sqlite;
using Paprika.Android.Billing;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Importers;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Xunit;
using Format = Paprika.Shared.Importers.PaprikaImporter.Format;

namespace App.Tests
{
	public class ImportTests
	{
		/// <summary>
		/// Base64 PNG fixture, used as photo entries in archives and as a data URL in the
		/// Pepperplate database.
		/// </summary>
		internal const string PngBase64 = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR42mM4YywIRwzEcQDF8xEBq7HGQQAAAABJRU5ErkJggg==";
		internal static readonly byte[] Png = Convert.FromBase64String(PngBase64);

		public ImportTests()
		{
			// xUnit builds a new instance for each test, so this clearing runs before every test.
			ClearRecipes();
		}

		internal static byte[] Data(string name)
		{
			// The path comes from the source file's location at compile time, so fixtures are read
			// from the test project's Data/Import folder rather than the build output.
			return File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(SourceFile()), "Data", "Import", name));
		}

		/// <summary>
		/// CallerFilePath fills path with the full path of this source file when no argument is
		/// given.
		/// </summary>
		static string SourceFile([CallerFilePath] string path = null) => path;

		/// <summary>Each test starts without recipes (one database serves the whole run, and the trial allows 20).</summary>
		internal static void ClearRecipes()
		{
			Repository.Recipes.FetchAll(false).ForEach(r => r.DeleteEntityFromSync());
			Repository.RecipePhotos.FetchAll(false).ForEach(p => p.DeleteEntityFromSync());
		}

		internal static (int NewRecipes, int UpdatedRecipes) Import(byte[] file, string filename, Format format)
		{
			using (var stream = new MemoryStream(file))
			{
				// The stream is disposed once the importer returns its counts, so the importer
				// must finish reading inside this call.
				return new PaprikaImporter().Import(stream, filename, format);
			}
		}

		internal static byte[] Zip(params (string Name, byte[] Data)[] entries)
		{
			var stream = new MemoryStream();
			// leaveOpen is true so that disposing the archive, which writes its central directory,
			// does not also close the stream read by ToArray below.
			using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
			{
				foreach (var (name, data) in entries)
				{
					using (var entry = zip.CreateEntry(name).Open())
					{
						entry.Write(data, 0, data.Length);
					}
				}
			}
			// Runs only after the using block, so the returned bytes hold a complete archive.
			return stream.ToArray();
		}

		internal static Recipe Find(string name)
		{
			var id = Repository.Recipes.FindFirstRecipeIdByName(name);
			// Fails with the recipe name before id.Value could throw on a missing recipe.
			Assert.True(id.HasValue, "no recipe named " + name);
			return Repository.Recipes.FindById(id.Value);
		}

		/// <summary>Checks one stored recipe: an ingredient, a direction, its categories, its gallery photos and whether it has a thumbnail file.</summary>
		internal static Recipe AssertRecipe(string name, string ingredient, string direction, string categories, int photos, bool thumbnail)
		{
			var recipe = Find(name);
			Assert.Contains(ingredient, recipe.Ingredients);
			Assert.Contains(direction, recipe.Directions);
			// Names are sorted ordinally and joined with commas, so "Dips,Mexican" matches
			// whatever order they were stored in; a recipe with no categories gives "".
			var names = Repository.RecipeCategories.FetchCategoriesForRecipe(recipe).Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal);
			Assert.Equal(categories, string.Join(",", names));
			// Only photos for which PhotoManager reports a file path are counted, so a photo row
			// without a stored image does not count.
			Assert.Equal(photos, Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid).Count(p => PhotoManager.Shared.FilePathForPhoto(p) != null));
			Assert.Equal(thumbnail, PhotoManager.Shared.FilePathForThumbnail(recipe, false) != null);
			return recipe;
		}

		[Fact]
		public void ImportsYaml()
		{
			// (2, 0) means the YAML held two recipes and both were added, none updated.
			Assert.Equal((2, 0), Import(Data("recipes.yml"), "recipes.yml", Format.YAML));
			var recipe = AssertRecipe("Guacamole", "3 avocados\n1 lime", "Stir in the lime juice.", "Dips,Mexican", 1, true);
			Assert.Equal(5, recipe.Rating);
			AssertRecipe("Salsa", "4 tomatoes", "Chop and mix.", "Dips", 0, false);
		}

		[Fact]
		public void ImportsPaprikaRecipe()
		{
			Assert.Equal((1, 0), Import(Data("recipe.paprikarecipe"), "Pesto Pasta.paprikarecipe", Format.Paprika));
			var recipe = AssertRecipe("Pesto Pasta", "200 g pasta\n1 jar pesto", "Stir in the pesto.", "Pasta,Quick", 1, true);
			// The recipe keeps the uid written in the file, which is what lets the second import
			// below match and update it.
			Assert.Equal("4F1C2D3E-0000-4000-8000-000000000001", recipe.Uid);
			// The same file again updates that recipe instead of adding one.
			Assert.Equal((1, 1), Import(Data("recipe.paprikarecipe"), "Pesto Pasta.paprikarecipe", Format.Paprika));
		}

		[Fact]
		public void ImportsPaprikaRecipes()
		{
			var json = Data("recipe.paprikarecipe");
			var compressed = new MemoryStream();
			// The first archive entry is gzip-compressed and the second is plain JSON, so the
			// importer has to accept both forms inside a .paprikarecipes archive.
			using (var gzip = new GZipStream(compressed, CompressionLevel.Optimal))
			{
				// The GZipStream is disposed before compressed.ToArray, which flushes the gzip
				// footer into the buffer.
				gzip.Write(json, 0, json.Length);
			}
			// The copy gets a new name and, with 0001 turned into 0003, a different uid, so it is
			// counted as a new recipe instead of updating Pesto Pasta.
			var second = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(json).Replace("Pesto Pasta", "Pesto Salad").Replace("0001", "0003").Replace("0002", "0004"));
			var file = Zip(("Pesto Pasta.paprikarecipe", compressed.ToArray()), ("Pesto Salad.paprikarecipe", second));
			Assert.Equal((2, 0), Import(file, "Export.paprikarecipes", Format.Paprika));
			AssertRecipe("Pesto Pasta", "1 jar pesto", "Boil the pasta.", "Pasta,Quick", 1, true);
			AssertRecipe("Pesto Salad", "1 jar pesto", "Boil the pasta.", "Pasta,Quick", 1, true);
		}

		[Fact]
		public void ImportsMasterCookMx2AndMz2()
		{
			Assert.Equal((2, 0), Import(Data("recipes.mx2"), "recipes.mx2", Format.MasterCook));
			// The blank line between directions shows that separate steps are joined with an empty
			// line.
			var recipe = AssertRecipe("Pancakes", "2 cups flour, sifted\n1 egg", "Mix everything.\n\nFry in a hot pan.", "Breakfast", 0, false);
			Assert.Equal("20 min", recipe.PrepTime);
			AssertRecipe("Crêpes", "1 cup milk", "Whisk and fry thinly.", "Breakfast,French", 0, false);

			// In an MZ2 archive the img attribute names a photo beside the document.
			ClearRecipes();
			// The same MX2 document is zipped with a photo and imported under an .mz2 name, so the
			// Pancakes recipe now gets one photo and a thumbnail.
			Assert.Equal((2, 0), Import(Zip(("recipes.mx2", Data("recipes.mx2")), ("pancakes.png", Png)), "recipes.mz2", Format.MasterCook));
			AssertRecipe("Pancakes", "1 egg", "Fry in a hot pan.", "Breakfast", 1, true);
		}

		[Fact]
		public void ImportsMasterCookMxp()
		{
			Assert.Equal((2, 0), Import(Data("recipes.mxp"), "recipes.mxp", Format.MasterCook));
			var recipe = AssertRecipe("Waffles", "2 cups flour -- sifted\n2 eggs", "Bake in the waffle iron.", "Breakfast,Sweet", 0, false);
			// Servings, prep time, source and notes are checked together as one tuple.
			Assert.Equal(("4 servings", "30 min", "Grandpa", "Top with syrup."), (recipe.Servings, recipe.PrepTime, recipe.Source, recipe.Notes));
			AssertRecipe("Porridge", "1 cup oats", "Simmer in water.", "Breakfast", 0, false);
		}

		[Fact]
		public void ImportsMealMaster()
		{
			Assert.Equal((2, 0), Import(Data("recipes.mmf"), "recipes.mmf", Format.MealMaster));
			AssertRecipe("Tomato Soup", "2 tb Butter\n1 lb Tomatoes; chopped", "Add the tomatoes and simmer.", "Quick,Soups", 0, false);
			AssertRecipe("Onion Soup", "3 Onions; sliced", "Brown the onions slowly.", "Soups", 0, false);
		}

		[Fact]
		public void ImportsPepperplateDatabase()
		{
			var path = Path.Combine(TestSetup.DataFolder, "pepperplate.db");
			// Pooling is off so the file is released when the connection is disposed, before its
			// bytes are read for the import.
			using (var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
			{
				connection.Open();
				// Columns have no declared types, and SQLite stores whatever values the inserts
				// bind.
				Exec(connection, "CREATE TABLE Recipe (Id, Title, Description, Yield, ActiveTime, TotalTime, Note, Favorite, Source, OriginalUrl, ImageUrl);" +
					"CREATE TABLE IngredientGroup (Id, RecipeId, Title, DisplayOrder); CREATE TABLE Ingredient (GroupId, Quantity, Text, DisplayOrder);" +
					"CREATE TABLE DirectionGroup (Id, RecipeId, Title, DisplayOrder); CREATE TABLE Direction (GroupId, Text, DisplayOrder);" +
					"CREATE TABLE Tag (ID, Text); CREATE TABLE ItemTag (RecipeId, TagId)");
				// The image is a data URL; the assertion below expects a thumbnail for this recipe
				// but no gallery photo.
				Exec(connection, "Recipe", 1, "Roast Chicken", "Sunday roast.", "4", "20 min", "1 hr 30 min", "Rest before carving.", 1, "Farm Book", "http://example.com/chicken", "data:image/png;base64," + PngBase64);
				Exec(connection, "Recipe", 2, "Gravy", null, null, null, null, null, 0, null, null, null);
				Exec(connection, "IngredientGroup", 1, 1, "Rub", 1);
				// The untitled group has DisplayOrder 0, so its "whole chicken" comes before the
				// "Rub:" heading group in the expected ingredients.
				Exec(connection, "IngredientGroup", 2, 1, null, 0);
				Exec(connection, "IngredientGroup", 3, 2, null, 0);
				Exec(connection, "Ingredient", 2, "1", "whole chicken", 0);
				Exec(connection, "Ingredient", 1, "2 tbsp", "butter", 0);
				// A null quantity leaves only the text, giving the line "salt".
				Exec(connection, "Ingredient", 1, null, "salt", 1);
				Exec(connection, "Ingredient", 3, "1 cup", "pan juices", 0);
				Exec(connection, "DirectionGroup", 1, 1, null, 0);
				Exec(connection, "DirectionGroup", 2, 2, null, 0);
				// Directions are inserted out of order; DisplayOrder puts "Rub the chicken."
				// first, with steps joined by a blank line.
				Exec(connection, "Direction", 1, "Roast 90 minutes.", 1);
				Exec(connection, "Direction", 1, "Rub the chicken.", 0);
				Exec(connection, "Direction", 2, "Reduce the juices.", 0);
				Exec(connection, "Tag", 5, "Dinner");
				Exec(connection, "Tag", 6, "Sauces");
				Exec(connection, "ItemTag", 1, 5);
				Exec(connection, "ItemTag", 2, 6);
			}
			Assert.Equal((2, 0), Import(File.ReadAllBytes(path), "backup.db", Format.Pepperplate));
			var recipe = AssertRecipe("Roast Chicken", "1 whole chicken\nRub:\n2 tbsp butter\nsalt", "Rub the chicken.\n\nRoast 90 minutes.", "Dinner", 0, true);
			// The imported CookTime is expected to be ActiveTime ("20 min"), and OriginalUrl
			// becomes SourceUrl.
			Assert.Equal(("Sunday roast.", "20 min", "Rest before carving.", "http://example.com/chicken"), (recipe.Description, recipe.CookTime, recipe.Notes, recipe.SourceUrl));
			AssertRecipe("Gravy", "1 cup pan juices", "Reduce the juices.", "Sauces", 0, false);
		}

		/// <summary>Runs one statement, or inserts one row whose values are bound as parameters.</summary>
		static void Exec(SqliteConnection connection, string table, params object[] values)
		{
			using (var command = connection.CreateCommand())
			{
				// With no values, the table argument is the SQL text itself; otherwise three
				// values give "INSERT INTO t VALUES (@p0, @p1, @p2)".
				command.CommandText = values.Length == 0 ? table : $"INSERT INTO {table} VALUES ({string.Join(", ", values.Select((v, i) => "@p" + i))})";
				for (var i = 0; i < values.Length; i++)
				{
					// A C# null is bound as DBNull.Value so it is stored as SQL NULL.
					command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
				}
				command.ExecuteNonQuery();
			}
		}

		[Fact]
		public void ImportsPepperplateZip()
		{
			// The one-byte readme entry is not a recipe; the count of 2 shows it is skipped rather
			// than failing the import.
			var file = Zip(("green-salad.txt", Data("pepperplate/green-salad.txt")), ("fruit-salad.txt", Data("pepperplate/fruit-salad.txt")), ("readme.md", new byte[1]));
			Assert.Equal((2, 0), Import(file, "pepperplate.zip", Format.Pepperplate));
			var recipe = AssertRecipe("Green Salad", "1 head lettuce\n2 tbsp olive oil", "Wash the lettuce.\nToss with the oil.", "Quick,Salads", 0, true);
			Assert.Equal(("Crisp and fresh.", "Garden Book", "2", "Best served cold."), (recipe.Description, recipe.Source, recipe.Servings, recipe.Notes));
			AssertRecipe("Fruit Salad", "2 apples\n1 orange", "Cut the fruit and mix.", "Salads", 0, false);
		}

		[Fact]
		public void ImportsCopyMeThatZip()
		{
			var file = Zip(("recipes.html", Data("copymethat.html")), ("images/soup.png", Png));
			Assert.Equal((2, 0), Import(file, "copymethat.zip", Format.CopyMeThat));
			// Recipes with no categories give an empty category string.
			var recipe = AssertRecipe("Lentil Soup", "1 cup lentils\n1 onion", "Rinse the lentils.\n\nSimmer 30 minutes.", "", 1, true);
			Assert.Equal(("Example.com", "Freezes well."), (recipe.Source, recipe.Notes));
			recipe = AssertRecipe("Pea Soup", "2 cups peas", "Cook and blend.", "", 0, false);
			Assert.Equal("Soup Book", recipe.Source);
		}

		[Fact]
		public void ImportsCooknDvo()
		{
			var tables = new[] { "recipe", "recipe_desc", "ingredient", "food", "unit", "chapter", "media" };
			// Each table is a temp_<name>.dsv entry, with the photo file added after the seven
			// tables.
			var file = Zip(tables.Select(t => ("temp_" + t + ".dsv", Data("cookn/temp_" + t + ".dsv"))).Append(("rice.png", Png)).ToArray());
			Assert.Equal((2, 0), Import(file, "cookbook.dvo", Format.Cookn));
			var recipe = AssertRecipe("Steamed Rice", "2 cups white rice\n1/2 teaspoon salt to taste", "Boil the rice.\nSteam it for 10 minutes.", "Rice Dishes", 1, true);
			Assert.Equal("Plain rice.", recipe.Description);
			AssertRecipe("Fried Rice", "salt\n1 cup cooked rice\n2 eggs beaten", "Stir-fry everything.", "Rice Dishes", 0, false);
		}

		[Fact]
		public void ImportsLivingCookbookFdxAndFdxz()
		{
			Assert.Equal((2, 0), Import(Data("recipes.fdx"), "recipes.fdx", Format.LivingCookbook));
			var recipe = AssertRecipe("Chocolate Cake", "Batter:\n2 cups flour\n1/2 cup cocoa", "Mix the batter.\n\nBake 35 minutes.", "Baking,Cakes,Party", 1, true);
			Assert.Equal(("Rich and moist.", "Use good cocoa.\n\nLovely.", "Medium", 4L), (recipe.Description, recipe.Notes, recipe.Difficulty, recipe.Rating));
			// Cakes is stored with Desserts as its parent category.
			Assert.Equal(Repository.RecipeCategories.FindByName("Desserts").Uid, Repository.RecipeCategories.FindByName("Cakes").ParentUid);
			AssertRecipe("Apple Pie", "4 apples\npie crust", "Fill the crust and bake.", "Desserts", 0, false);

			// An FDXZ archive holds the same document as Data.xml, with image files under Images/.
			ClearRecipes();
			// The photo matched under Images/ gives Apple Pie one photo and a thumbnail, where the
			// plain FDX import gave none.
			Assert.Equal((2, 0), Import(Zip(("Data.xml", Data("recipes.fdx")), ("Images/pie.png", Png)), "recipes.fdxz", Format.LivingCookbook));
			AssertRecipe("Apple Pie", "4 apples", "Fill the crust and bake.", "Desserts", 1, true);
		}

		[Fact]
		public void ImportsMyCookbook()
		{
			Assert.Equal((2, 0), Import(Zip(("mycookbook.xml", Data("mycookbook.xml")), ("images/bread.png", Png)), "export.mcb", Format.MyCookbook));
			var recipe = AssertRecipe("Banana Bread", "3 bananas\n2 cups flour", "Mash the bananas.\nBake for 1 hour.", "Baking,Breads", 1, true);
			Assert.Equal(("1 loaf", "Freezes well.", 4L), (recipe.Servings, recipe.Notes, recipe.Rating));
			AssertRecipe("Scones", "1/2 cup butter", "Rub, shape and bake.", "Breads", 0, false);
		}

		[Fact]
		public void MalformedPaprikaRecipeFails()
		{
			// Neither compressed nor JSON: the parse error stops the import and nothing is saved.
			Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => Import(Encoding.UTF8.GetBytes("not a recipe"), "broken.paprikarecipe", Format.Paprika));
			// A count of zero confirms that no recipe was saved.
			Assert.Equal(0, Repository.Recipes.GetRecipeCount());
		}

		[Fact]
		public void TrialImportStopsAtRecipeLimit()
		{
			// The trial limit applies only when the full version is not active.
			Assert.False(PurchaseManager.Shared.IsFullVersion);
			// Builds limit + 1 one-line YAML entries, "- name: Trial 1" through "- name: Trial N",
			// each holding only a name.
			var yaml = string.Concat(Enumerable.Range(1, PurchaseManager.TrialRecipeLimit + 1).Select(i => $"- name: Trial {i}\n"));
			Assert.Throws<RecipeLimitException>(() => Import(Encoding.UTF8.GetBytes(yaml), "many.yml", Format.YAML));
			// The import throws at the extra recipe, but the recipes saved up to the limit stay
			// stored.
			Assert.Equal(PurchaseManager.TrialRecipeLimit, Repository.Recipes.GetRecipeCount());
		}
	}
}
