/*
 * A settable OrderFlag; a list reorder rewrites it to each item's new index.
 */
namespace Paprika.Shared.Models
{
	public interface OrderableEntity
	{
		long OrderFlag { get; set; }
    }
}
