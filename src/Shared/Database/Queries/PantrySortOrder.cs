/*
 * Lists four pantry sort orders: aisle, added, expires and in stock.
 */
namespace Paprika.Shared.Database.Queries
{
	public enum PantrySortOrder
	{
		Aisle,
		Added,
		Expires,
		InStock
	}
}
