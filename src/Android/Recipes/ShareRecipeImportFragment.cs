/*
 * Shows the recipes found in a shared file and imports the ones the user leaves checked. The
 * file's Uri travels in the fragment arguments and is handed to the view model once the view
 * exists; its load fills RecipeNames, and FetchComplete then builds the adapter from that list.
 * Tapping import checks the recipe limit, shows a progress dialog and starts the import, and the
 * view model reports progress, completion, cancellation and errors back through ImportCallback.
 * The progress dialog's cancel button reaches OnClick, which cancels the import, and acknowledging
 * any result alert closes this fragment.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Android.Trial;
using Paprika.Shared.Importers;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;
using Uri = Android.Net.Uri;

namespace Paprika.Android.Recipes
{
    public class ShareRecipeImportFragment : FetchedRecyclerFragment<ShareRecipeImportAdapter, ShareRecipeImportViewModel>, IDialogInterfaceOnClickListener, ShareRecipeImportViewModel.ImportCallback, AlertFragment.Callback
    {
        Button ImportButton;
        global::Android.App.ProgressDialog ProgressDialog;

        /// <summary>
        /// Needed so the fragment manager can recreate the fragment; Arguments are restored by the
        /// platform, not by this constructor.
        /// </summary>
        public ShareRecipeImportFragment()
        {
        }

        /// <summary>
        /// The Uri is kept in the arguments rather than a field so it survives recreation.
        /// </summary>
        public ShareRecipeImportFragment(Uri uri)
        {
            var bundle = new Bundle();
            bundle.PutParcelable("uri", uri);
            Arguments = bundle;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_recipe_share_recipes, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ImportButton = view.FindViewById<Button>(Resource.Id.import_button);
            ImportButton.Click += ImportClicked;

            toolbar.SetTitle(Resource.String.import_recipes);
            emptyTitle.SetText(Resource.String.empty_import_recipes);

            SetupViewModel();

            // vm is used right after SetupViewModel, so that call has to come first.
            vm.Uri = (Uri)Arguments.GetParcelable("uri");

            // If the view model reports an import still running when the view is created again,
            // the progress dialog is rebuilt to match.
            if (vm.IsImporting)
            {
                ShowProgressDialog();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The dialog belongs to this view's lifetime, so it is dismissed and dropped here;
            // callbacks that arrive later find it null and skip it.
            if (ProgressDialog != null)
            {
                ProgressDialog.Dismiss();
                ProgressDialog = null;
            }
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();

            // A new adapter is built for each completed fetch, so every name starts checked again.
            adapter = new ShareRecipeImportAdapter(vm.RecipeNames);
            adapter.AllowSelection = true;
            adapter.Callback = this;

            recyclerView.SetAdapter(adapter);
        }

        private void ImportClicked(object sender, EventArgs e)
		{
            // When the limit check fails, the purchase dialog is shown and no import starts.
            if(!PurchaseManager.Shared.CheckRecipeLimit())
            {
                var fragment = new PurchaseFragment(false, true);
                fragment.Show(FragmentManager, "purchase");
                return;
            }

            // SelectedItems are the full names from GetItem, so the view model gets back the
            // strings it produced.
            var selected = adapter.SelectedItems.Cast<string>().ToList();

            ShowProgressDialog();
            vm.PerformImport(selected);
        }

        public override void ItemClicked(int position, AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder vh)
        {
            adapter.ToggleSelection(position);
        }

        public void ImportComplete(int count, int updated)
		{
            ProgressDialog?.Dismiss();

            var message = "";
            // count includes updated recipes. Example: count 5 and updated 2 gives a message for 3
            // imported followed by one for 2 updated; count 0 leaves the message empty.
            var imported = count - updated;

            if(imported > 0)
            {
                message += string.Format(Localized.ImportSuccessMessage, imported) + " ";
            }

            if(updated > 0)
            {
                message += string.Format(Localized.RecipesUpdatedFmt, updated);
            }

            var alert = new AlertFragment(Localized.ImportComplete, message, Localized.Close);
            alert.SetTargetFragment(this, 0);
            alert.Show(FragmentManager, "alert");
        }

        public void ImportProgress(int processedRecipes, int? totalRecipes)
		{
            // Progress can arrive from the import's worker thread, so the dialog is updated on the
            // main thread; a known total shows processed of total, a null total shows only the
            // processed count.
            Dispatcher.Main(() =>
            {
                if (totalRecipes != null)
                {
                    var incompleteMessage = string.Format(Localized.NumImportedAndTotal, processedRecipes, totalRecipes.Value);
                    ProgressDialog?.SetMessage(incompleteMessage);
                }
                else
                {
                    var complete = string.Format(Localized.NumImported, processedRecipes);
                    ProgressDialog?.SetMessage(complete);
                }
            });
		}

        public void ImportCancelled()
		{
            ProgressDialog?.Dismiss();

            var alert = new AlertFragment(Localized.ImportCancelled, null, Localized.Close);
            alert.SetTargetFragment(this, 0);
            alert.Show(FragmentManager, "alert");
        }

        public void ImportErrored(Exception e)
		{
            ProgressDialog?.Dismiss();
            // A recipe limit error opens the purchase dialog instead of an alert, so
            // AlertAcknowledged is not reached and the fragment stays open.
            if (e is RecipeLimitException)
            {
                var fragment = new PurchaseFragment(false, true);
                fragment.Show(FragmentManager, "purchase");
            }
            else
            {
                var alert = new AlertFragment(Localized.ImportFailed, e.Message, Localized.Close);
                alert.SetTargetFragment(this, 0);
                alert.Show(FragmentManager, "alert");
            }
		}

        /// <summary>
        /// Every result alert targets this fragment, so any acknowledgment closes it whatever
        /// button was pressed.
        /// </summary>
        public override void AlertAcknowledged(int requestCode, DialogButtonType button)
        {
            // Prevent the user from going back to the import fragment
            Dismiss();
        }

        /// <summary>
        /// Only the progress dialog registers this listener, on its negative button, so any click
        /// here means cancel.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            vm.Cancel();
        }

        void ShowProgressDialog()
        {
            ProgressDialog = new global::Android.App.ProgressDialog(Context);
            ProgressDialog.SetTitle(Localized.ImportingRecipes);
            ProgressDialog.SetMessage(string.Format("{0} recipes imported.", 0));
            // Indeterminate style with null number and percent formats hides numeric progress,
            // leaving the message to carry the count; not cancelable, so only the cancel button
            // ends it early.
            ProgressDialog.Indeterminate = true;
            ProgressDialog.SetCancelable(false);
            ProgressDialog.SetProgressStyle(global::Android.App.ProgressDialogStyle.Horizontal);

            ProgressDialog.SetProgressNumberFormat(null);
            ProgressDialog.SetProgressPercentFormat(null);
            // -2 is the platform value for the negative button.
            ProgressDialog.SetButton(-2, Localized.Cancel, this);

            ProgressDialog.Show();
        }
    }
}
