/*
 * Parses Meal-Master text exports into saved recipes with a state machine driven by lines. A start
 * marker line resets the buffers, and Title, Categories and Yield/Servings lines fill fields.
 * Inside a recipe the state sends lines to ingredients or directions, and an end marker line saves
 * the recipe through SaveRecipe and clears everything. IsRecipeStart is tested before IsRecipeEnd
 * because start markers begin with the same runs of M or dashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
namespace Paprika.Shared.Importers
{
	internal class MealMasterImporter: Importer
	{
		/// <summary>
		/// Matches section headers such as "MMMMM-----SAUCE-----" or "-----SAUCE=====", and
		/// captures the header text "SAUCE".
		/// </summary>
		static Regex IngredientHeaderRegex = new Regex(@"(?:M{5,})?-{5,}([\w\s]+)(?:-{5,}|={5,})");

		public override int Parse (Stream stream)
		{
			//get proper text encoding
			var encoding = Encoding.GetEncoding("ISO-8859-1");

			// state
			var state = MMfImporterState.None;
			Dictionary<string,string> data = new Dictionary<string, string>();
			List<string> directions = new List<string>();
			List<string> ingredients = new List<string>();
			List<string> categories = new List<string>();

			foreach (var line in stream.ReadLines (encoding)) {
				var stripped = line.Trim ();
				if (IsRecipeStart(stripped)) {
					// clear out old one
					data = new Dictionary<string, string>();
					directions = new List<string>();
					ingredients = new List<string>();
					categories = new List<string>();
				} else if (IsRecipeEnd (stripped)) {
					// An end marker with no collected fields saves nothing and leaves the state
					// unchanged; a recipe is saved only when its end marker line is seen.
					if (data.Count > 0) {
						SaveRecipe (data, ingredients, directions, categories);
						ProcessedRecipes++;

						// clear out state
						state = MMfImporterState.None;
						data = new Dictionary<string, string> ();
						directions = new List<string> ();
						ingredients = new List<string> ();
						categories = new List<string> ();
					}
				} else if (stripped.StartsWith ("Title:")) {
					var name = Regex.Replace (stripped, "Title:\\s*", "");
					data ["name"] = name;
				} else if (stripped.StartsWith ("Categories:")) {
					var raw = Regex.Replace (stripped, "Categories:\\s*", "");
					// Categories are comma-separated, so "Main dish , Beef" gives "Main dish" and
					// "Beef".
					var cats = Regex.Split (raw, @"\s*,\s*");
					foreach (var cat in cats) {
						categories.Add (cat);
					}
				} else if (stripped.StartsWith ("Yield:") ||
				         stripped.StartsWith ("Servings:")) {
					var servings = Regex.Replace (stripped, "(Yield|Servings):\\s*", "");
					data ["servings"] = servings;
					// Hack - early asian recipes put ingredients without any sort of marker
					state = MMfImporterState.Ingredients;
				} else if (state != MMfImporterState.None) {
					// we're already inside a recipe
					if (stripped.Length == 0 && ingredients.Count > 0 && state == MMfImporterState.Ingredients) {
						// empty lines indicate end of ingredinets and start of directions
						state = MMfImporterState.Directions;
					} else {
						// Headers are recognized only once inside a recipe; a line made only of
						// dashes and spaces has already been taken as an end marker.
						var match = IngredientHeaderRegex.Match (stripped);
						if (match.Success) {
							state = MMfImporterState.Ingredients;

							// found ingredient header
							string header = match.Groups [1].Value.Capitalize ();
							if (header.Length > 0) {
								// add a newline before to separate sections
								if (ingredients.Count > 0) {
									// A blank entry separates this section from the ingredients
									// before it.
									ingredients.Add ("");
								}
								ingredients.Add (header.EndsWith (":") ? header : header + ":");
							}
						} else if (state == MMfImporterState.Ingredients) {
							// if nested ingredient, need to add ingredient amounts to
							// existing ingredient
							if(line.StartsWith("           -")) {
								// nested ingredient list, add to end of previous ingredient
								var ingredient = line.Substring(12).Trim();
								// A continuation line is eleven spaces and then a dash;
								// Substring(12) drops all twelve characters and the rest is
								// appended to the last ingredient, so "1 cup flour" plus "
								// -sifted" becomes "1 cup flour sifted".
								if (ingredients.Count > 0) {
									var index = ingredients.Count - 1;
									ingredients[index] = ingredients[index] + " " + ingredient;
								} else {
									ingredients.Add(ingredient);
								}
							} else if (stripped.Length > 0) {
                                // Double spaces from column alignment shrink to single spaces.
                                ingredients.Add(Regex.Replace(stripped, " {2,}", " "));
							}
						} else if (state == MMfImporterState.Directions) {
							// Each direction line gets a trailing space so that wrapped lines join
							// into one paragraph when concatenated, and a blank line becomes a
							// newline.
							if (stripped.Length > 0)
								directions.Add (stripped + " ");
							else
								directions.Add ("\n");
						}
					}
				}
			}
			return ProcessedRecipes;
		}

		bool IsRecipeStart(string stripped) {
			// A start marker needs both the leading run and the text "Meal-Master", as in
			// "MMMMM----- Recipe via Meal-Master".
			return (stripped.StartsWith("MMMMM") || stripped.StartsWith("-----")) && stripped.Contains("Meal-Master");
		}

		bool IsRecipeEnd(string stripped) {
			if (stripped.StartsWith ("MMMMM")) {
				// The line is an end marker only if nothing remains after removing M's and
				// whitespace, so "MMMMM" qualifies but "MMMMM-----" does not.
				var cleaned = Regex.Replace (stripped, "[M\\s]", "");
				return cleaned.Length == 0;
			} else if(stripped.StartsWith ("-----")) {
				var cleaned = Regex.Replace (stripped, @"[-\s]", "");
				return cleaned.Length == 0;
			} else {
				return false;
			}
		}

		void SaveRecipe(Dictionary<string,string> data, List<string> ingredients, List<string> directions, List<string> categories) {
			CheckForCancellation ();
			CheckRecipeLimit ();

			var recipe = new Recipe ();
			recipe.Name = data.Get ("name");
			recipe.Ingredients = String.Join ("\n", ingredients);
			recipe.Directions = String.Join ("", directions).Trim ();
			recipe.Servings = data.Get ("servings");

			foreach (var category in categories) {
				AddCategoryToRecipe (category, recipe);
			}

			SaveRecipe (recipe);
		}
	}
}
