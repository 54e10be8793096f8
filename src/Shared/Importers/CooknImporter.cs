/*
 * Imports recipes from a zip archive of delimiter-separated text tables. Parse keeps the open
 * archive in a field, loads every table into memory through ParseDsvs, and then walks the recipe
 * table in ParseRecipes. That order matters, because recipe parsing reads the loaded lists and
 * opens photo entries in the still-open archive. Related rows are joined by linear scans with
 * FindRows. Each recipe's ingredients, category and photos come from the other tables before the
 * recipe is saved and counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;

namespace Paprika.Shared.Importers
{
	internal class CooknImporter : Importer
	{
		/// <summary>
		/// Valid only inside Parse's using block; ParseDsv and ParsePhotos read entries through it.
		/// </summary>
		private ZipArchive archive;
		/// <summary>
		/// Each row maps a header name to its cell text; a table whose entry is absent from the
		/// archive is an empty list.
		/// </summary>
		private List<Dictionary<string, string>> RecipeDsv;
		private List<Dictionary<string, string>> RecipeDescDsv;
		private List<Dictionary<string, string>> IngredientDsv;
		private List<Dictionary<string, string>> FoodDsv;
		private List<Dictionary<string, string>> UnitDsv;
		private List<Dictionary<string, string>> ChapterDsv;
		private List<Dictionary<string, string>> MediaDsv;

		public override int Parse(Stream stream)
		{
			using (archive = new ZipArchive(stream))
			{
				ParseDsvs();
				ParseRecipes();
			}
			return ProcessedRecipes;
		}

		private void ParseDsvs()
		{
			this.RecipeDsv = ParseDsv("temp_recipe.dsv");
			this.RecipeDescDsv = ParseDsv("temp_recipe_desc.dsv");
			this.IngredientDsv = ParseDsv("temp_ingredient.dsv");
			this.FoodDsv = ParseDsv("temp_food.dsv");
			this.UnitDsv = ParseDsv("temp_unit.dsv");
			this.ChapterDsv = ParseDsv("temp_chapter.dsv");
			this.MediaDsv = ParseDsv("temp_media.dsv");
		}

		private string Clean(string? input)
		{
			// Null becomes an empty string, so callers can chain string methods on the result.
			return input?.Trim() ?? "";
		}

		private void ParseRecipes()
		{
			foreach (var row in RecipeDsv)
			{
				CheckForCancellation();
				CheckRecipeLimit();
				var id = row["ID"];
				if (id == null)
				{
					continue;
				}
				// FirstOrDefault() gives null if no description row has this ID.
				var descRow = FindRows(RecipeDescDsv, "ID", id).FirstOrDefault();
				// Recipes without a matching description row are skipped, since the title and
				// description come from that row.
				if (descRow == null)
				{
					continue;
				}
				var recipe = new Recipe();
				recipe.Name = Clean(descRow["TITLE"]);
				recipe.Description = Clean(descRow["DESCRIPTION"]).NormalizeLineEndings();
				recipe.Directions = Clean(row["INSTRUCTIONS"]).NormalizeLineEndings();
				recipe.Servings = Clean(row["SERVES"]);
				recipe.PrepTime = Clean(row["PREPTIME_STRING"]);
				recipe.CookTime = Clean(row["COOKTIME_STRING"]);
				recipe.Ingredients = ParseIngredients(id);

				// The description's PARENT links to a chapter row whose TITLE becomes the
				// category; an empty title adds none.
				var chapterId = descRow["PARENT"];
				if (chapterId != null)
				{
					var chapterRow = FindRows(ChapterDsv, "ID", chapterId).FirstOrDefault();
					if (chapterRow != null)
					{
						var category = chapterRow["TITLE"];
						if (category.Length > 0)
						{
							AddCategoryToRecipe(category, recipe);
						}
					}
                }

				// Photos are saved before the recipe they belong to.
				var photos = ParsePhotos(id, recipe);
				SavePhotos(photos);
				SaveRecipe(recipe);
				ProcessedRecipes++;
			}
		}

		private List<RecipePhoto> ParsePhotos(string recipeId, Recipe recipe)
		{
			var photos = new List<RecipePhoto>();
			// Media rows point back to the recipe through ENTITY_ID, and each row's ID names the
			// archive entry holding the image bytes; rows without such an entry are skipped.
			var rows = FindRows(MediaDsv, "ENTITY_ID", recipeId);
			foreach (var row in rows)
			{
				var id = row["ID"];
				if (id == null)
				{
					continue;
				}
				var entry = archive.GetEntry(id);
				if (entry == null)
				{
					continue;
				}
				using (var fstream = entry.Open())
				{
					var data = fstream.ToBytes();
					AddPhotoAndThumbIfNeeded(data, recipe, photos);
				}
			}
			return photos;
		}

		/// <summary>
		/// One ingredient per line, ordered by DISPLAY_ORDER; OrderBy is stable, so equal orders
		/// keep table order, and no rows give an empty string.
		/// </summary>
		private string ParseIngredients(string recipeId)
		{
			var rows = FindRows(IngredientDsv, "PARENT_ID", recipeId);
			List<(string Text, int Order)> items = [];
			foreach (var row in rows)
			{
				items.Add(ParseIngredient(row));
            }

			var sorted = items.OrderBy(o => o.Order).Select(o => o.Text);
			return string.Join("\n", sorted);
		}

		/// <summary>
		/// Joins amount text, unit, pre-qualifier, food name and post-qualifier with single spaces,
		/// skipping empty or unmatched parts.
		/// </summary>
		private (string Text, int Order) ParseIngredient(Dictionary<string, string> row)
		{
			var builder = new StringBuilder();
			var amountQtyString = row["AMOUNT_QTY_STRING"];
			// An amount string of exactly "0" is left out, so a zero amount shows no number.
			if (amountQtyString != null && amountQtyString.Length > 0 && amountQtyString != "0")
			{
				builder.Append(amountQtyString + " ");
			}
			var plural = true;

			var qty = row["AMOUNT_QTY"];
			// Singular names are used only when AMOUNT_QTY is at most 1, e.g. 0.5 gives the
			// singular unit, 2 the plural; an empty quantity stays plural.
			if (qty != null && qty.Length > 0 && Convert.ToDouble(qty) <= 1)
			{
				plural = false;
			}

			var amountUnit = row["AMOUNT_UNIT"];
			if (amountUnit != null && amountUnit.Length > 0)
			{
				var unitRow = FindRows(UnitDsv, "ID", amountUnit).FirstOrDefault();
				if (unitRow != null)
				{
					var name = unitRow["NAME"];
					var pluralName = unitRow["PLURAL_NAME"];
					// The plural name is used only when non-empty; otherwise NAME serves for both.
					var unit = plural && pluralName.Length > 0 ? pluralName : name;
					builder.Append(unit + " ");
				}
			}
			var qual = row["PRE_QUALIFIER"];
			if (qual != null && qual.Length > 0)
			{
				builder.Append(qual + " ");
			}
			var foodId = row["INGREDIENT_FOOD_ID"];
			if (foodId != null && foodId.Length > 0)
			{
				var foodRow = FindRows(FoodDsv, "ID", foodId).FirstOrDefault();
				if (foodRow != null)
				{
					var name = foodRow["NAME"];
					var pluralName = foodRow["PLURAL_NAME"];
					var food = plural && pluralName.Length > 0 ? pluralName : name;
					builder.Append(food + " ");
				}
			}
			var postQual = row["POST_QUALIFIER"];
			if (postQual != null && postQual.Length > 0)
			{
				builder.Append(postQual + " ");
			}

			// Rows without DISPLAY_ORDER sort as 0.
			var order = 0;
			var orderStr = row["DISPLAY_ORDER"];
			if (orderStr != null && orderStr.Length > 0)
			{
				order = Convert.ToInt32(orderStr);
			}

			return (builder.ToString().Trim(), order);
        }

		/// <summary>
		/// Lazy linear scan; every call re-reads the whole table.
		/// </summary>
		private IEnumerable<Dictionary<string, string>> FindRows(List<Dictionary<string, string>> dsv, string column, string key)
		{
			return dsv.Where(o => o[column] == key);
        }

		/// <summary>
		/// Reads the entry as ISO-8859-1, splits the text into records on the record separator and
		/// each record into cells on the cell separator. Record 0 maps cell positions to column
		/// names; each later record becomes a row, with the literal "[null]" stored as an empty
		/// string.
		/// </summary>
		private List<Dictionary<string, string>> ParseDsv(string filename)
		{
			var rows = new List<Dictionary<string, string>>();
			var entry = archive.GetEntry(filename);
			if (entry != null)
			{
				using (var stream = entry.Open())
				using (var reader = new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1")))
				{
					var content = reader.ReadToEnd();
					var lines = content.Split("!@#%^&*()");
					var header = new Dictionary<int, string>();
					for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
					{
						var line = lines[lineIndex];
						// Skips empty records, such as one after a trailing separator.
						if (line.Length == 0)
						{
							continue;
						}
						var cells = line.Split("||||");
						var row = new Dictionary<string, string>();
						for (int cellIndex = 0; cellIndex < cells.Length; cellIndex++)
						{
							var cell = cells[cellIndex];
							if (lineIndex == 0)
							{
								header[cellIndex] = cell;
							}
							else
							{
								row[header[cellIndex]] = (cell != "[null]") ? cell : "";
							}
						}
						if (lineIndex > 0)
						{
							rows.Add(row);
						}
					}
				}
			}
			return rows;
		}
	}
}
