/*
 * Distinguishes the ingredients web view of a recipe from its directions web view.
 */
namespace Paprika.Android.Recipes
{
	public enum RecipeWebViewType
	{
		Ingredients,
		Directions
    }
}
