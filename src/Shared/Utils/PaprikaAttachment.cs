/*
 * Wraps one or more recipes for sharing as a .paprikarecipes file. It derives the filename and
 * title from the recipe count and leaves the file contents to PaprikaRecipesExporter, which writes
 * either to a file or to an in-memory stream.
 */
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using Paprika.Shared.Exporters;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Utils {
    public class PaprikaAttachment {
        List<Recipe> Recipes;
        public string MimeType = "application/paprikarecipes";

        public PaprikaAttachment(List<Recipe> recipes) {
            Recipes = recipes;
        }

        public PaprikaAttachment(Recipe recipe) {
            Recipes = new List<Recipe>() { recipe };
        }

        public string GenerateFilename(bool ext=true) {
            var str = "";
            // A single recipe uses its FileTitle. Any other count, zero included, uses the
            // localized plural count.
            if (Recipes.Count == 1) {
                str = Recipes[0].FileTitle;
            } else {
                str = string.Format(Localized.NumRecipesPlural, Recipes.Count);
            }
            if (ext) {
                str += ".paprikarecipes";
            }
            return str;
        }

        public string GenerateTitle() {
            if (Recipes.Count == 1) {
                return string.Format(Localized.NumRecipesAttachedSingular, Recipes.Count);
            }
            return string.Format(Localized.NumRecipesAttachedPlural, Recipes.Count);
        }

        public string GenerateAttachmentAtTempUrl() {
            Directory.CreateDirectory(Files.AttachmentsDirectory);
            var filename = GenerateFilename();
            var path = Path.Combine(Files.AttachmentsDirectory, filename);
            // An earlier attachment with the same name is deleted first, so the export writes a
            // fresh file.
            if (File.Exists(path)) {
                File.Delete(path);
            } 

            var exporter = new PaprikaRecipesExporter();
            exporter.Export(Recipes, path);
            return path;
        }

        public MemoryStream GenerateAttachmentStream() {
            var exporter = new PaprikaRecipesExporter();
            return exporter.ExportToStream(Recipes);
        }
    }
}
