/*
 * Dialog for creating a grocery aisle or renaming an existing one. When Arguments are present, the
 * "id" entry loads an existing aisle and fills the name field. Otherwise, saving creates a new
 * aisle placed at the repository's next order flag. Each save writes the aisle and sends
 * EntityUpdated marked as Add or Update under the GroceryAisle type.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Paprika.Android.Extensions;
using Paprika.Android.Base;
using Paprika.Shared.Models;
using Paprika.Shared.Groceries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;

namespace Paprika.Android.Groceries
{
    public class EditGroceryAisleFragment : BaseEditFragment
    {
        private EditText NameText;
        private GroceryAisle Aisle;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_edit_grocery_aisle, null);

            NameText = view.FindViewById<EditText>(Resource.Id.input_name);

            if (Arguments != null)
            {
                long id = Arguments.GetLong("id");
                // Arguments are expected to name an existing aisle, because its DisplayName is
                // read immediately.
                Aisle = Repository.GroceryAisles.FindById(id);
                NameText.Text = Aisle.DisplayName;
            }
            
            return new AlertDialog.Builder(Activity)
                .SetTitle(Aisle != null ? Resource.String.dialog_edit_aisle_title : Resource.String.dialog_new_aisle_title)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            if (string.IsNullOrEmpty(NameText.Text))
            {
                // Posting defers showing the keyboard until the field is attached to the window.
                // It only happens when the field is empty, which is the case when creating a new
                // aisle.
                NameText.Post(new Action(() => { this.ShowSoftKeyboard(NameText); }));
            }
        }
        
        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var change = ChangeType.Update;
            var name = NameText.Text;

            // An empty name returns without saving anything, and the dialog still closes through
            // the positive button.
            if (name.Length == 0)
            {
                return;
            }

            if (Aisle == null)
            {
                Aisle = new GroceryAisle();
                Aisle.OrderFlag = Repository.GroceryAisles.NextOrderFlag();
                change = ChangeType.Add;
            }

            // Name is written only when the text differs from DisplayName, so confirming the
            // displayed text unchanged leaves Name as it was.
            if (name != Aisle.DisplayName)
            {
                Aisle.Name = name;
            }

            Repository.GroceryAisles.Save(Aisle, true);
            Messenger.Shared.Send(new EntityUpdated(Aisle, change), typeof(GroceryAisle));
        }
    }
}
