/*
 * Shows one gallery photo in one of four states: a download spinner, an error placeholder with a
 * message, a not-downloaded placeholder, or the image file in a zoomable view. The state comes
 * from arguments that the gallery adapter writes when it creates the page. UpdatePhoto turns that
 * state into view visibilities.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.IO;
using Paprika.Android.Views;
using Paprika.Shared.Managers;
using View = Android.Views.View;
using Uri = Android.Net.Uri;
using Paprika.Shared.Utils;

namespace Paprika.Android.Photos
{
	public class PhotoPageFragment : Fragment
	{
		private Zoomage imageView;
		private ImageView placeholderView;
		private ProgressBar progressBar;
        private TextView errorText;
        /// <summary>
        /// These fields are filled from Arguments in OnViewCreated and then read by UpdatePhoto.
        /// </summary>
        public bool IsDownloading;
        public bool IsDownloaded;
        public bool IsDownloadErrored;
        public string DownloadErrorMessage;
        public string PhotoFilePath;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_photo_page, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            IsDownloaded = Arguments.GetBoolean("is_downloaded");
            IsDownloading = Arguments.GetBoolean("is_downloading");
            IsDownloadErrored = Arguments.GetBoolean("is_download_errored");
            DownloadErrorMessage = Arguments.GetString("download_error_message");
            // A photo marked downloaded but with no file path is shown as an error with a
            // file-not-found message.
            if (IsDownloaded)
            {
                PhotoFilePath = Arguments.GetString("photo_file_path");
                if (PhotoFilePath == null)
                {
                    IsDownloadErrored = true;
                    DownloadErrorMessage = Localized.FileNotFound;
                }
            }

			imageView = view.FindViewById<Zoomage>(Resource.Id.imageView);
			placeholderView = view.FindViewById<ImageView>(Resource.Id.placeholderView);
			progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            errorText = view.FindViewById<TextView>(Resource.Id.errorText);

			UpdatePhoto();
		}

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the image from the zoomable view before disposing of the view.
            imageView.SetImageDrawable(null);
            imageView.Dispose();
        }

        public void UpdatePhoto()
        {
            // The error text is hidden first, and only the errored branch shows it again.
            errorText.Visibility = ViewStates.Gone;

            // The order of the branches sets the precedence: downloading, then errored, then not
            // downloaded. For example, a photo that is both downloading and errored shows the
            // spinner.
            if (IsDownloading)
            {
                progressBar.Visibility = ViewStates.Visible;
                imageView.Visibility = ViewStates.Invisible;
                placeholderView.Visibility = ViewStates.Gone;
            }
            else if (IsDownloadErrored)
            {
                // Invisible keeps the image view's layout space while the placeholder shows over
                // it.
                imageView.Visibility = ViewStates.Invisible;
                placeholderView.Visibility = ViewStates.Visible;
                progressBar.Visibility = ViewStates.Gone;
                placeholderView.SetImageDrawable(this.Context.GetDrawable(Resource.Drawable.photo_error_large_inactive));
                errorText.Visibility = ViewStates.Visible;
                errorText.Text = DownloadErrorMessage;
            }
            else if (!IsDownloaded)
            {
                // A photo with no download state yet shows the plain placeholder.
                imageView.Visibility = ViewStates.Invisible;
                placeholderView.Visibility = ViewStates.Visible;
                progressBar.Visibility = ViewStates.Gone;
                placeholderView.SetImageDrawable(this.Context.GetDrawable(Resource.Drawable.photo_placeholder_large));
            }
            else if (IsDownloaded)
            {
                // PhotoFilePath is non-null here, because a downloaded photo without a path was
                // turned into an error case in OnViewCreated.
                placeholderView.Visibility = ViewStates.Gone;
                imageView.Visibility = ViewStates.Visible;
                progressBar.Visibility = ViewStates.Gone;
                
                var uri = Uri.FromFile(new File(PhotoFilePath));
                imageView.SetImageURI(uri);
            }
        }

	}
}
