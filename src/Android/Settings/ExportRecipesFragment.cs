/*
 * ExportClicked captures the chosen category and format, fetches the matching recipes and passes
 * Export as the continuation of PhotoDownload.CheckDownloadedPhotos. Export runs PaprikaExporter
 * on a worker thread with a new CancellationTokenSource whose token the progress dialog's Cancel
 * button cancels. Progress reports and the final result come back to the main thread through
 * Dispatcher.Main. ShowProgressDialog creates the ProgressDialog field; ExportProgress, the
 * completion and OnDestroyView all null-check it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Categories;
using Paprika.Android.Utils;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Exporters;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Settings
{
	/// <summary>
	/// Exports the recipes of a chosen category as HTML or as a .paprikarecipes file into the
	/// Downloads folder, under a progress dialog that can be cancelled. Photos not yet downloaded
	/// from the cloud are offered for download first.
	/// </summary>
	public class ExportRecipesFragment : BaseFragment, ChooseCategoriesFragment.Callback, Exporter.ProgressCallback
	{
		static readonly List<ExportFormat> ExportFormats = new List<ExportFormat> { ExportFormat.Html, ExportFormat.PaprikaRecipes };

		EditText CategoriesButton;
		Spinner FormatSpinner;
		/// <summary>
		/// Holds whatever object the category chooser hands back, starting with all recipes;
		/// RecipeCategory.GetTitle turns it into the button text.
		/// </summary>
		object Category = CategoryFilter.AllRecipes;

		global::Android.App.ProgressDialog ProgressDialog;
		CancellationTokenSource Cts;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_export_recipes, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetTitle(Resource.String.ExportRecipes);
			if (!IsDialog)
			{
				SetNavigationMode(NavigationMode.Back);
			}

			CategoriesButton = view.FindViewById<EditText>(Resource.Id.categories);
			CategoriesButton.Text = RecipeCategory.GetTitle(Category);
			CategoriesButton.Click += CategoriesClicked;

			FormatSpinner = view.FindViewById<Spinner>(Resource.Id.format_spinner);
			FormatSpinner.Adapter = new SpinnerArrayAdapter<ExportFormat>(Context, ExportFormats, o => o.GetTitle());

			view.FindViewById<Button>(Resource.Id.export_button).Click += ExportClicked;
		}

		void CategoriesClicked(object sender, EventArgs e)
		{
			var dialog = new ChooseCategoriesFragment(ChooseCategoriesMode.Export, Category);
			// This fragment implements ChooseCategoriesFragment.Callback, and its
			// CategoriesSelected stores the choice in Category.
			dialog.SetTargetFragment(this, 0);
			dialog.Show(FragmentManager, "choose_categories");
		}

		public void CategoriesSelected(object categories)
		{
			Category = categories;
			CategoriesButton.Text = RecipeCategory.GetTitle(Category);
		}

		void ExportClicked(object sender, EventArgs e)
		{
			var category = Category;
			// The spinner adapter was built from ExportFormats in the same order, so the selected
			// position indexes straight into it.
			var format = ExportFormats[FormatSpinner.SelectedItemPosition];
			var recipes = Repository.Recipes.FetchRecipes(new RecipeQuery { Category = category, MatchAllCategories = false }).ToList();

			// Category and format are copied into locals first, so a later change in the UI does
			// not alter the export that is waiting for the photo check.
			PhotoDownload.CheckDownloadedPhotos(recipes, () => Export(category, format), Activity);
		}

		void Export(object category, ExportFormat format)
		{
			// Each export gets its own source, and the dialog's Cancel button cancels whichever
			// one is current.
			Cts = new CancellationTokenSource();
			var exporter = new PaprikaExporter { Callback = this, CancellationToken = Cts.Token };
			var path = exporter.GenerateExportPath(category, format);

			// An existing file or folder is never overwritten; for HTML the target is a directory,
			// hence the different message.
			if (File.Exists(path) || Directory.Exists(path))
			{
				ShowAlert(Localized.ExportError, format == ExportFormat.Html ? Localized.DirectoryExistsError : Localized.FileExistsError);
				return;
			}

			ShowProgressDialog();

			// The exporter's OperationCanceledException is not tied to a Task.Run token, so a
			// cancelled export arrives as a faulted task and is told apart below.
			Task.Run(() => exporter.Export(category, format, path, true)).ContinueWith(task => Dispatcher.Main(() =>
			{
				ProgressDialog?.Dismiss();
				ProgressDialog = null;
				// If the view was destroyed meanwhile, no alert is shown; the dialog has already
				// been dismissed.
				if (View == null)
					return;

				var error = task.Exception?.GetBaseException();
				if (error == null)
				{
					ShowAlert(Localized.ExportComplete, string.Format(Localized.ExportSuccessMessage, task.Result) + "\n" + path);
				}
				else if (error is OperationCanceledException)
				{
					ShowAlert(Localized.ExportCancelled, null);
				}
				else
				{
					Log.Error("Export Failed", error);
					ShowAlert(Localized.ExportError, error.Message);
				}
			}));
		}

		/// <summary>
		/// Called from the export thread.
		/// </summary>
		public void ExportProgress(int processedRecipes, int totalRecipes)
		{
			// Posted to the main thread; once the dialog is dismissed and nulled, late progress
			// reports do nothing.
			Dispatcher.Main(() => ProgressDialog?.SetMessage(string.Format(Localized.NumExportedAndTotal, processedRecipes, totalRecipes)));
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// The export keeps running after the view goes, and its completion then finds View
			// null and stays silent.
			ProgressDialog?.Dismiss();
			ProgressDialog = null;
		}

		void ShowProgressDialog()
		{
			ProgressDialog = new global::Android.App.ProgressDialog(Context);
			ProgressDialog.SetTitle(Localized.ExportingRecipes);
			ProgressDialog.SetMessage(string.Format(Localized.NumExported, 0));
			ProgressDialog.Indeterminate = true;
			ProgressDialog.SetCancelable(false);
			// -2 is the negative button slot; with cancelling by back or outside touch turned off,
			// this button is the only way to stop the export.
			ProgressDialog.SetButton(-2, Localized.Cancel, (s, e) => Cts.Cancel());
			ProgressDialog.Show();
		}
	}
}
