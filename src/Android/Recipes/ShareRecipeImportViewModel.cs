/*
 * Loads the names in a shared recipe file and runs the import in the background, reporting to the
 * parent fragment through ImportCallback. PerformLoad reads the file name from the Uri and picks
 * an importer by extension: a single-recipe file lists only its own name, while an archive is
 * opened and read for the names of the files it holds. PerformImport uses whichever importer
 * PerformLoad created, so that load has to run first, and passes a cancellation token that Cancel
 * triggers. Importer progress is forwarded straight to the parent fragment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Net;
using Android.OS;
using AndroidX.Fragment.App;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Importers;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;
using Settings = Paprika.Shared.Utils.Settings;
using Uri = Android.Net.Uri;

namespace Paprika.Android.Recipes
{
    public class ShareRecipeImportViewModel : ViewModel, Importer.ProgressCallback
    {
        public interface ImportCallback
        {
            void ImportComplete(int count, int updated);
            void ImportProgress(int processedRecipes, int? totalRecipes);
            void ImportCancelled();
            void ImportErrored(Exception e);
        }

        string Filename;
        string Extension;

        public Uri Uri { get; set; }
        public List<string> RecipeNames { get; private set; } = new List<string>();

        PaprikaRecipeImporter RecipeImporter;
        PaprikaRecipesImporter RecipesImporter;
        System.Threading.CancellationTokenSource Cts;
        public bool IsImporting { get; set; }

        protected override void PerformLoad()
        {
            Filename = Uri.GetFilename(Context);
            // Lower-cased and stripped of its dot so comparisons ignore case, e.g. ".ABC" becomes
            // "abc".
            Extension = Path.GetExtension(Filename).ToLower().TrimStart('.');

            // Any other extension leaves both importers null and RecipeNames unchanged, which
            // starts out empty.
            if (Extension != "paprikarecipe" && Extension != "paprikarecipes")
                return;

            if (Extension == "paprikarecipe")
            {
                RecipeImporter = new PaprikaRecipeImporter();
                // For this kind the selection passed to PerformImport is not used; the import
                // reopens the Uri instead.
                RecipeNames = new List<string>() { Filename };
            }
            else if (Extension == "paprikarecipes")
            {
                var stream = Uri.OpenStream(Context);
                RecipesImporter = new PaprikaRecipesImporter();
                RecipesImporter.Load(stream);
                RecipeNames = RecipesImporter.GetFilenames();
            }
        }

        /// <summary>
        /// Returns to the caller at the first await; outcomes reach the parent fragment only
        /// through the ImportCallback methods.
        /// </summary>
        public async void PerformImport(List<string> selected)
        {
            // Lets a recreated fragment show its progress dialog again; it is cleared only after
            // the finally block.
            IsImporting = true;

            try
            {
                Messenger.Shared.Send(new ImportStarted());

                Cts = new System.Threading.CancellationTokenSource();

                // Runs on a thread-pool thread, so importer progress arrives off the main thread.
                // The token passed to Task.Run only stops a task not yet started, while the
                // importers watch the same token during work.
                var result = await System.Threading.Tasks.Task.Run(() =>
                {
                    if (Extension == "paprikarecipe")
                    {
                        RecipeImporter.Callback = this;
                        RecipeImporter.CancellationToken = Cts.Token;

                        var stream = Uri.OpenStream(Context);
                        RecipeImporter.Parse(stream);

                        return (RecipeImporter.ProcessedRecipes, RecipeImporter.UpdatedRecipes);
                    }

                    if (Extension == "paprikarecipes")
                    {
                        RecipesImporter.Callback = this;
                        RecipesImporter.CancellationToken = Cts.Token;

                        RecipesImporter.ImportFiles(selected);

                        return (RecipesImporter.ProcessedRecipes, RecipesImporter.UpdatedRecipes);
                    }

                    // Reached only when the extension matches neither kind, giving zero counts.
                    return (0, 0);
                }, Cts.Token);

                // total counts every processed recipe including updated ones; the fragment
                // subtracts updated from it.
                var (total, updated) = result;

                (ParentFragment as ImportCallback)?.ImportComplete(total, updated);
            }
            catch(OperationCanceledException)
            {
                (ParentFragment as ImportCallback)?.ImportCancelled();
            }
            catch(Exception e)
            {
                Log.Error("Import Failed", e);
                (ParentFragment as ImportCallback)?.ImportErrored(e);
            }
            finally
            {
                // Sent on success, cancellation and error alike, pairing the ImportStarted sent
                // before the work.
                Messenger.Shared.Send(new ImportFinished());
            }

            IsImporting = false;
        }

        public void Cancel()
        {
            // Cts is created by PerformImport, so this belongs after an import has started.
            Cts.Cancel();
        }

        /// <summary>
        /// Called by the importer on the worker thread; the fragment moves the dialog update to the
        /// main thread.
        /// </summary>
        public void ImportProgress(int processedRecipes, int? totalRecipes)
        {
            (ParentFragment as ImportCallback)?.ImportProgress(processedRecipes, totalRecipes);
        }
    }
}
