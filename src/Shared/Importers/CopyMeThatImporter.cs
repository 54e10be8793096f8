/*
 * Imports recipes from a zip archive of HTML pages and image files. Parse scans each entry whose
 * extension is html in any case, parses it with AngleSharp and passes each div.recipe element to
 * ProcessRecipe, which reads fields by id and class and saves the recipe after its photo. The
 * archive stays in a field so ParsePhoto can open image entries while the using block is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
	internal class CopyMeThatImporter : Importer
	{
		private ZipArchive archive;

		public override int Parse(Stream stream)
		{
			using (archive = new ZipArchive(stream))
			{
				foreach (var file in archive.Entries)
				{
					if (Path.GetExtension(file.Name).ToLower().TrimStart('.') == "html")
					{
						using (var htmlStream = file.Open())
						{
							var context = BrowsingContext.New(Configuration.Default);
							var parser = context.GetService<IHtmlParser>();
							var document = parser.ParseDocument(htmlStream);
							var recipes = document.QuerySelectorAll("div.recipe");
							// Set from the current HTML file's recipe count, so with several files
							// it holds the last file's count.
							TotalRecipes = recipes.Length;
							foreach (var recipe in recipes)
							{
								ProcessRecipe(recipe);
							}
						}
					}
				}
			}
			return ProcessedRecipes;
		}

		protected void ProcessRecipe(IElement element)
		{
			CheckForCancellation();
			CheckRecipeLimit();

			var name = element.QuerySelector("#name")?.TextContent;
			var yield = element.QuerySelector("#recipeYield")?.TextContent;

			var ingredients = "";
			foreach (var ingredientEl in element.QuerySelectorAll(".recipeIngredient"))
			{
				// Ingredients are separated by newlines, directions and notes by blank lines; the
				// Trim calls below drop the leading separator.
				ingredients += "\n" + ingredientEl.TextContent.Trim();
			}

			var directions = "";
			foreach (var instructionEl in element.QuerySelectorAll(".instruction"))
			{
				directions += "\n\n" + instructionEl.TextContent.Trim();
			}

			var notes = "";
			foreach (var noteEl in element.QuerySelectorAll(".recipeNote"))
			{
				notes += "\n\n" + noteEl.TextContent.Trim();
			}

			var url = element.QuerySelector("#original_link")?.TextContent.Trim();
			var source = element.QuerySelector("#link")?.TextContent.Trim();

			var recipe = new Recipe();
			recipe.Uid = recipe.GenerateUid();
			recipe.Name = name;
			recipe.Servings = yield;
			recipe.Ingredients = ingredients.Trim();
			recipe.Directions = directions.Trim();
			recipe.Notes = notes.Trim();
			// A non-empty original link gives both the URL and, through its domain, the source
			// name; the plain link text is the source only when there is no original link.
			if (url != null && url.HasContent())
			{
				recipe.SourceUrl = url;
				recipe.Source = url.Domain();
			}
			else if (source?.HasContent() == true)
			{
				recipe.Source = source;
			}

			ParsePhoto(element, recipe);
			SaveRecipe(recipe);
			ProcessedRecipes++;
		}

		protected void ParsePhoto(IElement element, Recipe recipe)
		{
			var image = element.QuerySelector(".recipeImage")?.GetAttribute("src");
			if (!string.IsNullOrEmpty(image))
			{
				try
				{
					// The img src is used as the archive entry path; a missing entry or bad image
					// lands in the catch and is logged, and the recipe is still saved.
					var entry = archive.GetEntry(image);
					using (var fstream = entry.Open())
					{
						var data = fstream.ToBytes();
						var photos = new List<RecipePhoto>();
						AddPhotoAndThumbIfNeeded(data, recipe, photos);
						SavePhotos(photos);
					}
				}
				catch (Exception ex)
				{
					Log.Error("CopyMeThat image could not be parsed.", ex);
				}
			}
		}
	}
}
