/*
 * Builds HTML and plain-text renderings of recipes, grocery lists, pantry items, meal plans and
 * menus by filling templates read from bundled files. There are two paths. The in-app recipe view
 * (IngredientsDisplayHtml and DirectionsDisplayHtml, then DisplayHtml) substitutes literal
 * placeholders in recipe-display.html. Every other output builds a Dictionary<string, object> and
 * renders it as a Mustache template through RenderTemplate. Compiled templates, raw asset text and
 * partials are cached in static dictionaries, so each file is read once per process. Printing and
 * index cards call GenerateRecipeData per recipe, render recipe-content.html for each, and embed
 * the joined result in an outer page template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using Mustache;

using Paprika.Android.Extensions;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Managers;
using Paprika.Shared.Meals;
using Paprika.Shared.Models;

namespace Paprika.Shared.Utils
{
    public static class Html
    {
        /// <summary>
        /// Raw text of non-template assets such as scripts, CSS and the display page, keyed by
        /// asset path. ReadExtraFile fills it lazily and nothing here removes entries, so later
        /// edits to a file are not picked up.
        /// </summary>
        private static Dictionary<string, string> ExtraFiles = new Dictionary<string, string>();
        /// <summary>
        /// Compiled Mustache templates keyed by their name under Templates/, filled by
        /// RenderTemplate on first use of each name.
        /// </summary>
        private static Dictionary<string, Template> Templates = new Dictionary<string, Template>();
        /// <summary>
        /// Stays null until GetPartials first runs; IndexCardHtml reads this field directly, which
        /// relies on GetPartials having been called earlier in that method.
        /// </summary>
        private static Dictionary<string, string> Partials;

        /// <summary>
        /// Compiles a template the first time its name is seen and reuses the cached Template
        /// afterwards. The name is resolved under Templates/, so "meals.txt" reads
        /// Templates/meals.txt; partials may be null for templates that include none.
        /// </summary>
        public static string RenderTemplate(string name, Dictionary<string, object> data, Dictionary<string, string> partials = null)
        {
            // A null result is treated as not yet compiled, which triggers the read and compile
            // below.
            var template = Templates.Get(name);
            if (template == null)
            {
                template = Template.Compile(Files.ReadString("Templates/" + name));
                Templates[name] = template;
            }
            return template.Render(data, partials);
        }

        /// <summary>
        /// Uses the same lazy caching as RenderTemplate, but keeps the file's raw string and takes
        /// a path relative to the asset root, with no Templates/ prefix added.
        /// </summary>
        private static string ReadExtraFile(string filename)
        {
            var contents = ExtraFiles.Get(filename);
            if (contents == null)
            {
                contents = Files.ReadString(filename);
                ExtraFiles[filename] = contents;
            }
            return contents;
        }

        /// <summary>
        /// Produces the full page for the in-app recipe view with plain string Replace rather than
        /// Mustache rendering, so only placeholders spelled exactly as below, spacing included, get
        /// filled. Triple-brace placeholders receive raw content (CSS, script, already-rendered
        /// HTML), double-brace ones receive style values. Each Replace swaps every occurrence in
        /// the page.
        /// </summary>
        public static string DisplayHtml(TextType type, string markdown)
        {
            string javascript = ReadExtraFile("Javascript/functions.js");
            string fontCSS = ReadExtraFile("Fonts/font-awesome.min.css");
            string displayHtml = ReadExtraFile("Templates/recipe-display.html");

            // The stylesheet is inlined into the page, so its relative font URL is rewritten to
            // the absolute Android asset path where the font file is loaded from.
            fontCSS = fontCSS.Replace("../fonts/fontawesome-webfont.ttf", "file:///android_asset/fonts/fontawesome-webfont.ttf");

            // The font size setting is parsed to a size value and mapped to a numeric display
            // size; headers are one larger, e.g. a display size of 16 gives a header_size of 17.
            double fontSize = FontSizes.GetDisplaySize(FontSizes.Parse(Settings.FontSize));
            var fontFamily = "Roboto";
            var headerWeight = "bold";
            double headerSize = fontSize + 1;
            var padding = 6;

            // Ingredient and nutrition lists get no margin; every other text type gets 6.
            int margin;
            switch (type) {

                case TextType.Ingredients:
                case TextType.Nutrition:
                    margin = 0;
                    break;
                default:
                    margin = 6;
                    break;
            }

            displayHtml = displayHtml.Replace("{{{ css }}}", fontCSS);

            displayHtml = displayHtml.Replace("{{{ js }}}", javascript);
            displayHtml = displayHtml.Replace("{{{ markdown }}}", markdown);
            displayHtml = displayHtml.Replace("{{ font_family }}", fontFamily);
            displayHtml = displayHtml.Replace("{{ font_size }}", fontSize.ToString());
            displayHtml = displayHtml.Replace("{{ header_size }}", headerSize.ToString());
            displayHtml = displayHtml.Replace("{{ header_weight }}", headerWeight);
            displayHtml = displayHtml.Replace("{{ padding }}", padding.ToString());
            displayHtml = displayHtml.Replace("{{ margin }}", margin.ToString());

            // Only Ingredients and Directions fill the click handler; these are the two types the
            // callers in this class pass. For any other type the placeholder text stays in the
            // page.
            if (type == TextType.Ingredients)
            {
                displayHtml = displayHtml.Replace("{{{ click_handler }}}", "PaprikaHandleIngredientsClick");
            }
            else if (type == TextType.Directions)
            {
                displayHtml = displayHtml.Replace("{{{ click_handler }}}", "PaprikaHandleDirectionsClick");
            }

            string backgroundColor;
            string textColor;
            string borderColor;
            string imageBorderColor;
            string imageBackgroundColor;

            // Light-theme colours are the defaults; night mode overrides them below.
            backgroundColor = "#ffffff";
            textColor = "#34302e";
            borderColor = "#efefef";
            imageBorderColor = "#eeeeee";
            imageBackgroundColor = "#a19a95";

            // Night mode is read from the application context each call, so a theme change only
            // affects pages generated afterwards.
            if (global::Android.App.Application.Context.IsNightMode())
            {
                backgroundColor = "#303030";
                textColor = "#ffffff";
                borderColor = "#1c1c1e";
                imageBorderColor = "#eeeeee";
                imageBackgroundColor = "#a19a95";
            }

            displayHtml = displayHtml.Replace("{{ background_color }}", backgroundColor);
            displayHtml = displayHtml.Replace("{{ text_color }}", textColor);
            // The border colour fills the highlight_color placeholder.
            displayHtml = displayHtml.Replace("{{ highlight_color }}", borderColor);
            displayHtml = displayHtml.Replace("{{ image_border_color }}", imageBorderColor);
            displayHtml = displayHtml.Replace("{{ image_background_color }}", imageBackgroundColor);

            return displayHtml;
        }

        /// <summary>
        /// Wraps the given text in an h1 element exactly as passed; used for the localized section
        /// titles.
        /// </summary>
        private static string Header(string title)
        {
            return "<h1>" + title + "</h1>";
        }

        private static string Div(string content)
        {
            return "<div>" + content + "</div>";
        }

        /// <summary>
        /// Ingredients come first with no header, followed by nutrition under a localized header.
        /// Both are parsed with the same parser, which is given the recipe's photos. If both fields
        /// are empty, DisplayHtml still returns a full page with empty content.
        /// </summary>
        public static string IngredientsDisplayHtml(Recipe recipe, bool isLargeLayout, MeasurementSystem? measurementSystem, List<RecipePhoto> photos)
        {
            var parser = new MarkdownParser();
            parser.Photos = photos;

            var s = new StringBuilder();
            if (!string.IsNullOrEmpty(recipe.Ingredients))
            {
                // Presence is checked on the stored field, but the scaled text for the chosen
                // measurement system is what gets parsed.
                var ingredients = recipe.GetScaledIngredients(measurementSystem);
                var part = parser.Parse(ingredients, TextType.Ingredients, false);
                s.Append(Div(part));
            }
            if (!string.IsNullOrEmpty(recipe.NutritionalInfo))
            {
                var part = parser.Parse(recipe.NutritionalInfo, TextType.Nutrition, false);
                s.Append(Header(Localized.Nutrition));
                s.Append(Div(part));
            }

            return DisplayHtml(TextType.Ingredients, s.ToString());
        }

        /// <summary>
        /// The Directions header appears only when the layout is large or a description was
        /// rendered above it. For example, a small layout with no description shows directions
        /// without a header, while Notes always gets its own header.
        /// </summary>
        public static string DirectionsDisplayHtml(Recipe recipe, bool isLargeLayout, bool parseTimers, List<RecipePhoto> photos)
        {
            var parser = new MarkdownParser();
            parser.Photos = photos;

            var s = new StringBuilder();
            var showDirectionsHeader = isLargeLayout;
            if (!string.IsNullOrEmpty(recipe.Description))
            {
                var part = parser.Parse(recipe.Description, TextType.Description, false);
                s.Append(Header(Localized.Description));
                s.Append(Div(part));
                showDirectionsHeader = true;
            }
            if (!string.IsNullOrEmpty(recipe.Directions))
            {
                // Only the directions section passes parseTimers through; description and notes
                // always pass false.
                var part = parser.Parse(recipe.Directions, TextType.Directions, parseTimers);
                if (showDirectionsHeader)
                {
                    s.Append(Header(Localized.Directions));
                }
                s.Append(Div(part));
            }
            if (!string.IsNullOrEmpty(recipe.Notes))
            {
                var part = parser.Parse(recipe.Notes, TextType.Notes, false);
                s.Append(Header(Localized.Notes));
                s.Append(Div(part));
            }

            return DisplayHtml(TextType.Directions, s.ToString());
        }

        /// <summary>
        /// Builds the data for one recipe's recipe-content template. Flag keys such as
        /// has_categories or has_notes are only added when true, so a missing key renders as false
        /// in Mustache. Each call queries categories and photos from the repositories. With
        /// plainText, sections go through RemoveMarkdown instead of Parse.
        /// </summary>
        private static Dictionary<string, object> GenerateRecipeData(Recipe recipe, RecipeHtmlOptions options, string flow = null, bool plainText = false)
        {
            var data = new Dictionary<string, object>();

            data["two_column_layout"] = options.LayoutType != LayoutType.SingleColumn;
            data["wrap_columns"] = options.LayoutType == LayoutType.TwoColumnsWrap;
            data["show_info"] = options.ShowInfo;
            data["show_notes"] = options.ShowNotes;
            data["show_nutrition"] = options.ShowNutrition;

            data["name"] = recipe.DisplayName;
            data["rating_value"] = recipe.Rating;
            // The rating is cast to int and repeated as star characters, e.g. a rating of 3 gives
            // "★★★".
            data["rating_stars"] = String.Concat(Enumerable.Repeat("★", (int) recipe.Rating));

            var categories = Repository.RecipeCategories.FetchCategoriesForRecipe(recipe).ToList();
            if (categories.Count > 0)
            {
                data["has_categories"] = true;
                data["categories"] = RecipeCategory.SortedNames(categories);
            }

            var metadata = new List<Dictionary<string, object>>();
            if (recipe.PrepTime.HasContent())
            {
                metadata.Add(new Dictionary<string, object>{
                    {"label", Localized.PrepTime},
                    {"itemProp", "prepTime"},
                    {"value", recipe.PrepTime},
                });
            }
            if (recipe.CookTime.HasContent())
            {
                metadata.Add(new Dictionary<string, object>{
                    {"label", Localized.CookTime},
                    {"itemProp", "cookTime"},
                    {"value", recipe.CookTime},
                });
            }
            if (recipe.TotalTime.HasContent())
            {
                metadata.Add(new Dictionary<string, object>{
                    {"label", Localized.TotalTime},
                    {"itemProp", "totalTime"},
                    {"value", recipe.TotalTime},
                });
            }
            if (recipe.Difficulty.HasContent())
            {
                var localized = Localized.GetLocalizedDifficulty(recipe.Difficulty);
                metadata.Add(new Dictionary<string, object>{
                    {"label", Localized.Difficulty},
                    {"itemProp", "difficulty"},
                    {"value", localized},
                });
            }
            // Export keeps the stored servings text so the exported file matches the recipe; other
            // outputs show scaled servings.
            var servings = (options.HtmlType == HtmlType.Export) ? recipe.Servings : recipe.GetScaledServings(true);
            if (servings.HasContent())
            {
                metadata.Add(new Dictionary<string, object>{
                    {"label", Localized.Servings},
                    {"itemProp", "recipeYield"},
                    {"value", servings},
                });
            }

            // For example, with prep, cook and servings present (three entries), indices 0 and 1
            // get a divider and the last does not, so no trailing border appears; a single entry
            // gets none.
            if (metadata.Count > 1)
            {
                // If there are multiple columns, put a border between all of them.
                for (int i = 0; i < metadata.Count - 1; i++)
                {
                    metadata[i]["divider"] = true;
                }
            }

            if (metadata.Count > 0)
            {
                data["has_metadata"] = true;
            }
            // metadata is always set, even when empty; has_metadata is what the template checks
            // for presence.
            data["metadata"] = metadata;

            if (recipe.Source.HasContent() || recipe.SourceUrl.HasContent())
            {
                data["has_source"] = true;
                data["source_label"] = Localized.Source;
                // The source name is preferred, otherwise the URL's domain. source_url is only
                // provided outside Normal HTML, so Normal output shows the name without a link.
                data["source_name"] = recipe.Source.HasContent() ? recipe.Source : recipe.SourceUrl.Domain();
                data["source_url"] = recipe.SourceUrl.HasContent() && options.HtmlType != HtmlType.Normal ? recipe.SourceUrl : null;
            }

            // This list is fetched once and reused by the Normal image lookup, the export gallery
            // and the markdown parser.
            var photos = Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid).ToList();
            // Export image paths are relative to an Images folder, e.g. uid "abc" and photo
            // "p.jpg" give "Images/abc/p.jpg"; other types use "abc/p.jpg".
            var photoPrefix = "";
            if (options.HtmlType == HtmlType.Export)
            {
                photoPrefix = "Images/";
            }
            // No main image is produced when recipe.Photo is null, even if gallery photos exist,
            // or when the photo type is None.
            if (recipe.Photo != null && options.PhotoType != PhotoType.None)
            {
                if (options.HtmlType == HtmlType.Export)
                {
                    data["has_image"] = true;
                    data["image"] = photoPrefix + recipe.Uid + "/" + recipe.Photo;
                    // When gallery photos exist, the image link is "#" rather than the recipe's
                    // ImageUrl; otherwise it falls back to ImageUrl when that is set.
                    if (photos.Count > 0)
                    {
                        data["has_image_url"] = true;
                        data["image_url"] = "#";
                    }
                    else if (recipe.ImageUrl != null)
                    {
                        data["has_image_url"] = true;
                        data["image_url"] = recipe.ImageUrl;
                    }
                }
                else if (options.HtmlType == HtmlType.Email)
                {
                    // Email embeds the thumbnail bytes as a base64 data URI, so the message
                    // carries the image instead of referring to a local file.
                    var photo = PhotoManager.Shared.ReadRecipeThumbnail(recipe, false);
                    if (photo != null)
                    {
                        data["has_image"] = true;
                        data["image"] = "data:image/jpg;base64," + Convert.ToBase64String(photo);
                    }
                }
                else if (options.HtmlType == HtmlType.Normal && (options.PhotoType != PhotoType.None))
                {
                    // Normal output prefers the large photo when a photo record with that filename
                    // exists and has a file path. Otherwise it uses the thumbnail if its file
                    // exists; if neither holds, no image is set.
                    var photo = recipe.PhotoLarge == null ? null : photos.Where(o => o.Filename == recipe.PhotoLarge).FirstOrDefault();
                    if (photo != null && PhotoManager.Shared.FilePathForPhoto(photo) != null)
                    {
                        data["has_image"] = true;
                        data["image"] = photoPrefix + recipe.Uid + "/" + recipe.PhotoLarge;
                    }
                    else if (recipe.Photo != null && PhotoManager.Shared.FilePathForThumbnail(recipe, false) != null)
                    {
                        data["has_image"] = true;
                        data["image"] = photoPrefix + recipe.Uid + "/" + recipe.Photo;
                    }
                }
            }

            // The image is left uncleared only when the thumbnail is on the right in a
            // single-column layout.
            data["clear_image"] = !(options.ThumbnailPosition == ThumbnailPosition.Right && options.LayoutType == LayoutType.SingleColumn);

            // Gallery data is built only for Export, with each photo's width and height taken from
            // its Size pair.
            if (options.HtmlType == HtmlType.Export)
            {
                var recipePhotos = new List<object>();
                foreach (var photo in photos)
                {
                    var photoData = new Dictionary<string, object>();
                    var (width, height) = photo.Size;
                    photoData["filename"] = photoPrefix + photo.RecipeUid + "/" + photo.Filename;
                    photoData["title"] = photo.Name;
                    photoData["width"] = width;
                    photoData["height"] = height;
                    recipePhotos.Add(photoData);
                }
                data["photos"] = recipePhotos;
                data["include_photo_gallery"] = photos.Count > 0;
                data["localized_close"] = Localized.Close;
                data["localized_previous"] = Localized.Previous;
                data["localized_next"] = Localized.Next;
            }
            else
            {
                data["include_photo_gallery"] = false;
            }

            var parser = new MarkdownParser();
            // Inline photos in markdown appear for Export always, for Normal only with AllPhotos,
            // and never for Email. Recipe links are on for Normal and Export only.
            parser.IncludePhotos = (options.HtmlType == HtmlType.Export) || (options.HtmlType == HtmlType.Normal && options.PhotoType == PhotoType.AllPhotos);
            parser.IncludeRecipeLinks = (options.HtmlType == HtmlType.Normal) || (options.HtmlType == HtmlType.Export);
            parser.RecipeFileInfo = options.RecipeFileInfo;
            parser.Photos = photos;
            parser.PhotoPrefix = photoPrefix;

            if (recipe.Ingredients.HasContent())
            {
                data["has_ingredients"] = true;
                data["ingredients_label"] = Localized.Ingredients;
                // Export writes the unscaled ingredient text so the file keeps the recipe's stored
                // quantities.
                var ingredients = options.HtmlType == HtmlType.Export ? recipe.Ingredients : recipe.GetScaledIngredients(options.MeasurementSystem);
                if (plainText)
                {
                    data["ingredients"] = parser.RemoveMarkdown(ingredients, TextType.Ingredients, false, false);
                }
                else
                {
                    data["ingredients"] = parser.Parse(ingredients, TextType.Ingredients, false);
                }
            }
            if (recipe.Description.HasContent())
            {
                data["has_description"] = true;
                data["description_label"] = Localized.Description;
                if (plainText)
                {
                    data["description"] = parser.RemoveMarkdown(recipe.Description, TextType.Description, false, false);
                }
                else
                {
                    data["description"] = parser.Parse(recipe.Description, TextType.Description, false);
                }
            }
            if (recipe.Directions.HasContent())
            {
                data["has_directions"] = true;
                data["directions_label"] = Localized.Directions;
                if (plainText)
                {
                    data["directions"] = parser.RemoveMarkdown(recipe.Directions, TextType.Directions, false, false);
                }
                else
                {
                    data["directions"] = parser.Parse(recipe.Directions, TextType.Directions, false);
                }
            }
            if (recipe.Notes.HasContent())
            {
                data["has_notes"] = true;
                data["notes_label"] = Localized.Notes;
                if (plainText)
                {
                    data["notes"] = parser.RemoveMarkdown(recipe.Notes, TextType.Notes, false, false);
                }
                else
                {
                    data["notes"] = parser.Parse(recipe.Notes, TextType.Notes, false);
                }
            }
            if (recipe.NutritionalInfo.HasContent())
            {
                data["has_nutrition"] = true;
                data["nutrition_label"] = Localized.Nutrition;
                if (plainText)
                {
                    data["nutrition"] = parser.RemoveMarkdown(recipe.NutritionalInfo, TextType.Nutrition, false, false);
                }
                else
                {
                    data["nutrition"] = parser.Parse(recipe.NutritionalInfo, TextType.Nutrition, false);
                }
            }

            // Names the per-recipe flow region used by index cards; it is null for every other
            // caller.
            data["flow"] = flow;

            return data;
        }

        // The purpose of this is to take each recipe that has been marked for printing and
        // export them as a formatted HTML file that is ready to be converted into a PDF.
        public static string RecipeHtml(long[] recipeIds, RecipeHtmlOptions options)
        {
            // Page-level data; each recipe is rendered separately below and inserted as one string
            // under "recipes". Sizes derive from the print size, e.g. 12 gives a small_size of 10
            // and a title_size of 14.
            var data = new Dictionary<string, object>();
            data["two_column_layout"] = options.LayoutType != LayoutType.SingleColumn;
            data["wrap_columns"] = options.LayoutType == LayoutType.TwoColumnsWrap;
            data["page_margins"] = options.PageMargins;
            // Normal HTML uses a fixed 0.1 body margin; other types reuse the page margins.
            data["body_margins"] = options.HtmlType == HtmlType.Normal ? 0.1M : options.PageMargins;
            data["page_size"] = PaperSizes.GetSizeHtml(options.PaperSize);
            data["orientation"] = Orientations.GetString(options.Orientation);
            var size = FontSizes.GetPrintSize(options.FontSize);
            data["body_size"] = size;
            data["small_size"] = size - 2;
            data["title_size"] = size + 2;
            // Exactly one of the two separator flags is set: a page break for NextPage, otherwise
            // a divider.
            if (options.DividerType == DividerType.NextPage)
            {
                data["page_break_between_recipes"] = true;
            }
            else
            {
                data["show_divider_between_recipes"] = true;
            }
            data["thumbnail_on_left"] = options.ThumbnailPosition == ThumbnailPosition.Left;
            data["thumbnail_size"] = ThumbnailSizes.GetSize(options.ThumbnailSize);
            data["photo_size"] = PhotoSizes.GetSize(options.PhotoSize);

            var partials = GetPartials();

            var recipesString = new StringBuilder();
            foreach (var recipeId in recipeIds)
            {
                // Recipes are rendered in the order of recipeIds, and the FindById result is
                // passed straight to GenerateRecipeData.
                var recipe = Repository.Recipes.FindById(recipeId);
                var recipeData = GenerateRecipeData(recipe, options);
                // recipe-content.html is rendered here as a template, and GetPartials also
                // provides it as a partial of the outer page.
                recipesString.Append(RenderTemplate("recipe-content.html", recipeData, partials));
            }

            data["recipes"] = recipesString.ToString();

            return RenderTemplate("recipe-print.html", data, partials);
        }

        // The purpose of this is to generate the plain text output for a recipe that is intended
        // to be copy & pasted into an email or text message.
        public static string RecipePlainText(Recipe recipe)
        {
            // A fresh options object with the Email type and no photos means no photo lookups and
            // no recipe links or inline photos; servings and ingredients are scaled rather than
            // taken as stored.
            var options = new RecipeHtmlOptions();
            options.PhotoType = PhotoType.None;
            options.HtmlType = HtmlType.Email;
            var data = GenerateRecipeData(recipe, options, null, true);
            return RenderTemplate("recipe-text.txt", data);
        }

        // The purpose of this is to take each recipe that has been marked for printing and
        // export them as a formatted HTML file that is ready to be converted into a PDF.
        public static string IndexCardHtml(long[] recipeIds, RecipeHtmlOptions options)
        {
            // This sets PhotoType on the caller's options object, and the change remains after
            // return; card output never includes a main image.
            options.PhotoType = PhotoType.None;

            var data = new Dictionary<string, object>();
            // The pair is deconstructed as (height, width); page_size is written width first, e.g.
            // width 5 and height 3 give "5in 3in".
            var (height, width) = CardSizes.GetDimensions(options.CardSize);
            data["card_width"] = width;
            data["card_height"] = height;
            data["card_margins"] = options.CardMargins;
            data["show_border"] = options.PageType == PageType.IndexCardSheets;
            // Single cards make each page one card, in landscape with zero margins. Card sheets
            // use the chosen paper size and margins and draw a border around each card.
            if (options.PageType == PageType.IndexCards)
            {
                data["page_size"] = string.Format("{0}in {1}in", width, height);
                data["orientation"] = "landscape";
                data["page_margins"] = 0d;
            }
            else
            {
                data["page_size"] = PaperSizes.GetSizeHtml(options.PaperSize);
                data["orientation"] = Orientations.GetString(options.Orientation);
                data["page_margins"] = options.PageMargins;
            }
            var fontSize = FontSizes.GetPrintSize(options.FontSize);
            data["body_size"] = fontSize;
            data["small_size"] = fontSize - 2;
            data["title_size"] = fontSize + 2;
            data["macos"] = true;
            // The region polyfill script is inlined into the page through the js key.
            data["js"] = ReadExtraFile("Javascript/css-regions-polyfill.min.js");

            var partials = GetPartials();

            var recipesString = new StringBuilder();
            for (var i = 0; i < recipeIds.Length; i++)
            {
                var recipeId = recipeIds[i];
                var recipe = Repository.Recipes.FindById(recipeId);
                // Each recipe gets a distinct flow name by position: flow0, flow1 and so on.
                var recipeData = GenerateRecipeData(recipe, options, $"flow{i}");
                recipesString.Append(RenderTemplate("recipe-content.html", recipeData, partials));
            }

            data["recipes"] = recipesString.ToString();

            // Passes the static Partials field, which is the same dictionary GetPartials returned
            // above.
            return RenderTemplate("recipe-index-card.html", data, Partials);
        }

        /// <summary>
        /// Builds the partial set once, keyed by name without extension and read from
        /// Templates/&lt;name&gt;.html. Partials are kept as raw text and compiled by the template
        /// engine during rendering.
        /// </summary>
        private static Dictionary<string, string> GetPartials()
        {
            if (Partials == null)
            {
                Partials = new Dictionary<string, string>();
                var names = new List<string> { "recipe-content", "nutrition", "photo_gallery" };
                foreach (var name in names)
                {
                    var filename = "Templates/" + name + ".html";
                    Partials[name] = Files.ReadString(filename);
                }
            }
            return Partials;
        }

        /// <summary>
        /// The recipe file entries are handed to the template unchanged, together with their count.
        /// </summary>
        public static string RecipeIndexHtml(List<Dictionary<string, string>> recipeFiles)
        {
            var data = new Dictionary<string, object>
            {
                {"title", Localized.Recipes},
                {"num_recipes", recipeFiles.Count},
                {"recipes", recipeFiles},
            };
            return RenderTemplate("recipe_export_index.html", data);
        }

        /// <summary>
        /// Flattens sections into one list in which section headers and their items alternate,
        /// marked by is_section. The ios flag is always true here.
        /// </summary>
        public static string GroceryHtml(List<SectionInfo> sections, string title, bool plainText)
        {
            var data = new Dictionary<string, object>
            {
                {"title", title},
                {"ios", true},
            };

            var items = new List<Dictionary<string, object>>();
            foreach (var section in sections)
            {
                items.Add(new Dictionary<string, object>
                {
                    {"is_section", true},
                    {"name", section.Name},
                });
                foreach (var obj in section.Objects)
                {
                    // Every object in a section must be a ConsolidatedItem<GroceryItem>; otherwise
                    // the cast yields null and reading Purchased throws.
                    var item = obj as ConsolidatedItem<GroceryItem>;
                    items.Add(new Dictionary<string, object>
                    {
                        {"is_section", false},
                        {"purchased", item.Purchased},
                        {"name", item.Name},
                    });
                }
            }

            data["items"] = items;

            var filename = plainText ? "grocery-list.txt" : "grocery-list.html";
            return RenderTemplate(filename, data);
        }

        public static string PantryHtml(List<SectionInfo> sections, bool plainText)
        {
            var data = new Dictionary<string, object>{
                {"title", Localized.Pantry},
            };

            var items = new List<Dictionary<string, object>>();
            foreach (var section in sections)
            {
                items.Add(new Dictionary<string, object>
                {
                    {"is_section", true},
                    {"name", section.Name},
                });
                // The typed foreach casts each object, so a non-PantryItem throws an
                // InvalidCastException.
                foreach (PantryItem item in section.Objects)
                {
                    items.Add(new Dictionary<string, object>
                    {
                        {"is_section", false},
                        {"ingredient", item.Ingredient},
                    });
                }
            }

            data["items"] = items;

            var filename = plainText ? "pantry.txt" : "pantry.html";
            return RenderTemplate(filename, data);
        }

        /// <summary>
        /// The title adds the date range of the meals. Days are then nested as date, then meal
        /// type, then the meals shown for that type, in the order SortMealsByDay enumerates them.
        /// </summary>
        public static string MealHtml(List<Meal> meals, bool plainText)
        {
            var data = new Dictionary<string, object>{
                {"title", Localized.MealPlan + " (" + Meal.DateRange(meals) + ")"},
            };

            var days = new List<Dictionary<string, object>>();
            foreach (DictionaryEntry entry in MealManager.Shared.SortMealsByDay(meals))
            {
                // Entries must be DateTime keys mapping to an OrderedDictionary of MealType to
                // List<Meal>, or these casts throw.
                var date = (DateTime)entry.Key;
                var dict = (OrderedDictionary)entry.Value;
                var day = new Dictionary<string, object>{
                    {"date", date.ToLongDateString()},
                };

                var mealTypes = new List<Dictionary<string, object>>();
                foreach (DictionaryEntry subentry in dict)
                {
                    var mealType = (MealType)subentry.Key;
                    var mealsForType = (List<Meal>)subentry.Value;
                    mealTypes.Add(new Dictionary<string, object>{
                        {"type", mealType.DisplayName},
                        {"recipes", Meal.DisplayString(mealsForType)},
                    });
                }

                day["meal_types"] = mealTypes;
                days.Add(day);
            }

            data["days"] = days;

            var filename = plainText ? "meals.txt" : "meals.html";
            return RenderTemplate(filename, data);
        }

        /// <summary>
        /// Each section becomes one day numbered by its position, e.g. the third section gives
        /// MenuDayNumber formatted with 3.
        /// </summary>
        public static string MenuHtml(Menu menu, List<SectionInfo> sections, bool plainText)
        {
            var data = new Dictionary<string, object>{
                {"title", menu.Name},
                {"description", menu.Notes},
            };

            var days = new List<Dictionary<string, object>>();
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];

                var day = new Dictionary<string, object>();
                day["day"] = string.Format(Localized.MenuDayNumber, i + 1);

                var items = new List<Dictionary<string, object>>();
                foreach (var obj in section.Objects)
                {
                    // Each object must be a MenuItem; otherwise the cast yields null and reading
                    // the item's members throws.
                    var item = obj as MenuItem;
                    // Items with no meal type are labelled with the localized "None" text.
                    var mealType = MealManager.Shared.GetType(item);
                    items.Add(new Dictionary<string, object>
                    {
                        { "type", mealType?.DisplayName ?? Localized.None },
                        { "name", item.DisplayName },
                    });
                }

                day["menu_items"] = items;
                days.Add(day);
            }

            data["days"] = days;

            var filename = plainText ? "menu.txt" : "menu.html";
            return RenderTemplate(filename, data);
        }
    }
}
