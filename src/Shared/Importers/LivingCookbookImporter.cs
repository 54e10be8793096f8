/*
 * Streams Living Cookbook XML through an XmlReader. Chapters are gathered into CategoryInfo
 * entries and turned into linked categories when the CookbookChapters element closes. Each Recipe
 * start element resets a set of locals; the elements that follow add ingredients, directions,
 * notes, photos and attributes to them. The matching end element saves the recipe. A recipe's
 * chapter is looked up when it starts, so only chapters that appear earlier in the document are
 * found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
	internal class LivingCookbookImporter : Importer
	{
		public override int Parse(Stream stream)
		{
			return ParseDocument(stream);
		}

		protected int ParseDocument(Stream stream)
		{
			// Sanitize the data. The <RecipeNutrition> node is invalid XML for some reason.

			var nutritionRegex = new Regex(@"<RecipeNutrition.*?\/>");
			// The whole document is read into memory. The non-greedy pattern removes text from
			// each "<RecipeNutrition" up to the first "/>" on the same line, because "." does not
			// match newlines.
			var rawXml = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
			var sanitizedXml = nutritionRegex.Replace(rawXml, "");

			using var strReader = new StringReader(sanitizedXml);
			using var reader = XmlReader.Create(strReader);

			// State for the recipe currently open; it is overwritten at the next Recipe start
			// element.
			Recipe recipe = null;
			List<string> ingredients = null;
			List<string> directions = null;
			List<string> description = null;
			List<string> notes = null;
			List<RecipePhoto> photos = null;
			string categoryName = null;
			var categoriesInfo = new Dictionary<string, CategoryInfo>();
			string recipeTypes = null;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					var name = reader.Name;
					if (name.Equals("CookbookChapter"))
					{
						var id = reader.GetAttribute("ID");
						var label = reader.GetAttribute("Name");
						var parentId = reader.GetAttribute("ParentChapterID");
						// A later chapter with the same ID replaces the earlier entry.
						categoriesInfo[id] = new CategoryInfo { Id = id, ParentId = parentId, Name = label };
					}
					else if (name.Equals("Recipe"))
					{
						recipe = new Recipe();
						ingredients = new List<string>();
						directions = new List<string>();
						notes = new List<string>();
						description = new List<string>();
						photos = new List<RecipePhoto>();
						categoryName = null;
						recipeTypes = null;

						recipe.Name = reader.GetAttribute("Name");
						recipe.Difficulty = ParseDifficulty(reader.GetAttribute("DegreeOfDifficulty"));
						recipe.Source = reader.GetAttribute("Source");
						recipe.SourceUrl = reader.GetAttribute("WebPage");
						recipe.PrepTime = ParseTime(reader.GetAttribute("PreparationTime"));
						recipe.CookTime = ParseTime(reader.GetAttribute("CookingTime"));
						recipe.TotalTime = ParseTime(reader.GetAttribute("ReadyInTime"));
						recipe.Servings = reader.GetAttribute("Servings");
						recipeTypes = reader.GetAttribute("RecipeTypes");

						var comments = reader.GetAttribute("Comments");
						if (comments != null && !comments.IsBlank())
						{
							description.Add(comments);
						}

						// If this recipe has a chapter ID, map to the category string here
						var chapterId = reader.GetAttribute("CookbookChapterID");
						if (chapterId != null)
						{
							var category = categoriesInfo.Get(chapterId);
							if (category != null)
							{
								categoryName = category.Name;
							}
						}
					}
					else if (name.Equals("RecipeImage"))
					{
						var bytes = ParseImage(reader);
						if (bytes != null)
						{
							// Duplicates are suppressed, so an identical image repeated within one
							// recipe is listed once.
							AddPhotoAndThumbIfNeeded(bytes, recipe, photos, PhotoManager.ExifOrientation.Normal, true);
						}
					}
					else if (name.Equals("ProcedureText"))
					{
						// Advances to the child text node so that Value holds the element's text.
						reader.Read();
						directions.Add(reader.Value);
					}
					else if (name.Equals("RecipeNutrition"))
					{
						// Only attributes that are present are listed, always in this order. For
						// example, Calories="250" and TotalFat="10" give "Calories: 250\nTotal
						// Fat: 10g".
						var nutrients = new List<string>();
						ParseNutrient(reader, "Amount Per", "ServingSize", false, nutrients);
						ParseNutrient(reader, "Calories", "Calories", false, nutrients);
						ParseNutrient(reader, "Total Fat", "TotalFat", true, nutrients);
						ParseNutrient(reader, "Saturated Fat", "SaturatedFat", true, nutrients);
						ParseNutrient(reader, "Cholesterol", "Cholesterol", true, nutrients);
						ParseNutrient(reader, "Sodium", "Sodium", true, nutrients);
						ParseNutrient(reader, "Potassium", "Potassium", true, nutrients);
						ParseNutrient(reader, "Total Carbohydrate", "TotalCarbohydrate", true, nutrients);
						ParseNutrient(reader, "Fiber", "Fiber", true, nutrients);
						ParseNutrient(reader, "Sugar", "Sugar", true, nutrients);
						ParseNutrient(reader, "Protein", "Protein", true, nutrients);
						recipe.NutritionalInfo = string.Join("\n", nutrients);
					}
					else if (name.Equals("RecipeIngredient"))
					{
						var quantity = reader.GetAttribute("Quantity");
						var unit = reader.GetAttribute("Unit");
						var item = reader.GetAttribute("Ingredient");
						var heading = reader.GetAttribute("Heading");
						// Blank parts are dropped and the rest are joined with spaces. Quantity
						// "2", Unit "cups" and Ingredient " flour " give "2 cups flour". With
						// Heading "Y", an item "Dough" becomes "Dough:".
						var parts = new List<string>();
						// An absent attribute is null and is skipped.
						new List<string> { quantity, unit, item }.ForEach(ingredientString =>
						{
							if (ingredientString != null && ingredientString.Trim().Length > 0)
							{
								parts.Add(ingredientString.Trim());
							}
						});
						if (parts.Count > 0)
						{
							var text = string.Join(" ", parts);
							ingredients.Add("Y".Equals(heading) ? text + ":" : text);
						}
					}
					else if (name.Equals("RecipeAuthorNote"))
					{
						reader.Read();
						var text = reader.Value;
						if (text != null && text.Trim().Length > 0)
						{
							notes.Add(text.Trim());
						}
					}
					else if (name.Equals("RecipeTip"))
					{
						reader.Read();
						var text = reader.Value;
						if (text != null && text.Trim().Length > 0)
						{
							notes.Add(text.Trim());
						}
					}
					else if (name.Equals("RecipeReview"))
					{
						// Each review overwrites the rating, so the last review in the recipe
						// wins. The review text is appended to the notes.
						recipe.Rating = ParseRating(reader.GetAttribute("Rating"));
						// A self-closing review has no text node, so the reader is not advanced
						// past it.
						if (!reader.IsEmptyElement)
						{
							reader.Read();
							var text = reader.Value;
							if (text != null && text.Trim().Length > 0)
							{
								notes.Add(text.Trim());
							}
						}
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					var name = reader.Name;
					if (name.Equals("Recipe"))
					{
						// Saves the recipe and counts it, which in turn reports progress.
						SaveRecipe(recipe, ingredients, directions, description, notes, photos, categoryName, recipeTypes);
						ProcessedRecipes++;
					}
					else if (name.Equals("CookbookChapters"))
					{
						FinishParsingCategories(categoriesInfo);
					}
				}
			}
			return ProcessedRecipes;
		}

		/// <summary>
		/// Works in two passes. The first resolves each chapter to a category keyed by chapter ID,
		/// skipping blank names. The second links children to parents. An empty ParentId or "0"
		/// marks a top-level chapter. A parent is set only when the category has none yet and is
		/// not its own parent, which can happen when two chapters share a name.
		/// </summary>
		private void FinishParsingCategories(Dictionary<string, CategoryInfo> categoriesInfo)
		{
			CheckForCancellation();
			var categories = new Dictionary<string, RecipeCategory>();
			foreach (var info in categoriesInfo.Values)
			{
				var category = GetCategory(info.Name);
				if (category == null)
				{
					continue;
				}
				categories[info.Id] = category;
			}

			foreach (var info in categoriesInfo.Values)
			{
				if (string.IsNullOrEmpty(info.ParentId) || info.ParentId == "0")
				{
					continue;
				}

				var category = categories.Get(info.Id);
				var parent = categories.Get(info.ParentId);
				if (category != null && parent != null && category.ParentUid == null && category.Uid != parent.Uid)
				{
					category.ParentUid = parent.Uid;
					Repository.RecipeCategories.Save(category);
					Messenger.Shared.Send(new EntityUpdated(category, ChangeType.Update, true), typeof(RecipeCategory));
				}
			}
		}

		/// <summary>
		/// Clamps the value to 0–5: "7" gives 5, "-2" gives 0, and a missing or non-numeric value
		/// gives 0.
		/// </summary>
		private int ParseRating(string ratingString)
		{
			var parsed = 0;
			if (!int.TryParse(ratingString, out parsed))
			{
				return 0;
			}
			return Math.Max(Math.Min(parsed, 5), 0);
		}

		/// <summary>
		/// A missing or non-integer value gives an empty string; otherwise Time.Format produces the
		/// text.
		/// </summary>
		private string ParseTime(string timeString)
		{
			var parsed = 0;
			if (!int.TryParse(timeString, out parsed))
			{
				return "";
			}
			return Time.Format(parsed);
		}

		/// <summary>
		/// Maps 1–2 to Easy, 3 to Medium and 4–5 to Hard. Other numbers and non-numbers give an
		/// empty string.
		/// </summary>
		private string ParseDifficulty(string difficultyString)
		{
			var parsed = 0;
			if (!int.TryParse(difficultyString, out parsed))
			{
				return "";
			}

			switch (parsed)
			{
				case 1:
				case 2:
					return "Easy";
				case 3:
					return "Medium";
				case 4:
				case 5:
					return "Hard";
				default:
					return "";
			}
		}

		/// <summary>
		/// Decodes only inline data whose dt:dt attribute is "bin.base64" (in any case). Otherwise
		/// it returns null, so an override can look elsewhere. Malformed base64 makes
		/// FromBase64String throw FormatException.
		/// </summary>
		protected virtual byte[] ParseImage(XmlReader reader)
		{
			var bytesType = reader.GetAttribute("dt:dt");
			if (bytesType != null && bytesType.Equals("bin.base64", StringComparison.OrdinalIgnoreCase))
			{
				reader.Read();
				var text = reader.Value;
				if (text != null)
				{
					return System.Convert.FromBase64String(text);
				}
			}
			return null;
		}

		/// <summary>
		/// Appends "label: value", adding "g" when grams is set; a missing or empty attribute adds
		/// nothing.
		/// </summary>
		private void ParseNutrient(XmlReader reader, string label, string attribute, bool grams, List<string> nutrients)
		{
			var value = reader.GetAttribute(attribute);
			if (!string.IsNullOrEmpty(value))
			{
				nutrients.Add($"{label}: {value}{(grams ? "g" : "")}");
			}
		}

		/// <summary>
		/// Cancellation and the limit are checked before anything is written, so a thrown exception
		/// leaves this recipe unsaved. The recipe is linked to its chapter's category and to each
		/// RecipeTypes entry, then its photos are saved, then the recipe.
		/// </summary>
		private void SaveRecipe(
			Recipe recipe,
			List<string> ingredients,
			List<string> directions,
			List<string> description,
			List<string> notes,
			List<RecipePhoto> photos,
			string categoryName,
			string recipeTypes)
		{
			CheckForCancellation();
			CheckRecipeLimit();
			recipe.Ingredients = string.Join("\n", ingredients);
			recipe.Directions = string.Join("\n\n", directions);
			recipe.Description = string.Join("\n\n", description);
			recipe.Notes = string.Join("\n\n", notes);

			if (categoryName != null)
			{
				AddCategoryToRecipe(categoryName, recipe);
			}

			if (recipeTypes != null)
			{
				// For example, "Dessert, Vegan," gives the categories "Dessert" and "Vegan"; the
				// empty part is skipped.
				var types = recipeTypes.Split(new[] { ',' });
				foreach (var type in types)
				{
					if (type.Trim().Length > 0)
					{
						AddCategoryToRecipe(type.Trim(), recipe);
					}
				}
			}

			SavePhotos(photos);
			SaveRecipe(recipe);
		}

		/// <summary>
		/// Chapter attributes held until all chapters have been read.
		/// </summary>
		private class CategoryInfo
		{
			public string Id { get; set; }
			public string ParentId { get; set; }
			public string Name { get; set; }
		}
	}
}
