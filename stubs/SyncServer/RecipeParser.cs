// Stand-in sync server: reads the schema.org Recipe data (JSON-LD) that recipe pages carry and answers
// with the fields the app's browser fills a new recipe from.
using System.Net;
using System.Text.Json.Nodes;
using System.Xml;
using AngleSharp.Html.Parser;

namespace SyncServer;

public static class RecipeParser
{
	public static JsonObject Parse(string html, string url)
	{
		var document = new HtmlParser().ParseDocument(html ?? "");
		foreach (var script in document.QuerySelectorAll("script[type='application/ld+json']"))
		{
			JsonNode node;
			try { node = JsonNode.Parse(script.TextContent); }
			catch (System.Text.Json.JsonException) { continue; }
			var recipe = FindRecipe(node);
			if (recipe != null)
				return ToRecipe(recipe, url);
		}
		return null;
	}

	static JsonObject FindRecipe(JsonNode node)
	{
		if (node is JsonArray array)
			return array.Select(FindRecipe).FirstOrDefault(r => r != null);
		if (node is not JsonObject item)
			return null;
		var type = item["@type"];
		if (type is JsonArray types ? types.Any(t => Text(t) == "Recipe") : Text(type) == "Recipe")
			return item;
		return FindRecipe(item["@graph"]);
	}

	static JsonObject ToRecipe(JsonObject recipe, string url)
	{
		var nutrition = recipe["nutrition"] as JsonObject;
		return new JsonObject
		{
			["name"] = Text(recipe["name"]),
			["description"] = Text(recipe["description"]),
			["ingredients"] = string.Join("\n", Lines(recipe["recipeIngredient"] ?? recipe["ingredients"])),
			["directions"] = string.Join("\n", Lines(recipe["recipeInstructions"])),
			["prep_time"] = Duration(Text(recipe["prepTime"])),
			["cook_time"] = Duration(Text(recipe["cookTime"])),
			["total_time"] = Duration(Text(recipe["totalTime"])),
			["servings"] = Text(recipe["recipeYield"] is JsonArray yields ? yields.FirstOrDefault() : recipe["recipeYield"]),
			["nutritional_info"] = nutrition == null ? null : string.Join("\n", nutrition.Where(p => !p.Key.StartsWith("@") && p.Value != null)
				.Select(p => char.ToUpper(p.Key[0]) + p.Key.Substring(1).Replace("Content", "") + ": " + Text(p.Value))),
			["image_url"] = Image(recipe["image"], url),
		};
	}

	/// <summary>Plain text of a value: strings lose HTML entities, numbers become text.</summary>
	static string Text(JsonNode node)
	{
		if (node is not JsonValue value)
			return null;
		return value.TryGetValue(out string text) ? WebUtility.HtmlDecode(text).Trim() : value.ToJsonString();
	}

	/// <summary>Strings, lists, HowToStep (text) and HowToSection (name, then its steps) as lines.</summary>
	static IEnumerable<string> Lines(JsonNode node)
	{
		if (node is JsonArray array)
			return array.SelectMany(Lines);
		if (node is JsonObject item)
		{
			var steps = item["itemListElement"];
			var text = Text(item["text"]) ?? Text(item["name"]);
			return steps != null ? new[] { Text(item["name"]) }.Concat(Lines(steps)).Where(l => l != null) : new[] { text }.Where(l => l != null);
		}
		var line = Text(node);
		return string.IsNullOrEmpty(line) ? Enumerable.Empty<string>() : line.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
	}

	/// <summary>ISO 8601 durations (PT1H30M) become "1 hr 30 mins"; other text stays.</summary>
	static string Duration(string text)
	{
		if (string.IsNullOrEmpty(text) || !text.StartsWith("P"))
			return text;
		try
		{
			var time = XmlConvert.ToTimeSpan(text);
			var parts = new List<string>();
			var hours = (int)time.TotalHours;
			if (hours > 0)
				parts.Add(hours + (hours == 1 ? " hr" : " hrs"));
			if (time.Minutes > 0)
				parts.Add(time.Minutes + (time.Minutes == 1 ? " min" : " mins"));
			return string.Join(" ", parts);
		}
		catch (FormatException)
		{
			return text;
		}
	}

	static string Image(JsonNode node, string url)
	{
		var image = node is JsonArray array ? array.FirstOrDefault() : node;
		var text = image is JsonObject item ? Text(item["url"]) : Text(image);
		if (string.IsNullOrEmpty(text))
			return null;
		return Uri.TryCreate(url, UriKind.Absolute, out var page) && Uri.TryCreate(page, text, out var absolute) ? absolute.ToString() : text;
	}
}
