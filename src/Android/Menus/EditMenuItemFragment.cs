/*
 * Dialog that edits an existing menu item's note text, day and meal type, loading the item by the
 * "id" argument. Day choices come from the day count of the item's menu, and type choices from the
 * repository's meal types. Saving writes the item back, records the meal type's use and broadcasts
 * an update message.
 */
using Android.App;
using Android.OS;
using Paprika.Android.Base;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using System.Linq;
using Android.Widget;
using Android.Content;
using Paprika.Android.Extensions;
using Paprika.Shared.Messages;
using Paprika.Shared.Utils;
using System.Collections.Generic;

namespace Paprika.Android.Menus
{
    public class EditMenuItemFragment : BaseEditFragment
    {
        private EditText NoteText;
        private Spinner DaySpinner;
        private Spinner TypeSpinner;

        private MenuItem Item;

        private List<MealType> Types;

        /// <summary>
        /// An item without a recipe uid is a note; only notes show and save the name field.
        /// </summary>
        private bool IsNote { get { return Item.RecipeUid == null; } }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_edit_menu_item, null);

            NoteText = view.FindViewById<EditText>(Resource.Id.note);
            DaySpinner = view.FindViewById<Spinner>(Resource.Id.day);
            TypeSpinner = view.FindViewById<Spinner>(Resource.Id.type);

            var id = Arguments.GetLong("id");
            Item = Repository.MenuItems.FindById(id);

            NoteText.Text = Item.Name;
            NoteText.SetVisible(IsNote);

            Types = Repository.MealTypes.FetchMealTypes();
            TypeSpinner.Adapter = new SpinnerArrayAdapter<MealType>(Activity, Types, o => o.DisplayName);
            // FindIndex gives -1 when the item's type is not in the list.
            TypeSpinner.SetSelection(Types.FindIndex(o => o.Uid == Item.TypeUid));
            
            var menu = Repository.Menus.FindByUid(Item.MenuUid);
            // A 5-day menu offers days 1..5; an item on day 3 selects position 2.
            var daysValues = Enumerable.Range(1, (int)menu.Days).Select(o => (long)o).ToList();
            DaySpinner.Adapter = new ArrayAdapter<long>(Context, global::Android.Resource.Layout.SimpleSpinnerItem, daysValues);
            DaySpinner.SetSelection((int)Item.Day - 1);

            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.menu_item)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            // For recipe items the name is left unchanged.
            if (IsNote)
            {
                // Empty notes don't get saved
                if (NoteText.Text.Length == 0)
                {
                    // Returning here skips the whole save, including any day or type change.
                    return;
                }
                else
                {
                    Item.Name = NoteText.Text;
                }
            }

            // The spinner position indexes Types directly, since the adapter was built from the
            // same list.
            var type = Types[TypeSpinner.SelectedItemPosition];
            Item.TypeUid = type.Uid;
            // Position 2 becomes day 3.
            Item.Day = DaySpinner.SelectedItemPosition + 1;

            if (type != null)
            {
                Repository.MealTypes.UpdateLastUsed(type);
            }

            Repository.MenuItems.Save(Item, true);
            Messenger.Shared.Send(new EntityUpdated(Item, ChangeType.Update), typeof(MenuItem));
        }
    }
}
