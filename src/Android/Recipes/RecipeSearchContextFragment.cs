/*
 * Shows a multi-choice dialog of recipe search contexts. The selection array arrives through
 * Arguments, is toggled in place, and is reported to the target fragment's Callback on every
 * change and again on dismiss.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Utils;
using AndroidX.Fragment.App;

namespace Paprika.Android.Recipes
{
    class RecipeSearchContextFragment : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Sized from the titles only as a default. OnCreateDialog replaces it with the array from
        /// Arguments, so that array should match the Titles length.
        /// </summary>
        private bool[] Selected = new bool[RecipeSearchContexts.Titles.Length];

        public RecipeSearchContextFragment()
        {
        }

        public RecipeSearchContextFragment(bool[] selected) : this()
        {
            var arguments = new Bundle();
            arguments.PutBooleanArray("selected", selected);
            Arguments = arguments;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Selected = Arguments.GetBooleanArray("selected");
            return new AlertDialog.Builder(Activity).SetTitle(Localized.SearchIn)
                .SetMultiChoiceItems(RecipeSearchContexts.Titles, Selected, MultiChoiceItemClicked)
                .Create();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            if (TargetFragment is Callback callback)
            {
                callback.SearchContextsChanged(Selected);
            }
        }

        /// <summary>
        /// e.Which indexes the checked title. The callback receives the same array instance each
        /// time, not a copy.
        /// </summary>
        private void MultiChoiceItemClicked(object sender, DialogMultiChoiceClickEventArgs e)
        {
            Selected[e.Which] = e.IsChecked;

            if (TargetFragment is Callback callback)
            {
                callback.SearchContextsChanged(Selected);
            }
        }

        public interface Callback
        {
            void SearchContextsChanged(bool[] selected);
        }
    }
}
