/*
 * Imports a zip archive of .paprikarecipe entries by passing each entry's stream to the inherited
 * ProcessRecipe. This happens either all at once through Parse, or selectively through Load,
 * GetFilenames and ImportFiles, which share the archive field and need Load to be called first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Paprika.Shared.Importers
{
    class PaprikaRecipesImporter : PaprikaRecipeImporter
    {
        ZipArchive archive;

        public override int Parse(Stream stream)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // Counts every entry, including those skipped below because of their extension.
                TotalRecipes = zip.Entries.Count;

                // The file is a zip of .paprikarecipe files.
                // Each file needs to be read and imported.
                foreach (var entry in zip.Entries)
                {
                    // For example, "Soup.PaprikaRecipe" becomes "paprikarecipe", so the extension
                    // match ignores case.
                    string extension = Path.GetExtension(entry.Name).ToLower().TrimStart('.');
                    if (extension == "paprikarecipe")
                    {
                        using (var recipeStream = entry.Open())
                        {
                            ProcessRecipe(recipeStream);
                        }
                    }
                }
            }

            return ProcessedRecipes;
        }

        public void Load(Stream stream)
        {
            archive = new ZipArchive(stream, ZipArchiveMode.Read);
        }

        public List<string> GetFilenames()
        {
            var filenames = new List<string>();
            foreach (var entry in archive.Entries)
            {
                string extension = Path.GetExtension(entry.Name).ToLower().TrimStart('.');
                if (extension == "paprikarecipe")
                {
                    filenames.Add(entry.Name);
                }
            }

            filenames.Sort(StringComparer.CurrentCultureIgnoreCase);
            return filenames;
        }

        public int ImportFiles(List<string> filenames)
        {
            foreach (string filename in filenames)
            {
                // GetEntry returns null for a name that is not in the archive, and such names are
                // skipped without error.
                var entry = archive.GetEntry(filename);
                if (entry != null)
                {
                    using (var recipeStream = entry.Open())
                    {
                        ProcessRecipe(recipeStream);
                    }
                }
            }

            return ProcessedRecipes;
        }
    }
}
