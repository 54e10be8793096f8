using Android.Content;

namespace Paprika.Android.Base
{
	/// <summary>
	/// Base of the small edit dialogs built in OnCreateDialog; the dialog keeps its own size.
	/// </summary>
	public class BaseEditFragment : BaseFragment
	{
		public BaseEditFragment()
		{
			DialogMode = DialogMode.WrapContent;
		}

		protected void CancelClicked(object sender, DialogClickEventArgs e)
		{
			Dismiss();
		}
	}
}
