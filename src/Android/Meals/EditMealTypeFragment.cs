/*
 * Dialog that creates or edits a meal type's name and color. With an "id" argument it loads that
 * type; without one, Type stays null until Save creates a new type with the next order flag. Save
 * writes the type to the repository and broadcasts an EntityUpdated message, Add for a new type
 * and Update otherwise.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Utils;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AlertDialog = Android.App.AlertDialog;

namespace Paprika.Android.Meals
{
    public class EditMealTypeFragment : BaseEditFragment
    {
        private EditText NameText;
        private Spinner ColorSpinner;

        private MealType Type;
        /// <summary>
        /// Spinner positions index this list, so the adapter and SaveClicked must use the same
        /// instance.
        /// </summary>
        private List<MealTypeColor> Colors = MealType.Colors;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_meal_type, null);

            NameText = view.FindViewById<EditText>(Resource.Id.name);
            ColorSpinner = view.FindViewById<Spinner>(Resource.Id.color);

            // No arguments means a new type, leaving Type null and the name empty.
            if (Arguments != null) {
                var id = Arguments.GetLong("id");
                Type = Repository.MealTypes.FindById(id);

                NameText.Text = Type.DisplayName;
            }

            ColorSpinner.Adapter = new ColorArrayAdapter(Activity, Colors);
            // For a new type the stored color is null and is passed to Colors.Compare as is.
            ColorSpinner.SetSelection(Colors.FindIndex(o => Utils.Colors.Compare(o.Hex, Type?.Color)));

            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.add_meal_type)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        /// <summary>
        /// An empty name field, as in a new type, brings up the keyboard.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (string.IsNullOrEmpty(NameText.Text))
            {
                // Posting defers the keyboard request until the field's queued view work has run.
                NameText.Post(() => {
                    this.ShowSoftKeyboard(NameText);
                });
            }
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var changeType = ChangeType.Update;

            var name = NameText.Text;
            // An empty name stops the save, so no type is created or changed.
            if (name.Length == 0)
            {
                return;
            }

            // A new type gets its order flag at save time, and the broadcast is marked as an Add.
            if (Type == null) {
                Type = new MealType();
                Type.OrderFlag = Repository.MealTypes.NextOrderFlag();
                changeType = ChangeType.Add;
            }

            // Name is written only when the text differs from DisplayName, so leaving the shown
            // name untouched keeps Name as stored.
            if (name != Type.DisplayName)
            {
                Type.Name = name;
            }

            // The color comes from the same Colors list the spinner shows, by selected position.
            Type.Color = Colors[ColorSpinner.SelectedItemPosition].Hex;

            Repository.MealTypes.Save(Type, true);

            // Listeners subscribed with typeof(MealType) are told whether the type was added or
            // updated.
            var message = new EntityUpdated(Type, changeType, true);
            Messenger.Shared.Send(message, typeof(MealType));
        }
    }
}
