/*
 * Dialog that creates a menu or edits one's name, notes and day count. When Arguments is present,
 * the menu with its "id" is loaded and its values fill the form; otherwise SaveClicked creates a
 * new menu with the next order flag. Saving writes the menu and broadcasts an update or an add
 * message.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using System.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Android.Text;
using Paprika.Shared.Models;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;
using Android.Views;

namespace Paprika.Android.Menus
{
    public class EditMenuFragment : BaseEditFragment
    {
        private EditText nameText;
        private EditText descriptionText;
        private Spinner daysSpinner;

        private Paprika.Shared.Models.Menu menu;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_edit_menu, null);

            nameText = view.FindViewById<EditText>(Resource.Id.name);
            descriptionText = view.FindViewById<EditText>(Resource.Id.description);
            daysSpinner = view.FindViewById<Spinner>(Resource.Id.days);

            // The spinner offers 1 to 99 days, so position = days - 1.
            var values = Enumerable.Range(1, 99).Select(o => (long)o).ToList();
            var spinnerAdapter = new ArrayAdapter<long>(Context, global::Android.Resource.Layout.SimpleSpinnerItem, values);
            daysSpinner.Adapter = spinnerAdapter;

            if (Arguments != null)
            {
                var id = Arguments.GetLong("id");
                menu = Repository.Menus.FindById(id);

                nameText.Text = menu.Name;
                descriptionText.Text = menu.Notes;
                // A 7-day menu selects position 6.
                daysSpinner.SetSelection((int)menu.Days - 1);
            }

            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.menu)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Using post as these elements maybe aren't visible immediately
            if (string.IsNullOrEmpty(nameText.Text))
            {
                nameText.Post(() => this.ShowSoftKeyboard(nameText));
            }
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var changeType = ChangeType.Update;

            // A null menu means no id was given, so a new menu is created and the message is
            // marked as an add.
            if (menu == null)
            {
                menu = new Paprika.Shared.Models.Menu
                {
                    OrderFlag = Repository.Menus.NextOrderFlag()
                };

                changeType = ChangeType.Add;
            }

            menu.Name = nameText.Text;
            menu.Notes = descriptionText.Text;
            // Position 6 becomes 7 days.
            menu.Days = daysSpinner.SelectedItemPosition + 1;
            
            Repository.Menus.Save(menu, true);
            Messenger.Shared.Send(new EntityUpdated(menu, changeType), typeof(Paprika.Shared.Models.Menu));
        }
    }
}
