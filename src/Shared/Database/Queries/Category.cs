/*
 * Declares recipe category filters, which include Trash and None, and sorting of categories by
 * name or by order flag.
 */
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Queries
{
	public enum CategoryFilter
	{
		AllRecipes,
		MostRecent,
		TopRated,
		Favorites,
		Uncategorized,
		Trash,
		None
	}

	public enum CategorySortOrder
    {
        Name,
        OrderFlag
    }
}
