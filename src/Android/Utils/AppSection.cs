/*
 * Gives each app section the resource id of its navigation item, so casting such an id to
 * AppSection yields the section; None is 0, which is never a valid resource id.
 */
namespace Paprika.Android.Utils
{
	public enum AppSection
    {
        None = 0,
        Recipes = Resource.Id.navigation_recipes,
        Browser = Resource.Id.navigation_browser,
		Groceries = Resource.Id.navigation_grocery_list,
        Pantry = Resource.Id.navigation_pantry,
        Meals = Resource.Id.navigation_meal_plan,
        Menus = Resource.Id.navigation_menus,
        Settings = Resource.Id.navigation_settings
    }
}
