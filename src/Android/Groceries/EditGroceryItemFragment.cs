/*
 * Dialog for editing one consolidated grocery row, which may stand for several stored GroceryItem
 * records. The item constructor packs the row's fields and member ids into Arguments.
 * OnCreateDialog inflates the layout and calls OnViewCreated itself, which reads those arguments
 * back, reloads each item from the repository, and fills the text fields and the aisle and list
 * spinners. Saving sends the new values together with the original argument values to
 * GroceryManager.UpdateItem, then records the ingredient's aisle on a background task.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Models;
using Paprika.Shared.Groceries;
using Paprika.Shared.Database.Repositories;
using System.Linq;
using System.Collections.Generic;
using Paprika.Shared.Ingredients;
using System.Threading.Tasks;

namespace Paprika.Android.Groceries
{
    public class EditGroceryItemFragment : BaseEditFragment
    {
        private EditText IngredientText;
        private EditText QuantityText;
        private EditText InstructionText;
        private Spinner AisleSpinner;
        private Spinner ListSpinner;

        private string Quantity;
        private string Instruction;
        private string Ingredient;
        private string AisleUid;
        private string ListUid;
        
        private List<GroceryItem> Items;
        private List<GroceryAisle> Aisles;
        private List<GroceryList> Lists;
        
        /// <summary>
        /// Android recreates fragments through a public parameterless constructor, and the state
        /// then comes back from the saved Arguments bundle.
        /// </summary>
        public EditGroceryItemFragment()
        {
        }
        
        public EditGroceryItemFragment(ConsolidatedItem<GroceryItem> item)
        {
            // Collects the ids of every record merged into this row so that all of them can be
            // updated together.
            var ids = item.Items.Select(o => o.Id).ToArray();
            
            var bundle = new Bundle();
            bundle.PutString("quantity", item.Quantity);
            bundle.PutString("ingredient", item.Ingredient);
            bundle.PutString("instruction", item.Instruction);
            bundle.PutString("aisle_uid", item.AisleUid);
            bundle.PutString("list_uid", item.ListUid);
            // The keys used here are the ones OnViewCreated reads and the ones used for the old
            // values in SaveClicked.
            bundle.PutLongArray("grocery_item_ids", ids);
            Arguments = bundle;
        }
        
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            IngredientText = view.FindViewById<EditText>(Resource.Id.text_ingredient);
            QuantityText = view.FindViewById<EditText>(Resource.Id.text_quantity);
            InstructionText = view.FindViewById<EditText>(Resource.Id.text_instruction);
            AisleSpinner = view.FindViewById<Spinner>(Resource.Id.spinner_aisle);
            ListSpinner = view.FindViewById<Spinner>(Resource.Id.spinner_list);

            Quantity = Arguments.GetString("quantity");
            Ingredient = Arguments.GetString("ingredient");
            Instruction = Arguments.GetString("instruction");
            AisleUid = Arguments.GetString("aisle_uid");
            ListUid = Arguments.GetString("list_uid");
            Items = new List<GroceryItem>();

            // Each id is looked up again, so the edit applies to the stored records rather than to
            // the objects passed into the constructor.
            var ids = Arguments.GetLongArray("grocery_item_ids");
            
            foreach (long id in ids)
            {
                var item = Repository.GroceryItems.FindById(id);
                Items.Add(item);
            }

            // Fill in data

            IngredientText.Text = Ingredient;
            QuantityText.Text = Quantity;
            InstructionText.Text = Instruction;

            // Set up aisle spinner

            Aisles = Repository.GroceryAisles.FetchAisles().ToList();

            AisleSpinner.Adapter = new SpinnerArrayAdapter<GroceryAisle>(Activity, Aisles, o => o.DisplayName);

            // Selects the row's current aisle. FindIndex gives -1 when AisleUid matches no aisle.
            AisleSpinner.SetSelection(Aisles.FindIndex(o => o.Uid == AisleUid));

            // Set up list spinner

            Lists = Repository.GroceryLists.FetchLists().ToList();

            ListSpinner.Adapter = new SpinnerArrayAdapter<GroceryList>(Activity, Lists, o => o.DisplayName);

            // Selects the row's current list, found the same way by uid.
            ListSpinner.SetSelection(Lists.FindIndex(o => o.Uid == ListUid));
        }
        
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_edit_grocery_item, null);
            // The dialog builds its own view here instead of returning one from OnCreateView, so
            // OnViewCreated is called directly to populate it.
            OnViewCreated(view, savedInstanceState);
            
            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.dialog_new_grocery_title)
                .SetView(view)
                .SetPositiveButton(Resource.String.save, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        private void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var ingredient = IngredientText.Text;
            var instruction = InstructionText.Text;
            var quantity = QuantityText.Text;
            // Spinner positions index Aisles and Lists directly, because each spinner adapter was
            // built from that same list in the same order.
            var aisle = Aisles[AisleSpinner.SelectedItemPosition];
            var list = Lists[ListSpinner.SelectedItemPosition];

            // The old values come from the arguments captured when the dialog opened, not from the
            // edited fields. This lets UpdateItem compare the before and after values.
            var oldValues = new Dictionary<string, string>()
            {
                { "quantity", Quantity },
                { "instruction", Instruction },
                { "ingredient", Ingredient },
                { "aisle_uid", AisleUid },
                { "list_uid", ListUid },
            };

            GroceryManager.Shared.UpdateItem(Items, ingredient, instruction, quantity, aisle, list, oldValues);
                            
            // Save this ingredient to the set of known so we have its aisle in the future
            Task.Run(() => { GroceryManager.Shared.SaveIngredient(ingredient, aisle); });
        }
    }
}
