/*
 * Names the three recipe time fields: prep, cook and total.
 */
namespace Paprika.Android.Recipes
{
	public enum RecipeTime
	{
		PrepTime,
		CookTime,
		TotalTime
    }
}
