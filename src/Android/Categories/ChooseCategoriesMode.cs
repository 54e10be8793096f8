/*
 * Names three category-choosing modes: recipe editing, search filtering and export.
 */
namespace Paprika.Android.Categories
{
	public enum ChooseCategoriesMode
	{
		EditRecipe,
		SearchFilter,
        Export
    }
}
