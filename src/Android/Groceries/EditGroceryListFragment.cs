/*
 * Dialog for creating a grocery list or renaming one. An "id" argument loads an existing list and
 * shows its name. Without arguments, saving creates a new list at the repository's next order
 * flag. Each save persists the list and sends EntityUpdated marked as Add or Update under the
 * GroceryList type.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Paprika.Android.Extensions;
using System;
using Paprika.Android.Base;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Android.Groceries
{
    public class EditGroceryListFragment : BaseEditFragment
    {
        private EditText nameText;
        private GroceryList list;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_new_list, null);

            nameText = view.FindViewById<EditText>(Resource.Id.input_name);

            if (Arguments != null)
            {
                long id = Arguments.GetLong("id");
                list = Repository.GroceryLists.FindById(id);
                // Arguments are expected to name an existing list, because its DisplayName is read
                // immediately.
                nameText.Text = list.DisplayName;
            }
            
            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.dialog_edit_list_title)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            if (string.IsNullOrEmpty(nameText.Text))
            {
                // The keyboard opens only for an empty field. Posting waits until the view is
                // attached.
                nameText.Post(new Action(() => { this.ShowSoftKeyboard(nameText); }));
            }
        }
        
        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var change = ChangeType.Update;
            var name = nameText.Text;

            if (list == null)
            {
                // A new list gets the next order flag, so it sorts after the existing lists.
                list = new GroceryList();
                list.OrderFlag = Repository.GroceryLists.NextOrderFlag();
                change = ChangeType.Add;
            }

            // Name is assigned only when the text differs from DisplayName, so saving the
            // displayed text unchanged keeps the stored Name.
            if (name != list.DisplayName)
            {
                list.Name = name;
            }

            Repository.GroceryLists.Save(list, true);
            Messenger.Shared.Send(new EntityUpdated(list, change), typeof(GroceryList));
        }
    }
}
