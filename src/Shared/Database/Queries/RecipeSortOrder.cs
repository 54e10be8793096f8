/*
 * Sorts recipes by name, by rating or by most recent.
 */
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Queries
{
	public enum RecipeSortOrder
	{
		Name,
		Rating,
		MostRecent
    }
}
