/*
 * Dialog for editing one saved meal: its note text when it has no recipe, its date and its meal
 * type. The meal is loaded by the "id" argument each time the dialog is built. The chosen date is
 * kept across recreation through saved state, and a DatePickerFragment sends picked dates back via
 * DateSelected. Save writes the fields to the repository and then broadcasts an EntityUpdated
 * message so meal lists can refresh.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Meals;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AlertDialog = Android.App.AlertDialog;

namespace Paprika.Android.Meals
{
    /// <summary>
    /// Implements DatePickerFragment.Callback so the date picker it opens can hand the chosen date
    /// back.
    /// </summary>
    public class EditMealFragment : BaseEditFragment, DatePickerFragment.Callback
    {
        private EditText NoteText;
        private EditText DateButton;
        private Spinner TypeSpinner;

        /// <summary>
        /// Loaded in OnCreateDialog from the "id" argument; SaveClicked changes and saves this same
        /// object.
        /// </summary>
        private Meal Meal;
        /// <summary>
        /// Kept apart from Meal.Date so an unsaved choice lives through recreation and only reaches
        /// the meal on save.
        /// </summary>
        private DateTime Date;

        private List<MealType> Types;

        /// <summary>
        /// A meal with no linked recipe counts as a note, whose name can be edited.
        /// </summary>
        private bool IsNote
        {
            get
            {
                return Meal.RecipeUid == null;
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_meal, null);

            NoteText = view.FindViewById<EditText>(Resource.Id.note);

            TypeSpinner = view.FindViewById<Spinner>(Resource.Id.menu_item_type);

            DateButton = view.FindViewById<EditText>(Resource.Id.date);
            DateButton.Click += DateClicked;


            // The caller must set an "id" argument (BaseMealFragment.ItemEdited does); a missing
            // meal would make the next lines throw.
            var id = Arguments.GetLong("id");
            Meal = Repository.Meals.FindById(id);

            NoteText.Text = Meal.Name;
            // The name field is shown only for notes; a recipe meal's name cannot be edited here.
            NoteText.SetVisible(IsNote);

            // On recreation the saved date wins over the stored one so a picked but unsaved date
            // is not lost; either way an unreadable or absent date falls back to today.
            if (savedInstanceState != null) {
                Date = Shared.Utils.Date.FromPosix(savedInstanceState.GetString("date")) ?? DateTime.Today;
            } else {
                Date = Meal.Date ?? DateTime.Today;
            }

            DateButton.Text = Date.ToShortDateString();

            Types = Repository.MealTypes.FetchMealTypes();

            // The spinner shows DisplayName, while positions line up with Types so SaveClicked can
            // index Types by the selected position.
            TypeSpinner.Adapter = new SpinnerArrayAdapter<MealType>(Activity, Types, (o) => o.DisplayName);
            // Preselects the meal's current type by matching Uid.
            TypeSpinner.SetSelection(Types.FindIndex(o => o.Uid == Meal.TypeUid));


            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.edit_meal)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stored as a posix string under "date", the same key and format read back in
            // OnCreateDialog.
            outState.PutString("date", Shared.Utils.Date.ToPosix(Date));
        }

        private void DateClicked(object sender, EventArgs e)
        {
            var args = new Bundle();
            // The current date is passed under the "date" key so the picker opens on it.
            args.PutString("date", Shared.Utils.Date.ToPosix(Date));

            var datePicker = new DatePickerFragment();
            datePicker.Arguments = args;
            // Makes this fragment the picker's target so the picker can call DateSelected on it.
            datePicker.SetTargetFragment(this, 0);
            datePicker.Show(FragmentManager, "choose_date");
        }


        /// <summary>
        /// Updates only the pending date and its label; nothing is saved until Save is pressed.
        /// </summary>
        public void DateSelected(DateTime date, int requestCode)
        {
            Date = date;
            DateButton.Text = date.ToShortDateString();
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            if (IsNote) {
                // A note left empty stops the save, and no fields are changed.
                if (NoteText.Text.Length == 0)
                {
                    return;
                }

                Meal.Name = NoteText.Text;
            }

            // Relies on spinner positions matching Types, which were set up together in
            // OnCreateDialog.
            var type = Types[TypeSpinner.SelectedItemPosition];

            Meal.Date = Date;
            Meal.TypeUid = type.Uid;
            // Stores the type's original type from MealManager next to its Uid.
            Meal.OriginalType = MealManager.Shared.GetOriginalType(type);

            // The type's last-used record is updated before the meal itself is saved.
            Repository.MealTypes.UpdateLastUsed(type);
            Repository.Meals.Save(Meal, true);

            // Listeners subscribed with typeof(Meal) receive this update after the save.
            var message = new EntityUpdated(Meal, ChangeType.Update, true);
            Messenger.Shared.Send(message, typeof(Meal));
        }
    }
}
