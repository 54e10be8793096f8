/*
 * Hosts a recipe list and, when the layout has a categories container, a category navigator as
 * child fragments, and sets the recipe list as the navigator's target. Recipe selection goes
 * through ShowRecipe, which pushes a detail fragment onto the parent Navigator instead of showing
 * it here. A pending "recipe_id" argument is acted on once, after the view is created. Back
 * presses go to the recipe list first, then to the categories navigator.
 */
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android.Base;
using Paprika.Android.Categories;
using Paprika.Android.Recipes;
using Paprika.Shared.Models;
using Android.Views;
using AndroidX.Transitions;
using Android.OS;

namespace Paprika.Android.Fragments
{
    public class RecipesSplitFragment : Fragment, BackButtonCallback 
    {
        public RecipesSplitFragment()
        {
            // An empty bundle lets callers put "recipe_id" in before the fragment is shown, and
            // lets OnViewCreated read Arguments without a null check.
            Arguments = new Bundle();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ExitTransition = new Fade(Fade.ModeOut).SetDuration(250);
            ReenterTransition = new Fade(Fade.ModeIn).SetDuration(250);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_recipes_split, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var transaction = ChildFragmentManager.BeginTransaction();

            // Existing children are looked up first because the child fragment manager restores
            // them when the view is recreated; adding new ones each time would duplicate them.
            var recipesFragment = ChildFragmentManager.FindFragmentById(Resource.Id.recipes_list) as RecipesFragment;
            if (recipesFragment == null)
            {
                recipesFragment = new RecipesFragment();
                transaction.Add(Resource.Id.recipes_list, recipesFragment);
            }

            // Only some layouts have a categories_list container; without it no navigator is
            // created, and BackPressed then finds none and skips it.
            if (view.FindViewById<FrameLayout>(Resource.Id.categories_list) != null)
            {
                var categoriesNav = ChildFragmentManager.FindFragmentById(Resource.Id.categories_list) as Navigator;
                if (categoriesNav == null)
                {
                    categoriesNav = new Navigator(new CategoriesFragment());
                    // The navigator's target is the recipe list, with request code 0.
                    categoriesNav.SetTargetFragment(recipesFragment, 0);

                    transaction.Add(Resource.Id.categories_list, categoriesNav);
                }
            }

            // One commit adds whichever children were missing; when both were restored it commits
            // an empty transaction.
            transaction.Commit();

            if (Arguments.ContainsKey("recipe_id"))
            {
                var id = Arguments.GetLong("recipe_id");
                ShowRecipe(id);
                
                // Removing the key stops a later view recreation from opening the same recipe
                // again.
                Arguments.Remove("recipe_id");
            }
        }

        public void ShowRecipe(Recipe recipe)
        {
            ShowRecipe(recipe.Id);
        }

        public void ShowRecipe(long id)
        {
            // If the parent is not a Navigator, the null-conditional call does nothing and no
            // recipe is shown.
            var fragment = new RecipeFragment(id);
            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        public bool BackPressed()
        {
            // The recipe list is assumed present, since OnViewCreated always adds it. A true
            // result means a child consumed the press; false leaves it to the caller.
            var recipes = ChildFragmentManager.FindFragmentById(Resource.Id.recipes_list) as RecipesFragment;
            if (recipes.BackPressed())
            {
                return true;
            }

            var nav = ChildFragmentManager.FindFragmentById(Resource.Id.categories_list) as Navigator;
            if (nav != null && nav.BackPressed())
            {
                return true;
            }

            return false;
        }
    }
}
