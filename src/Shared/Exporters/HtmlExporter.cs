/*
 * Writes each recipe as an HTML page under path/Recipes and copies its thumbnail and photos into
 * Recipes/Images/<uid>. It then writes index.html at path and unpacks the PhotoSwipe bundle into
 * Recipes/Resources if any photo was copied. A first pass gives every recipe a unique file name
 * before any page is built, because each page receives the whole name table as RecipeFileInfo. The
 * second pass writes the pages, checking for cancellation before each recipe and incrementing
 * ProcessedRecipes, which reports progress through the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Utils;
using System.IO;
using System.Text;

namespace Paprika.Shared.Exporters
{
    class HtmlExporter : Exporter
    {
        #region HTML Export

        public int Export(IEnumerable<Recipe> recipes, string path, bool unicode)
        {
            // recipes is enumerated three times (here and in both loops), so a lazy query runs
            // each time.
            TotalRecipes = recipes.Count();
            FilenameGenerator filenameGenerator = new FilenameGenerator();

            var hasCopiedPhotos = false;
            List<Dictionary<string, string>> fileinfo = new List<Dictionary<string, string>>();
            foreach (var recipe in recipes)
            {
                // Ascii drops non-ASCII and filename-reserved characters. A title left empty
                // becomes ".html", and the generator numbers any repeats.
                var title = unicode ? recipe.FileTitle : recipe.FileTitle.Ascii();
                var filename = filenameGenerator.Generate(title + ".html");
                var info = new Dictionary<string, string>()
                {
                    {"uid", recipe.Uid.ToString()}, {"filename", filename}, {"recipe_name",recipe.DisplayName}
                };
                fileinfo.Add(info);
            }

            var outputdir = Directory.CreateDirectory(System.IO.Path.Combine(path, "Recipes"));
            var imagedir = Directory.CreateDirectory(System.IO.Path.Combine(outputdir.FullName, "Images"));

            foreach (var recipe in recipes)
            {
                CheckForCancellation();

                // Entries are matched by uid text, so a recipe listed twice reuses the first entry
                // and its file name.
                var fileinfoelement = fileinfo.FirstOrDefault(o => o["uid"] == recipe.Uid.ToString());
                if (fileinfoelement != null)
                {
                    var imageRecipedir = System.IO.Path.Combine(imagedir.FullName, recipe.Uid.ToString());

                    //copy recipe image
                    var recipeImagePath = PhotoManager.Shared.FilePathForThumbnail(recipe, thumbIsNew: false);
                    if (recipeImagePath != null)
                    {
                        CopyImage(recipeImagePath, imageRecipedir);
                    }


                    //copy photos
                    var recipePhotos = Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid.ToString());
                    foreach (var recipePhoto in recipePhotos)
                    {
                        var recipePhotoPath = PhotoManager.Shared.FilePathForPhoto(recipePhoto);
                        if (recipePhotoPath != null)
                        {
                            // Only recipe photos set this flag, not the thumbnail. It is set
                            // before the copy, so a failed copy still triggers the unpacking.
                            hasCopiedPhotos = true;
                            CopyImage(recipePhotoPath, imageRecipedir);
                        }
                    }


                    var options = new RecipeHtmlOptions();
                    options.HtmlType = HtmlType.Export;
                    options.FontSize = FontSize.Medium;
                    options.RecipeFileInfo = fileinfo;

                    var html = Html.RecipeHtml(new[] { recipe.Id }, options);
                    var filename = fileinfoelement["filename"];
                    var filepath = System.IO.Path.Combine(outputdir.FullName, filename);
                    File.WriteAllText(filepath, html, Encoding.UTF8);
                    Files.ScanFile(filepath);

                    ProcessedRecipes++;
                }
            }

            // A cancellation thrown in the loop leaves Export before this point, so pages already
            // written remain without an index.
            var indexhtml = Html.RecipeIndexHtml(fileinfo);
            var indexpath = System.IO.Path.Combine(path, "index.html");

            File.WriteAllText(indexpath, indexhtml, Encoding.UTF8);
            Files.ScanFile(indexpath);

            if (hasCopiedPhotos)
            {
                var resourceDir = System.IO.Path.Combine(outputdir.FullName, "Resources");
                Files.UnzipToDirectory("Javascript/PhotoSwipe.zip", resourceDir);
            }

            return ProcessedRecipes;
        }

        /// <summary>
        /// Errors are logged and swallowed so one bad image doesn't stop the export. File.Copy does
        /// not overwrite, so when two photos in one recipe share a file name, the second logs an
        /// error.
        /// </summary>
        private void CopyImage(string sourcePath, string recipeImageDir)
        {
            try
            {
                Directory.CreateDirectory(recipeImageDir);

                string destPath = System.IO.Path.Combine(recipeImageDir, System.IO.Path.GetFileName(sourcePath));
                File.Copy(sourcePath, destPath);
                Files.ScanFile(destPath);
            }
            catch(Exception ex)
            {
                Log.Error($"Could not copy image. {ex}");
            }
        }

        #endregion
    }
}
