/*
 * Shared base for meal list screens that step forward and back through pages. The header's
 * previous/next buttons and left/right swipes on the root layout all end in the abstract Prev and
 * Next that subclasses implement. Tapping a row opens its linked recipe through the parent
 * MealsFragment, and editing a row opens EditMealFragment. Action bar show/hide and the
 * selection-count title are passed on to that parent so the outer screen's bar follows this child.
 * The base GetSelectedMeals and GetSelectedDate return null unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Views;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Meals
{
    /// <summary>
    /// Implements SwipeableLinearLayout.ICallback so the root layout can report swipes straight to
    /// this fragment.
    /// </summary>
    public abstract class BaseMealFragment<AdapterType, ViewModelType> : FetchedRecyclerFragment<AdapterType, ViewModelType>, MealViewFragment, SwipeableLinearLayout.ICallback
        where AdapterType : RecyclerAdapter
        where ViewModelType : ViewModel, new()
    {
        /// <summary>
        /// Looked up in OnViewCreated, so these stay null until the view exists.
        /// </summary>
        protected ImageButton nextButton;
        protected ImageButton prevButton;
        protected TextView headerText;

        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            // The base call runs first so the fetched-recycler setup is in place before the header
            // controls are wired.
            base.OnViewCreated(view, savedInstanceState);
            headerText = view.FindViewById<TextView>(Resource.Id.day_name);

            nextButton = view.FindViewById<ImageButton>(Resource.Id.next_day_button);
            prevButton = view.FindViewById<ImageButton>(Resource.Id.prev_day_button);

            // Both buttons and both swipe directions end in the same two abstract methods, so a
            // subclass only defines what Next and Prev mean.
            nextButton.Click += NextClicked;
            prevButton.Click += PrevClicked;

            // The layout's root view must be a SwipeableLinearLayout; otherwise the as-cast yields
            // null and the next line throws.
            var swipeable = view as SwipeableLinearLayout;
            swipeable.Callback = this;
        }

        protected void PrevClicked(object sender, EventArgs e)
        {
            Prev();
        }

        protected void NextClicked(object sender, EventArgs e)
        {
            Next();
        }

        /// <summary>
        /// Called from both the button handlers and the swipe callbacks.
        /// </summary>
        protected abstract void Next();
        protected abstract void Prev();

        // Forwards to MealsFragment (parent)

        public override void HideActionBar()
        {
            // Runs this fragment's own bar handling, then repeats it on the parent MealsFragment;
            // with any other parent only the local part runs.
            base.HideActionBar();
            (ParentFragment as MealsFragment)?.HideActionBar();
        }

        public override void ShowActionBar()
        {
            base.ShowActionBar();
            (ParentFragment as MealsFragment)?.ShowActionBar();
        }

        /// <summary>
        /// Reports the selection count (for example 3 selected rows formats Localized.NumSelected
        /// with 3) to the parent instead of setting a title here.
        /// </summary>
        protected override void UpdateActionBarTitle()
        {
            var title = string.Format(Localized.NumSelected, adapter.SelectedItemCount);
            (ParentFragment as MealsFragment)?.UpdateMealActionBarTitle(title);
        }


        /// <summary>
        /// A left swipe moves forward and a right swipe moves back, the same as the next and
        /// previous buttons.
        /// </summary>
        public void OnSwipeLeft()
        {
            Next();
        }

        public void OnSwipeRight()
        {
            Prev();
        }

        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            // In edit mode a tap goes to the base class selection handling instead of opening
            // anything.
            if (adapter.IsEditing)
            {
                base.ItemClicked(position, vh);
            } else {
                var meal = adapter.GetItem(position) as Meal;
                // A meal with no RecipeUid is a plain note, so tapping it does nothing.
                if (meal.RecipeUid != null)
                { 
                    var recipe = Repository.Recipes.FindByUid(meal.RecipeUid);

                    // A recipe that is missing, trashed or marked "deleted" is not opened.
                    if (recipe != null && !recipe.InTrash && recipe.Status != "deleted")
                    {
                        (ParentFragment as MealsFragment)?.ShowRecipe(recipe.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Only the meal's id is passed, under the "id" key that EditMealFragment reads back, so
        /// the dialog loads its own copy from the repository.
        /// </summary>
        public override void ItemEdited(int position, RecyclerView.ViewHolder vh)
        {
            var meal = (Meal)adapter.GetItem(position);
            var args = new Bundle();
            args.PutLong("id", meal.Id);

            var fragment = new EditMealFragment();
            fragment.Arguments = args;
            fragment.Show(FragmentManager, "edit_meal");
        }

        /// <summary>
        /// Returns null here; subclasses with a selection override it.
        /// </summary>
        public virtual List<Meal> GetSelectedMeals()
        {
            return null;
        }

        public virtual DateTime? GetSelectedDate()
        {
            return null;
        }
    }
}
