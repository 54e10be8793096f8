/*
 * Chooses and runs an export. It builds default output paths and names, optionally fetches recipes
 * by category and rejects an empty set. It then hands the recipes to HtmlExporter or
 * PaprikaRecipesExporter, copying its callback and cancellation token onto the new exporter.
 * ExportFormatExtensions supplies the localized format titles.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Exporters
{
    public static class ExportFormatExtensions
    {
        public static string GetTitle(this ExportFormat format)
        {
            // Formats without a case here get a null title.
            switch (format)
            {
                case ExportFormat.Html: return Localized.HTML;
                case ExportFormat.PaprikaRecipes: return Localized.PaprikaRecipeFormat;
                default: return null;
            }
        }
    }

    public class PaprikaExporter
    {
        public Exporter.ProgressCallback Callback { get; set; }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Gives Downloads/"Export &lt;date&gt; &lt;categories&gt;.paprikarecipes". HTML gets no
        /// extension because HtmlExporter treats the path as a directory and creates files under
        /// it.
        /// </summary>
        public string GenerateExportPath(object categories, ExportFormat format)
        {
            var dateString = System.DateTime.Now.ToFilenameString();
            var formatExtension = format == ExportFormat.PaprikaRecipes ? ".paprikarecipes" : "";
            var selectedCategoriesTitle = RecipeCategory.GetTitle(categories);
            var filename = "Export " + dateString + " " + selectedCategoriesTitle + formatExtension;
            return System.IO.Path.Combine(Files.DownloadsDirectory, filename);
        }

        public string GenerateExportFilename(ExportFormat format)
        {
            var dateString = System.DateTime.Now.ToFilenameString();
            return "Export " + dateString;
        }

        public string GenerateExportFilename(List<Recipe> recipes, ExportFormat format)
        {
            var paprikaAttachment = new PaprikaAttachment(recipes);
            return paprikaAttachment.GenerateFilename(false);
        }

        /// <summary>
        /// Fetches the recipes matching the category and passes them to the overload below.
        /// </summary>
        public int Export(object category, ExportFormat format, string path, bool unicode)
        {

            var recipeQuery = new Paprika.Shared.Database.Queries.RecipeQuery()
            {
                Category = category,
                MatchAllCategories = false
            };

            var recipes = Repository.Recipes.FetchRecipes(recipeQuery);
            return Export(recipes, format, path, unicode);
        }

        public int Export(IEnumerable<Recipe> recipes, ExportFormat format, string path, bool unicode)
        {
            // Count() enumerates the recipes once here. An empty set throws with a localized
            // message instead of returning 0.
            if (recipes.Count() == 0)
            {
                throw new System.Exception(Localized.NoRecipes);
            }

            if (format == ExportFormat.Html)
            {
                // A fresh exporter per call starts its progress counters at zero.
                return new HtmlExporter()
                {
                    CancellationToken = CancellationToken,
                    Callback = Callback
                }.Export(recipes, path, unicode);
            }
            else if (format == ExportFormat.PaprikaRecipes)
            {
                return new PaprikaRecipesExporter()
                {
                    CancellationToken = CancellationToken,
                    Callback = Callback
                }.Export(recipes, path);
            }

            // Formats with no exporter write nothing and report zero recipes.
            return 0;
        }
    }
}
