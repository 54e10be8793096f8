/*
 * Imports a My Cookbook archive: a zip whose first .xml entry holds the recipes and whose images
 * folder holds photos. Parse keeps the archive open in a field while ParseDocument streams the
 * XML. Element starts choose which list the following li items feed, end tags assign accumulated
 * text to Recipe fields, and the closing recipe tag hands the recipe, its categories and any photo
 * to SaveRecipe. ParseImage reads from the archive during that same pass, so it works only while
 * Parse's using block is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
	internal class MyCookbookImporter: Importer
	{
		ZipArchive Archive;

		public override int Parse (Stream stream)
		{
            // The single-argument constructor does not leave the stream open, so disposing the
            // archive also closes the caller's stream.
            using (var zip = this.Archive = new System.IO.Compression.ZipArchive(stream))
            {
                // Only one XML entry is read; if there is none, nothing is imported and the
                // returned count stays unchanged.
                var entry = GetXmlFile(Archive);
                if (entry != null)
                {
                    using (var item = entry.Open())
                    {
                        ParseDocument (item);
                    }
                }
            }

			return ProcessedRecipes;
		}

		ZipArchiveEntry GetXmlFile(ZipArchive archive) {
			foreach (var entry in archive.Entries) {
				// The extension comparison ignores case, so "Recipes.XML" also matches.
				var ext = Path.GetExtension (entry.Name).ToLower ().TrimStart ('.');

				if (ext == "xml") {
					return entry;
				}
			}

			return null;
		}

		void ParseDocument(Stream stream) {
			using (var reader = XmlReader.Create (stream)) {
				Recipe recipe = null;
				List<string> ingredients = null;
				List<string> directions = null;
				List<string> description = null;
				List<string> nutrition = null;
				List<string> source = null;
				List<string> categories = null;
				byte[] photo = null;

				// The state lasts until another section element or the end of the recipe, and it
				// decides which list each li value joins.
				McbParserState state = McbParserState.None;
				// Text from consecutive Text nodes accumulates and is cleared only at end tags, so
				// each end tag receives all text read since the previous end tag.
				string text = "";
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element) {
						string name = reader.Name;
						if (name.Equals ("recipe")) {
							recipe = new Recipe ();
							ingredients = new List<string> ();
							directions = new List<string> ();
							description = new List<string> ();
							nutrition = new List<string> ();
							source = new List<string> ();
							categories = new List<string> ();
						}
						else if (name.Equals ("ingredient")) {
							state = McbParserState.Ingredients;
						}
						else if (name.Equals ("recipetext")) {
							state = McbParserState.Directions;
						}
						else if (name.Equals ("nutrition")) {
							state = McbParserState.Nutrition;
						}
						else if (name.Equals ("description")) {
							state = McbParserState.Description;
						}
						else if (name.Equals ("source")) {
							state = McbParserState.Source;
						}
						else if (name.Equals ("li") && reader.IsEmptyElement) {
							// empty item
							switch (state) {
							// A self-closing li produces no end tag, so its blank entry is added
							// here to keep the list positions.
							case McbParserState.Ingredients:
								ingredients.Add ("");
								break;
							case McbParserState.Directions:
								directions.Add ("");
								break;
							case McbParserState.Description:
								description.Add ("");
								break;
							case McbParserState.Nutrition:
								nutrition.Add ("");
								break;
							case McbParserState.Source:
								source.Add ("");
								break;
							default :
								// no-op
								break;
							}
						}
					}
					else if (reader.NodeType == XmlNodeType.Text) {
						text += reader.Value;
					}
					else if (reader.NodeType == XmlNodeType.EndElement) {
						var name = reader.Name;
						var trimmed = text.Trim ();
						if (name.Equals ("title")) {
							recipe.Name = trimmed;
						}
						else if (name.Equals ("li")) {
							switch (state) {
							case McbParserState.Ingredients:
								ingredients.Add (trimmed);
								break;
							case McbParserState.Directions:
								directions.Add (trimmed);
								break;
							case McbParserState.Description:
								description.Add (trimmed);
								break;
							case McbParserState.Nutrition:
								nutrition.Add (trimmed);
								break;
							case McbParserState.Source:
								source.Add (trimmed);
								break;
							default :
								// no-op
								break;
							}
						}
						else if (name.Equals ("comments")) {
							recipe.Notes = trimmed;
						}
						else if (name.Equals ("category")) {
							categories.Add (trimmed);
						}
						else if (name.Equals ("imageurl")) {
							recipe.ImageUrl = trimmed;
						}
						else if (name.Equals ("preptime")) {
							recipe.PrepTime = trimmed;
						}
						else if (name.Equals ("cooktime")) {
							recipe.CookTime = trimmed;
						}
						else if (name.Equals ("totaltime")) {
							recipe.TotalTime = trimmed;
						}
						else if (name.Equals ("url")) {
							recipe.SourceUrl = trimmed;
						}
						else if (name.Equals ("imagepath")) {
							photo = ParseImage(trimmed);
						}
						else if (name.Equals ("quantity")) {
							recipe.Servings = trimmed;
						}
						else if (name.Equals ("rating")) {
							int rating;
							// Ratings are clamped: "7" becomes 5 and "-2" becomes 0, while
							// non-numeric text leaves the rating unset.
							if (Int32.TryParse(trimmed, out rating))
								recipe.Rating = Math.Max (0, Math.Min (rating, 5));
						}
						else if (name.Equals ("description")) {
							// A description made of li items is joined with newlines; otherwise
							// its plain text is used.
							if (description.Count > 0) {
								recipe.Description = String.Join ("\n", description);
							} else {
								recipe.Description = trimmed;
							}
						}
						else if (name.Equals ("sources")) {
							// Items collected in the source state are joined with ", "; if there
							// are none, the sources element's own text is used.
							if (source.Count > 0) {
								// keep sources together, similar to ingredients
								recipe.Source = String.Join (", ", source);
							} else {
								recipe.Source = trimmed;
							}
						}
						else if (name.Equals ("ingredient")) {
							// The ingredient, direction and nutrition fields are set when their
							// section closes, from the li items collected since the recipe
							// started.
							recipe.Ingredients = String.Join ("\n", ingredients);
						}
						else if (name.Equals ("recipetext")) {
							recipe.Directions = String.Join ("\n", directions);
						}
						else if (name.Equals ("nutrition")) {
							recipe.NutritionalInfo = String.Join ("\n", nutrition);
						}
						else if (name.Equals ("recipe")) {
							if (recipe != null) {
								// Categories are not cleared here; they are replaced by a new list
								// at the next recipe start.
								SaveRecipe (recipe, categories, photo);
							}
							recipe = null;
							ingredients = null;
							directions = null;
							description = null;
							source = null;
							nutrition = null;
							photo = null;
							state = McbParserState.None;
						}
						text = "";
					}
				}
			}
		}

		byte[] ParseImage(string imagepath) {
			string filename = Path.GetFileName(imagepath);
			// Only the file name of the stored path is kept and looked up under "images/", so
			// "/sdcard/pics/cake.jpg" becomes "images/cake.jpg".
			var entry = Archive.GetEntry ("images/" + filename);
			if (entry != null) {
				using (var stream = entry.Open ()) {
					var bytes = stream.ToBytes ();
					if (bytes != null) {
						return bytes;
					}
				}
			}

			return null;
		}

		void SaveRecipe(Recipe recipe, List<string> categories, byte[] image) {
			CheckForCancellation ();
			CheckRecipeLimit ();

			var photos = new List<RecipePhoto> ();

			if (image != null) {
				// The photo is added with normal orientation, and photos are saved before the
				// recipe itself.
				AddPhotoAndThumbIfNeeded (image, recipe, photos, PhotoManager.ExifOrientation.Normal, false);
			}

			foreach (var category in categories) {
				AddCategoryToRecipe (category, recipe);
			}

			SavePhotos (photos);
			SaveRecipe (recipe);

			// This importer counts each recipe inside SaveRecipe rather than in the parse loop.
			ProcessedRecipes++;
		}
	}
}
