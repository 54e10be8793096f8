/*
 * Names seven recipe fields that can serve as a search context.
 */
namespace Paprika.Shared.Database.Queries
{
	public enum RecipeSearchContext
    {
        Name,
        Ingredient,
        Directions,
		Description,
        Notes,
        Source,
        SourceUrl,
    }
}
