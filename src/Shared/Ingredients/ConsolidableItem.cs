/*
 * Read-only ingredient, quantity and aisle data that an item supplies for consolidation.
 */
namespace Paprika.Shared.Ingredients
{
	public interface ConsolidableItem
    {
        string Ingredient { get; }
        string Quantity { get; }
		string AisleTitle { get; }
        string AisleUid { get; }
		long AisleOrderFlag { get; }
    }
}
