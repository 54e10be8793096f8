/*
 * ImportClicked opens the system file picker, and OnActivityResult maps the picked file's
 * extension to importer formats. It then calls Import directly, or after the user chooses when
 * several formats match. Import reads the file through PaprikaImporter on a worker thread, with
 * ImportStarted sent before and ImportFinished after. On the main thread, the continuation
 * dismisses the progress dialog and, if the view still exists, passes the task to ShowResult. A
 * new CancellationTokenSource per import is shared with the dialog's Cancel button.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Trial;
using Paprika.Shared.Importers;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;
using Uri = Android.Net.Uri;

namespace Paprika.Android.Settings
{
	/// <summary>
	/// Imports a file of recipes chosen by the user. The format follows the file's extension; when
	/// several formats share it (zip), the user picks one. Runs under a progress dialog that can be
	/// cancelled.
	/// </summary>
	public class ImportRecipesFragment : BaseFragment, Importer.ProgressCallback
	{
		/// <summary>
		/// Lets OnActivityResult recognise the picker's reply.
		/// </summary>
		const int REQUEST_FILE = 1;

		global::Android.App.ProgressDialog ProgressDialog;
		CancellationTokenSource Cts;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_import_recipes, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetTitle(Resource.String.ImportRecipes);
			if (!IsDialog)
			{
				SetNavigationMode(NavigationMode.Back);
			}

			view.FindViewById<Button>(Resource.Id.import_button).Click += ImportClicked;
		}

		void ImportClicked(object sender, EventArgs e)
		{
			var intent = new Intent(Intent.ActionGetContent);
			// Any MIME type is accepted because the format is decided from the file name's
			// extension.
			intent.SetType("*/*");
			StartActivityForResult(intent, REQUEST_FILE);
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Other request codes, a cancelled picker and a result without a Uri are ignored.
			if (requestCode != REQUEST_FILE || resultCode != (int)global::Android.App.Result.Ok || data?.Data == null)
				return;

			var uri = data.Data;
			var filename = uri.GetFilename(Context);
			// Path.GetExtension keeps the dot, so "Recipes.ZIP" becomes "zip" before the lookup.
			var formats = Formats.ForExtension(Path.GetExtension(filename).ToLower().TrimStart('.'));

			if (formats.Count == 0)
			{
				ShowAlert(Localized.ImportFailed, Localized.FileNotRecognized);
			}
			else if (formats.Count == 1)
			{
				Import(uri, filename, formats[0]);
			}
			else
			{
				new global::Android.App.AlertDialog.Builder(Context)
					.SetTitle(Localized.ImportRecipes)
					.SetItems(formats.Select(o => o.GetTitle()).ToArray(), (s, args) => Import(uri, filename, formats[args.Which]))
					.Show();
			}
		}

		void Import(Uri uri, string filename, PaprikaImporter.Format format)
		{
			// Context is captured on the main thread because the worker needs it and the
			// fragment's Context may be gone by the time the worker runs.
			var context = Context;
			Cts = new CancellationTokenSource();
			var importer = new PaprikaImporter { Callback = this, CancellationToken = Cts.Token };

			ShowProgressDialog();
			Messenger.Shared.Send(new ImportStarted());

			Task.Run(() =>
			{
				using (var stream = uri.OpenStream(context))
				{
					// The stream is disposed whether the import returns or throws.
					return importer.Import(stream, filename, format);
				}
			}).ContinueWith(task => Dispatcher.Main(() =>
			{
				// Sent on success, failure and cancellation alike, so every ImportStarted gets its
				// matching ImportFinished.
				Messenger.Shared.Send(new ImportFinished());
				ProgressDialog?.Dismiss();
				ProgressDialog = null;
				if (View != null)
				{
					ShowResult(task);
				}
			}));
		}

		void ShowResult(Task<(int NewRecipes, int UpdatedRecipes)> task)
		{
			var e = task.Exception?.GetBaseException();
			if (e == null)
			{
				// The count includes the updated recipes.
				var (count, updated) = task.Result;
				var message = "";
				if (count - updated > 0)
				{
					message += string.Format(Localized.ImportSuccessMessage, count - updated) + " ";
				}
				if (updated > 0)
				{
					message += string.Format(Localized.RecipesUpdatedFmt, updated);
				}
				// The trailing space is trimmed when no recipes were updated; a count of 0 shows
				// NoRecipesImported instead.
				ShowAlert(Localized.ImportComplete, count > 0 ? message.Trim() : Localized.NoRecipesImported);
			}
			else if (e is OperationCanceledException)
			{
				ShowAlert(Localized.ImportCancelled, null);
			}
			else if (e is RecipeLimitException)
			{
				// Reaching the recipe limit opens the purchase screen with the trial shown instead
				// of an error.
				new PurchaseFragment(false, true).Show(FragmentManager, "purchase");
			}
			else
			{
				Log.Error("Import Failed", e);
				ShowAlert(Localized.ImportFailed, e.Message);
			}
		}

		/// <summary>
		/// Called from the import thread.
		/// </summary>
		public void ImportProgress(int processedRecipes, int? totalRecipes)
		{
			Dispatcher.Main(() =>
			{
				// When the total is unknown (null), only the processed count is shown.
				ProgressDialog?.SetMessage(totalRecipes != null
					? string.Format(Localized.NumImportedAndTotal, processedRecipes, totalRecipes.Value)
					: string.Format(Localized.NumImported, processedRecipes));
			});
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// The import keeps running, and its continuation skips ShowResult once View is null.
			ProgressDialog?.Dismiss();
			ProgressDialog = null;
		}

		void ShowProgressDialog()
		{
			ProgressDialog = new global::Android.App.ProgressDialog(Context);
			ProgressDialog.SetTitle(Localized.ImportingRecipes);
			ProgressDialog.SetMessage(string.Format(Localized.NumImported, 0));
			ProgressDialog.Indeterminate = true;
			ProgressDialog.SetCancelable(false);
			// -2 is the negative button slot; cancelling by back or outside touch is turned off,
			// so only this button stops the import.
			ProgressDialog.SetButton(-2, Localized.Cancel, (s, e) => Cts.Cancel());
			ProgressDialog.Show();
		}
	}
}
