/*
 * Parses MasterCook XML. Each RcpE element starts a recipe whose fields collect in a dictionary
 * under snake_case keys, with ingredients, directions and categories kept in lists. An ingredient
 * line is assembled when its IngR element ends or is self-closing, and the recipe is saved when
 * RcpE ends. ParseImage returns null here, so img attributes add no photo unless an override
 * supplies bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;

namespace Paprika.Shared.Importers
{
	internal class MasterCookImporter : Importer
	{
		public override int Parse(Stream stream)
		{
			return ParseDocument(stream);
		}

		protected int ParseDocument(Stream stream)
		{
			// The text is decoded as ISO-8859-1, and any standalone="yes" text is removed before
			// parsing.
			var reader = new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1"));
			var fileContent = reader.ReadToEnd().Replace("standalone=\"yes\"", "");

			var settings = new XmlReaderSettings();
			// Ignore skips a DOCTYPE; the default Prohibit setting would make XmlReader throw.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.ValidationType = ValidationType.None;

			using var strReader = new StringReader(fileContent);
			using var xmlReader = XmlReader.Create(strReader, settings);
			Dictionary<string, string> recipe = null;
			Dictionary<string, string> ingredient = null;
			List<string> ingredients = null;
			List<string> directions = null;
			List<string> categories = null;
			byte[] image = null;

			while (xmlReader.Read())
			{
				// Reset on every node. It is set by a self-closing IngR, which produces no
				// EndElement node, or by the IngR end element, so each ingredient is built once.
				var terminateIngredient = false;
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					var name = xmlReader.Name;
					if (name.Equals("RcpE"))
					{
						recipe = new Dictionary<string, string>();
						ingredients = new List<string>();
						directions = new List<string>();
						categories = new List<string>();
						image = null;
						recipe["name"] = xmlReader.GetAttribute("name");

						var img = xmlReader.GetAttribute("img");
						if (img != null)
						{
							image = ParseImage(img);
						}
					}
					else if (name.Equals("IngR"))
					{
						ingredient = new Dictionary<string, string>();
						ingredient["description"] = xmlReader.GetAttribute("name");
						ingredient["measurement"] = xmlReader.GetAttribute("unit");
						ingredient["quantity"] = xmlReader.GetAttribute("qty");
						if (xmlReader.IsEmptyElement)
						{
							terminateIngredient = true;
						}
					}
					else if (name.Equals("IPrp"))
					{
						// For an empty element the reader stays on the element, whose Value is an
						// empty string, so the field becomes "".
						if (!xmlReader.IsEmptyElement) xmlReader.Read();
						ingredient["preparation"] = xmlReader.Value.Trim();
					}
					else if (name.Equals("DirT"))
					{
						if (!xmlReader.IsEmptyElement) xmlReader.Read();
						var text = xmlReader.Value.Trim();
						if (text.Length > 0)
						{
							directions.Add(text);
						}
					}
					else if (name.Equals("Serv"))
					{
						recipe["servings"] = xmlReader.GetAttribute("qty");
					}
					else if (name.Equals("PrpT"))
					{
						recipe["prep_time"] = ParseElapsedTime(xmlReader.GetAttribute("elapsed"));
					}
					else if (name.Equals("TTim"))
					{
						recipe["total_time"] = ParseElapsedTime(xmlReader.GetAttribute("elapsed"));
					}
					else if (name.Equals("Srce"))
					{
						if (!xmlReader.IsEmptyElement) xmlReader.Read();
						recipe["source"] = xmlReader.Value;
					}
					else if (name.Equals("AltS"))
					{
						recipe["source_url"] = xmlReader.GetAttribute("source");
					}
					else if (name.Equals("Nutr"))
					{
						if (!xmlReader.IsEmptyElement) xmlReader.Read();
						recipe["nutritional_info"] = xmlReader.Value.Trim();
					}
					else if (name.Equals("Note"))
					{
						if (!xmlReader.IsEmptyElement) xmlReader.Read();
						recipe["notes"] = xmlReader.Value.Trim();
					}
					else if (name.Equals("CatT"))
					{
						if (!xmlReader.IsEmptyElement) xmlReader.Read();
						var text = xmlReader.Value;
						// Added untrimmed; GetCategory trims each name and skips blank ones.
						categories.Add(text);
					}
				}
				else if (xmlReader.NodeType == XmlNodeType.EndElement)
				{
					var name = xmlReader.Name;
					if (name.Equals("IngR"))
					{
						terminateIngredient = true;
					}
					else if (name.Equals("RcpE"))
					{
						SaveRecipe(recipe, ingredients, directions, categories, image);
						ProcessedRecipes++;
					}
				}
				if (terminateIngredient)
				{
					// Parts that are present are joined: qty "1", unit "cup", name "rice" and
					// preparation "rinsed" give "1 cup rice, rinsed".
					var quantity = ingredient.Get("quantity");
					var measurement = ingredient.Get("measurement");
					var description = ingredient.Get("description");
					var preparation = ingredient.Get("preparation");
					var sb = new StringBuilder();
					if (!string.IsNullOrEmpty(quantity))
					{
						sb.AppendFormat("{0} ", quantity);
					}
					if (!string.IsNullOrEmpty(measurement))
					{
						sb.AppendFormat("{0} ", measurement);
					}
					if (!string.IsNullOrEmpty(description))
					{
						sb.AppendFormat("{0}", description);
					}
					if (!string.IsNullOrEmpty(preparation))
					{
						sb.AppendFormat(", {0}", preparation);
					}
					ingredients.Add(sb.ToString());
				}
			}
			return ProcessedRecipes;
		}

		protected virtual byte[] ParseImage(string imageFilename)
		{
			return null;
		}

		/// <summary>
		/// Reads "h:mm" text. "1:30" gives "1 hr 30 min", "0:45" gives "45 min" and "2:00" gives "2
		/// hr". Null, blank, ":" and "0:00" give null. Input that does not split into exactly two
		/// parts, such as "90", gives an empty string.
		/// </summary>
		private string ParseElapsedTime(string time)
		{
			if (time == null)
			{
				return null;
			}
			var trimmed = time.Trim();
			if (trimmed.Length == 0 || trimmed == ":" || trimmed == "0:00")
			{
				return null;
			}

			var sb = new StringBuilder();
			var components = trimmed.Split(':');
			if (components.Length == 2)
			{
				var hoursString = components[0];
				var minString = components[1];
				if (hoursString != "0")
				{
					sb.AppendFormat("{0} hr", hoursString);
				}
				if (minString != "00")
				{
					if (sb.Length > 0)
					{
						sb.Append(" ");
					}
					sb.AppendFormat("{0} min", minString);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds a new Recipe from the collected dictionary after the cancellation and limit
		/// checks. The single image is added without duplicate suppression. Categories are linked,
		/// then photos are saved, then the recipe.
		/// </summary>
		private void SaveRecipe(Dictionary<string, string> data, List<string> ingredients, List<string> directions, List<string> categories, byte[] image)
		{
			CheckForCancellation();
			CheckRecipeLimit();
			var recipe = new Recipe();

			recipe.Name = data.Get("name");
			recipe.Ingredients = string.Join("\n", ingredients);
			recipe.Directions = string.Join("\n\n", directions).Trim();

			recipe.Notes = data.Get("notes");
			recipe.Servings = data.Get("servings");
			recipe.PrepTime = data.Get("prep_time");
			recipe.TotalTime = data.Get("total_time");
			recipe.Source = data.Get("source");
			recipe.SourceUrl = data.Get("source_url");
			recipe.ImageUrl = data.Get("image_url");
			recipe.NutritionalInfo = data.Get("nutritional_info");

			var photos = new List<RecipePhoto>();
			if (image != null)
			{
				AddPhotoAndThumbIfNeeded(image, recipe, photos, PhotoManager.ExifOrientation.Normal, false);
			}

			foreach (var category in categories)
			{
				AddCategoryToRecipe(category, recipe);
			}
			SavePhotos(photos);

			SaveRecipe(recipe);
		}
	}
}
