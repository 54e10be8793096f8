/*
 * Reads a MasterCook text export line by line and turns each recipe into a saved Recipe. A line
 * matching TitleRegex starts a recipe: it saves the previous one and creates fresh field and list
 * buffers. Header lines such as Recipe By, Serving Size, Categories and NOTES either fill fields
 * directly or switch the state, and other lines go to the buffer the current state selects. The
 * final recipe is saved after the loop, and SaveRecipe joins the buffers into Recipe fields.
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
	internal class MasterCookMxpImporter: Importer
	{
		private static Regex TitleRegex = new Regex(@"\*\s*Exported\s+from\s+MasterCook\s*\*.*");
		private static Regex ServingsRegex = new Regex(@"Serving Size\s*:(.*)Preparation Time\s*:(.*)");

		public override int Parse (Stream stream)
		{
			// The state picks the buffer for an ordinary line; it starts at None, so untagged
			// lines before the first title fall through every branch and are dropped.
			var state = MxpParserState.None;
			Dictionary<string,string> data = null;
			List<string> directions = null;
            List<string> ingredients = null;
            List<string> notes = null;
            List<string> categories = null;

			foreach (var line in stream.ReadLines ()) {
				var stripped = line.Trim ();

				if (TitleRegex.Match (stripped).Success) {
					// start of new recipe
					// save last one if any
					if (data != null) {
						SaveRecipe(data, ingredients, directions, notes, categories);
						ProcessedRecipes++;
					}
						
					// clear out old one
					data = new Dictionary<string, string>();
					directions = new List<string>();
					ingredients = new List<string>();
					notes = new List<string>();
					categories = new List<string>();

					state = MxpParserState.Name;
				}
				else if (stripped.StartsWith("Recipe By")) {
					var recipeBy = Regex.Replace(stripped, "Recipe By\\s*:", "");
					data["source"] = recipeBy;
				}
				else if (stripped.StartsWith ("Serving Size")) {
					// For "Serving Size  : 4     Preparation Time :0:30", group 1 is " 4     " and
					// group 2 is "0:30", which gives "4 servings" and "30 min".
					var m = ServingsRegex.Match (stripped);
					if (m.Success) {
						string servings = m.Groups [1].Value;
						string prepTime = m.Groups [2].Value;

						if (servings != null) {
							var trimmed = servings.Trim ();
							if (trimmed.Length > 0) {
								data ["servings"] = $"{trimmed} servings";
							}
						}
						
						if (prepTime != null) {
							string time = ParsePrepTime (prepTime);
						    if (time != null)
						    {
						        data["prep_time"] = time;
						    }
						}
					}
				}
				else if (stripped.StartsWith("Preparation") ||
				         (stripped.Length == 0 && state == MxpParserState.Ingredients)) {
					// A blank line ends the ingredient block. This test comes after the Serving
					// Size branch, so the "Preparation Time" text on that line never triggers it.
					state = MxpParserState.Directions;
				}
				else if (stripped.StartsWith ("Amount") &&
				         stripped.Contains ("Ingredient -- Preparation Method")) {
					state = MxpParserState.Ingredients;
				}
				else if (stripped.StartsWith ("Categories")) {
					state = MxpParserState.Categories;
					var raw = Regex.Replace (stripped, "Categories\\s*:", "");
					// Categories are separated by two or more spaces, so "Main Dish    Beef" gives
					// "Main Dish" and "Beef"; later lines in this state are split the same way.
					var cats = Regex.Split (raw, @"\s{2,}");
					foreach (var cat in cats) {
						categories.Add (cat);
					}
				}
				else if (stripped.StartsWith ("NOTES")) {
					state = MxpParserState.Notes;
					string notesForRecipe = Regex.Replace (stripped, "NOTES\\s*:", "");
					notes.Add (notesForRecipe);
				}
				else if (!(stripped.StartsWith ("---") ||
				           stripped.StartsWith ("- - - - - - -"))) {
					// Separator lines of dashes are skipped in every state.
					if (state == MxpParserState.Directions) {
						// Direction lines keep their original indentation and are later joined
						// with no separator, so the inserted "\n\n" is what makes the paragraph
						// breaks.
						if (line.Length > 0)
							directions.Add (line);
						else
							directions.Add ("\n\n");
					} else if (state == MxpParserState.Ingredients && stripped.Length > 0) {
						// Runs of spaces used for column alignment collapse to one space.
						var ingredient = Regex.Replace (stripped, " +", " ");
						ingredients.Add (ingredient);
					} else if (state == MxpParserState.Name && stripped.Length > 0) {
						// Each non-blank line in Name state overwrites the name, so the last one
						// before the next state change wins.
						data ["name"] = stripped;
					} else if (state == MxpParserState.Categories && stripped.Length > 0) {
						var cats = Regex.Split (stripped, @"\s{2,}");
						foreach (var cat in cats) {
							categories.Add (cat);
						}
					} else if (state == MxpParserState.Notes && stripped.Length > 0) {
						notes.Add (stripped);
					}
				}
			}

			// save last one if any
			if (data != null) {
				SaveRecipe(data, ingredients, directions, notes, categories);
				ProcessedRecipes++;
			}

			return ProcessedRecipes;
		}

		/// <summary>
		/// Turns "H:mm" into text: "0:30" gives "30 min", "1:00" gives "1 hr 0 min" and "2:15"
		/// gives "2 hr 15 min". Empty input or a lone colon gives null, while text without a colon
		/// gives an empty string.
		/// </summary>
		string ParsePrepTime(string time) {
			var trimmed = time.Trim ();
			if (trimmed.Length == 0 || trimmed.Equals (":")) {
				return null;
			}

			// expected format HH:mm
			var sb = new StringBuilder ();
			var parts = trimmed.Split (':');
			if (parts.Length > 1) {
				var hours = parts [0];
				var minutes = parts [1];

				if (!hours.Equals ("0")) {
					sb.AppendFormat ("{0} hr", hours);
				}

				if (sb.Length > 0) {
					sb.Append (" ");
				}

				if (minutes.Equals ("00")) {
					minutes = "0";
				}
				sb.AppendFormat ("{0} min", minutes);
			}

			return sb.ToString ();
		}


		void SaveRecipe(Dictionary<string,string> data, List<string> ingredients, List<string> directions, List<string> notes, List<string> categories) {
			// Cancellation and the recipe limit are checked before the recipe is built.
			CheckForCancellation ();

			CheckRecipeLimit ();

			var recipe = new Recipe ();
			recipe.Name = data.Get ("name");
			recipe.Ingredients = String.Join ("\n", ingredients);
			recipe.Directions = String.Join ("", directions).Trim ();
			// Text from the NOTES line and its continuation lines is joined with single spaces.
			recipe.Notes = String.Join (" ", notes).Trim ();
			recipe.Servings = data.Get ("servings");
			recipe.PrepTime = data.Get ("prep_time");
			recipe.Source = data.Get ("source");

			foreach (var category in categories) {
				AddCategoryToRecipe (category, recipe);
			}

			SaveRecipe (recipe);
		}
	}
}
