/*
 * Packs recipes into a zip archive, one entry per recipe named from its file title. Each entry
 * holds the recipe's export dictionary as gzip-compressed JSON. The archive is written either to a
 * file at path or to a memory stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Repositories;

namespace Paprika.Shared.Exporters
{
    class PaprikaRecipesExporter : Exporter
    {
        public int Export(IEnumerable<Recipe> recipes, string path)
        {
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create, Encoding.UTF8))
            {
                ExportToArchive(recipes, archive);
            }
            Utils.Files.ScanFile(path);
            return ProcessedRecipes;
        }

        public MemoryStream ExportToStream(IEnumerable<Recipe> recipes)
        {
            var buffer = new MemoryStream();
            // leaveOpen keeps buffer usable after the archive is disposed, which writes the
            // archive's directory. The returned copy starts at position 0, ready to read.
            using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true, Encoding.UTF8))
            {
                ExportToArchive(recipes, archive);
            }
            return new MemoryStream(buffer.ToArray());
        }

        private void ExportToArchive(IEnumerable<Recipe> recipes, ZipArchive archive)
        {
            TotalRecipes = recipes.Count();
            FilenameGenerator filenameGenerator = new FilenameGenerator();

            foreach (Recipe recipe in recipes)
            {
                CheckForCancellation();

                var filename = filenameGenerator.Generate(recipe.FileTitle + ".paprikarecipe");
                // Each recipe is reloaded by Id from the repository rather than serialized from
                // the passed object.
                var fileContents = JsonConvert.SerializeObject(Repository.Recipes.FindById(recipe.Id, null).ToExportDictionary()).Compress();
                using (BinaryWriter writer = new BinaryWriter(archive.CreateEntry(filename, CompressionLevel.Optimal).Open()))
                {
                    // Write(byte[]) writes the raw gzip bytes with no length prefix.
                    writer.Write(fileContents);
                }
                ProcessedRecipes++;
            }
        }
    }
}
