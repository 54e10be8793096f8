using Android.App;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Photos
{
	/// <summary>
	/// Tells why a photo could not be downloaded and offers to try again.
	/// </summary>
	public static class PhotoErrorDialog
	{
		public static void Show(Activity activity, RecipePhoto photo)
		{
			new AlertDialog.Builder(activity)
				.SetTitle(Localized.PhotoError)
				.SetMessage(photo.DownloadErrorMessage)
				.SetPositiveButton(Localized.Retry, (s, e) => PhotoManager.Shared.DownloadPhotoIfNeeded(photo, true))
				.SetNegativeButton(Localized.Cancel, (s, e) => { })
				.Show();
		}
	}
}
