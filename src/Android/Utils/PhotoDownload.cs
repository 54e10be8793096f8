/*
 * Before continuing with a recipe action, offers to download the recipes' photos that are not
 * stored locally yet. CheckDownloadedPhotos either calls the proceed action at once or shows a
 * prompt; choosing download starts every fetch, shows a progress dialog and listens for photo
 * update messages. PhotoUpdatedHandler counts finished and failed photos and, once all are done,
 * shows a summary whose confirm button runs the proceed action. All state lives in static fields,
 * so only one download run can be tracked at a time, and ClearReferencesAndDismiss ends the run by
 * unsubscribing and dropping the references.
 */
using Android.App;
using Android.Content;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Paprika.Android.Utils
{
    public class PhotoDownload
    {
        /// <summary>
        /// Photos still pending; the handler removes each one as its download finishes, fails or is
        /// canceled.
        /// </summary>
        private static List<RecipePhoto> photosToDownload;
        private static int numDownloaded = 0;
        private static int numErrored = 0;
        private static int totalPhotos = 0;
        private static ProgressDialog dialog;
        private static Action handler;
        private static string errorMessage;
        private static Activity context;

        /// <summary>
        /// When nothing is missing the proceed action runs at once with no dialog.
        /// </summary>
        public static void CheckDownloadedPhotos(List<Recipe> recipes, Action proceedHandler, Activity activity)
        {
            photosToDownload = Repository.RecipePhotos.FetchNonDownloadedPhotosForRecipes(recipes).ToList();
            if (photosToDownload.Count() > 0)
            {
                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle(Resource.String.cloud_photos_title)
                    .SetMessage(Resource.String.cloud_photos_message);
                // Continuing skips the downloads and proceeds with whatever photos exist.
                builder.SetPositiveButton(Resource.String.continue_anyway, delegate { proceedHandler(); });
                builder.SetNeutralButton(Resource.String.download_photos_now, delegate
                {
                    // Uses the static list so the update handler and cancel logic work on the same
                    // pending list.
                    DownloadPhotos(photosToDownload, proceedHandler, activity);
                });
                builder.Create().Show();
            }
            else
            {
                proceedHandler();
            }
        }

        private static void DownloadPhotos(List<RecipePhoto> photos, Action proceedHandler, Activity activity)
        {
            // Downloads need a logged-in sync account; otherwise a notice is shown and the proceed
            // action is not run.
            if (!SyncManager.Shared.IsLoggedIn)
            {
                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle(Resource.String.alert_login_title)
                    .SetMessage(Resource.String.alert_login_message);
                builder.SetPositiveButton(Resource.String.ok, (IDialogInterfaceOnClickListener)null);
                builder.Create().Show();
                return;
            }

            // Resets the run state so counts from an earlier run do not carry over.
            context = activity;
            handler = proceedHandler;
            totalPhotos = photos.Count();
            numErrored = 0;
            numDownloaded = 0;
            errorMessage = null;
            var indeterminate = false;
            var cancellable = true;
            dialog = ProgressDialog.Show(activity, Localized.Downloading, string.Format(Localized.DownloadingPhotosFmt, 0, totalPhotos), indeterminate, cancellable);
            dialog.Progress = 0;
            // Canceling cancels each still-pending photo and tears the run down without calling
            // the proceed action.
            dialog.CancelEvent += delegate
            {
                photosToDownload.ForEach(p => PhotoManager.Shared.CancelPhotoDownload(p));
                ClearReferencesAndDismiss();
            };

            // Subscribing before the downloads start lets updates raised while starting them reach
            // the handler.
            Messenger.Shared.Subscribe<PhotoUpdated>(PhotoUpdatedHandler);
            photosToDownload.ForEach(p => PhotoManager.Shared.DownloadPhotoIfNeeded(p, true));
        }

        private static void ClearReferencesAndDismiss()
        {
            // Unsubscribing stops later photo updates from reaching a handler whose list is now
            // null.
            Messenger.Shared.Unsubscribe<PhotoUpdated>(PhotoUpdatedHandler);
            photosToDownload = null;
            handler = null;
            context = null;
            dialog?.Dismiss();
            dialog = null;
        }

        private static void PhotoUpdatedHandler(PhotoUpdated e)
        {
            // Updates for photos outside this run are ignored.
            var photo = photosToDownload.Find(p => p.Uid == e.Photo.Uid);
            if (photo == null) { return; }

            // Other change types leave the counts unchanged but still refresh the dialog below.
            switch (e.Type)
            {
                case DownloadChangeType.Finished:
                    numDownloaded += 1;
                    photosToDownload.Remove(photo);
                    break;
                case DownloadChangeType.Errored:
                case DownloadChangeType.Canceled:
                    numErrored += 1;
                    photosToDownload.Remove(photo);
                    // Only the first error text is kept for the summary.
                    if (errorMessage == null) { errorMessage = e.ErrorMessage; }
                    break;
            }

            var completed = numDownloaded + numErrored;
            // Integer division keeps progress at 0 until every photo is done: with 4 photos, 3
            // completed gives 0 and 4 completed gives 1.
            var progress = completed / totalPhotos;

            dialog.Progress = progress;
            dialog.SetMessage(string.Format(Localized.DownloadingPhotosFmt, completed, totalPhotos));

            // Reached once all photos have finished or failed, so the summary appears exactly when
            // the pending list is empty.
            if (progress == 1)
            {
                var builder = new AlertDialog.Builder(context);
                // Any failure puts the failure count in the title; otherwise it reports how many
                // of the total were downloaded.
                var title = numErrored > 0 ? string.Format(Localized.ErroredPhotosFmt, numErrored) : string.Format(Localized.DownloadedPhotosFmt, completed, totalPhotos);
                builder.SetTitle(title);
                var message = errorMessage ?? "";
                builder.SetMessage(message);
                builder.SetPositiveButton(Resource.String.continue_anyway, delegate
                {
                    // The proceed action runs before the references are cleared, since clearing
                    // sets the handler to null.
                    handler();
                    ClearReferencesAndDismiss();
                });
                builder.SetNegativeButton(Resource.String.no, delegate
                {
                    ClearReferencesAndDismiss();
                });
                builder.Create().Show();
            }
        }
    }
}
