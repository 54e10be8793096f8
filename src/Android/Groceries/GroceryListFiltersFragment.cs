/*
 * Shows the current purchased filter and recipe filter as two tappable fields. Tapping either
 * field dismisses the dialog and tells the target fragment which filter to change, so the new
 * value is chosen elsewhere. The enum values travel through Arguments as ints.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Shared.Database.Queries;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace Paprika.Android.Groceries
{
    public class GroceryListFiltersFragment : DialogFragment
    { 
        public interface Callback
        {
            void PurchasedClicked();
            void RecipeClicked();
        }

        /// <summary>
        /// These EditText fields act as buttons through their Click handlers, and only show the
        /// current value.
        /// </summary>
        private new EditText PurchasedButton;
        private new EditText RecipeButton;

        public GroceryListFiltersFragment() { }

        public GroceryListFiltersFragment(GroceryListPurchasedFilter purchased, GroceryListRecipeFilter recipe, string recipeName)
        {
            var args = new Bundle();
            // The enums are stored as ints and cast back when OnCreateDialog reads them.
            args.PutInt("purchased", (int)purchased);
            args.PutInt("recipe", (int)recipe);
            // The name is stored only when one is given, so a missing name reads back as null.
            if (recipeName != null)
            {
                args.PutString("recipe_name", recipeName);
            }
            Arguments = args;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_grocery_list_filters, null);

            PurchasedButton = view.FindViewById<EditText>(Resource.Id.purchasedButton);
            RecipeButton = view.FindViewById<EditText>(Resource.Id.recipeButton);
            PurchasedButton.Click += PurchasedClicked;
            RecipeButton.Click += RecipeClicked;

            // The empty constructor leaves Arguments null, and then the fields keep the text from
            // the layout.
            if (Arguments != null)
            {
                var purchasedValue = (GroceryListPurchasedFilter)Arguments.GetInt("purchased");
                PurchasedButton.Text = GroceryListPurchasedFilters.GetTitle(purchasedValue);

                var recipeValue = (GroceryListRecipeFilter)Arguments.GetInt("recipe");
                // The Recipe value stands for one specific recipe, so the field shows that
                // recipe's name instead of a generic title.
                if (recipeValue != GroceryListRecipeFilter.Recipe)
                {
                    RecipeButton.Text = GroceryListRecipeFilters.GetTitle(recipeValue);
                }
                else
                {
                    var recipeName = Arguments.GetString("recipe_name");
                    RecipeButton.Text = recipeName;
                }
            }

            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.filter_list_filters_title)
                .SetView(view).Create();
        }

        private void RecipeClicked(object sender, System.EventArgs e)
        {
            // The dialog dismisses first, then the target fragment is told which filter to change.
            Dismiss();
            (TargetFragment as Callback)?.RecipeClicked();
        }

        private void PurchasedClicked(object sender, System.EventArgs e)
        {
            Dismiss();
            (TargetFragment as Callback)?.PurchasedClicked();
        }
    }
}
