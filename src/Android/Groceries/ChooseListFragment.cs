/*
 * Shows a dialog with a spinner of all grocery lists, preselected to the list whose Id was passed
 * in. Save hands the chosen list to the target fragment through Callback. Cancel does nothing more
 * than the dialog's own dismissal.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android.Base;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace Paprika.Android.Groceries
{
    public class ChooseListFragment : DialogFragment
    {
        public interface Callback
        {
            void ListChosen(GroceryList list);
        }

        private new Spinner ListSpinner;
        private System.Collections.Generic.List<GroceryList> Lists;

        public ChooseListFragment() { }

        public ChooseListFragment(GroceryList list)
        {
            var args = new Bundle();
            // The Id is kept in Arguments so that it survives recreation of the fragment.
            args.PutLong("id", list.Id);
            Arguments = args;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_choose_list, null);
            ListSpinner = view.FindViewById<Spinner>(Resource.Id.listSpinner);

            // GetLong gives 0 when the key is missing, for example after the empty constructor.
            var id = Arguments.GetLong("id");
            Lists = Repository.GroceryLists.FetchLists().ToList();
            ListSpinner.Adapter = new SpinnerArrayAdapter<GroceryList>(Activity, Lists, (o) => { return o.DisplayName; });
            // If no list has this Id, FindIndex returns -1.
            ListSpinner.SetSelection(Lists.FindIndex((o) => { return o.Id == id; }));

            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.list_picker_title)
                .SetView(view)
                .SetPositiveButton(Resource.String.ButtonSave, SaveClicked)
                .SetNegativeButton(Resource.String.ButtonCancel, CancelClicked)
                .Create();
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            // The spinner position indexes Lists because the spinner adapter was built over it.
            var list = Lists[ListSpinner.SelectedItemPosition];
            (TargetFragment as Callback)?.ListChosen(list);
        }

        /// <summary>
        /// The handler is empty because an AlertDialog button already dismisses the dialog.
        /// </summary>
        private void CancelClicked(object sender, DialogClickEventArgs e)
        {
        }
    }
}
