/*
 * Dialog that edits a pantry item's ingredient, quantity, in-stock flag, purchase and expiration
 * dates, and aisle. OnCreateDialog inflates the layout and calls OnViewCreated itself to bind the
 * fields, load the item by its "id" argument and fill them. Each date field opens a
 * DatePickerFragment targeted at this fragment with a request code, and DateSelected uses that
 * code to decide which date to set. Dates survive recreation as POSIX strings in saved state.
 * SaveClicked writes the form back, broadcasts an update and, when an aisle is chosen, records the
 * ingredient's aisle on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Groceries;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Android.Content.Res;
using Paprika.Android.Extensions;

namespace Paprika.Android.Pantry
{
    public class EditPantryItemFragment : BaseEditFragment, DatePickerFragment.Callback
    {
        private EditText IngredientText;
        private EditText QuantityText;
        private CheckBox InStockCheckbox;
        private EditText BoughtButton;
        private EditText ExpiresButton;
        private Spinner AisleSpinner;

        private PantryItem Item;

        private List<GroceryAisle> Aisles;

        /// <summary>
        /// A null date is shown as Localized.Never and saved as no date.
        /// </summary>
        private DateTime? PurchaseDate;
        private DateTime? ExpirationDate;

        /// <summary>
        /// Request codes given to the pickers and returned to DateSelected to tell the two dates
        /// apart.
        /// </summary>
        private const int CHOOSE_PURCHASE_DATE = 1;
        private const int CHOOSE_EXPIRATION_DATE = 2;

        public EditPantryItemFragment()
        {
        }

        /// <summary>
        /// Only the item's id goes into Arguments; the item is reloaded from the repository in
        /// OnViewCreated.
        /// </summary>
        public EditPantryItemFragment(PantryItem item)
        {
            var args = new Bundle();
            args.PutLong("id", item.Id);

            Arguments = args;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            IngredientText = view.FindViewById<EditText>(Resource.Id.text);
            QuantityText = view.FindViewById<EditText>(Resource.Id.quantity);
            InStockCheckbox = view.FindViewById<CheckBox>(Resource.Id.in_stock);
            BoughtButton = view.FindViewById<EditText>(Resource.Id.bought);
            ExpiresButton = view.FindViewById<EditText>(Resource.Id.expires);
            AisleSpinner = view.FindViewById<Spinner>(Resource.Id.aisle);

            // The handlers are attached each time OnViewCreated runs with a view.
            BoughtButton.Click += BoughtClicked;
            ExpiresButton.Click += ExpiresClicked;

            var id = Arguments.GetLong("id");
            Item = Repository.PantryItems.FindById(id);

            IngredientText.Text = Item.Ingredient;
            QuantityText.Text = Item.Quantity;
            InStockCheckbox.Checked = Item.InStock;

            // After recreation, dates come only from saved state. OnSaveInstanceState writes only
            // non-null dates, so a missing key means the date was null.
            if (savedInstanceState != null)
            {
                if (savedInstanceState.ContainsKey("purchase_date"))
                {
                    PurchaseDate = Date.FromPosix(savedInstanceState.GetString("purchase_date"));
                }

                if (savedInstanceState.ContainsKey("expiration_date"))
                {
                    ExpirationDate = Date.FromPosix(savedInstanceState.GetString("expiration_date"));
                }
            }
            else
            {
                ExpirationDate = Item.ExpirationDate;
                PurchaseDate = Item.PurchaseDate;
            }

            UpdateButtons();

            Aisles = Repository.GroceryAisles.FetchAisles().ToList();
            AisleSpinner.Adapter = new SpinnerArrayAdapter<GroceryAisle>(Activity, Aisles, o => o.DisplayName);
            // FindIndex gives -1 when the item's aisle is not in the list.
            AisleSpinner.SetSelection(Aisles.FindIndex(o => o.Uid == Item.AisleUid));
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_edit_pantry_item, null);
            // OnViewCreated is called directly with the inflated view; the binding and loading
            // happen there.
            OnViewCreated(view, savedInstanceState);

            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.pantry_item)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (PurchaseDate.HasValue)
            {
                outState.PutString("purchase_date", Date.ToPosix(PurchaseDate.Value));
            }

            if (ExpirationDate.HasValue)
            {
                outState.PutString("expiration_date", Date.ToPosix(ExpirationDate.Value));
            }
        }

        private void ExpiresClicked(object sender, EventArgs e)
        {
            var args = new Bundle();
            // The current expiration date, possibly null, is passed to the picker as its starting
            // value.
            args.PutString("date", Date.ToPosix(ExpirationDate));

            var picker = new DatePickerFragment { Arguments = args };
            picker.SetTargetFragment(this, CHOOSE_EXPIRATION_DATE);
            // Each picker gets its own tag in the fragment manager.
            picker.Show(FragmentManager, "choose_expiration_date");
        }

        private void BoughtClicked(object sender, EventArgs e)
        {
            var args = new Bundle();
            args.PutString("date", Date.ToPosix(PurchaseDate));

            var picker = new DatePickerFragment { Arguments = args };
            picker.SetTargetFragment(this, CHOOSE_PURCHASE_DATE);
            picker.Show(FragmentManager, "choose_purchase_date");
        }

        /// <summary>
        /// Called back by the picker; a request code other than the two constants is ignored.
        /// </summary>
        public void DateSelected(DateTime date, int requestCode)
        {
            if (requestCode == CHOOSE_PURCHASE_DATE)
            {
                PurchaseDate = date;
                BoughtButton.Text = date.ToShortDateString();
            }
            else if (requestCode == CHOOSE_EXPIRATION_DATE)
            {
                ExpirationDate = date;
                ExpiresButton.Text = date.ToShortDateString();
            }
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var selectedPosition = AisleSpinner.SelectedItemPosition;
            // A negative position means no selection, which leaves aisle null and the item's aisle
            // unchanged.
            var aisle = selectedPosition >= 0 ? Aisles[selectedPosition] : null;

            Item.Quantity = QuantityText.Text;
            Item.Ingredient = IngredientText.Text;
            Item.InStock = InStockCheckbox.Checked;
            Item.ExpirationDate = ExpirationDate;
            // HasExpiration follows whether an expiration date is set.
            Item.HasExpiration = ExpirationDate.HasValue;
            Item.PurchaseDate = PurchaseDate;
            if (aisle != null)
            {
                Item.AisleUid = aisle.Uid;
                Item.AisleName = aisle.Name;
            }

            Repository.PantryItems.Save(Item, true);
            Messenger.Shared.Send(new EntityUpdated(Item, ChangeType.Update), typeof(PantryItem));

            if (aisle != null)
            {
                // The task is not awaited, so the dialog's save returns without waiting for the
                // ingredient's aisle to be stored.
                Task.Run(() => GroceryManager.Shared.SaveIngredient(Item.Ingredient, aisle));
            }
        }

        private void UpdateButtons()
        {
            // Null dates show the localized "never" text.
            BoughtButton.Text = PurchaseDate?.ToShortDateString() ?? Localized.Never;
            ExpiresButton.Text = ExpirationDate?.ToShortDateString() ?? Localized.Never;
        }
    }
}
