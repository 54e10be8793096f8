/*
 * Selects list or grid display for recipes.
 */
namespace Paprika.Android.Recipes
{
	public enum RecipesViewMode
	{
		List,
		Grid
    }
}
