using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Photos
{
	/// <summary>
	/// Dialog that renames a photo. It expects "name" in Arguments and reports to a TargetFragment that implements
	/// IEditPhotoNameListener: the new name on save, null when cancelled.
	/// </summary>
	public class EditPhotoNameFragment : BaseEditFragment
	{
		public interface IEditPhotoNameListener
		{
			void PhotoNameEdited(string newName);
		}

		EditText nameText;

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_new_list, null);
			nameText = view.FindViewById<EditText>(Resource.Id.input_name);
			nameText.Text = Arguments?.GetString("name");

			return new AlertDialog.Builder(Activity)
				.SetTitle(Resource.String.Name)
				.SetView(view)
				.SetPositiveButton(Resource.String.save, (s, e) => (TargetFragment as IEditPhotoNameListener)?.PhotoNameEdited(nameText.Text))
				.SetNegativeButton(Resource.String.cancel, (s, e) => (TargetFragment as IEditPhotoNameListener)?.PhotoNameEdited(null))
				.Create();
		}
	}
}
