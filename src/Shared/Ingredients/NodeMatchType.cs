/*
 * Four kinds of node match: token, tag, label or class.
 */
namespace Paprika.Shared.Ingredients
{
	public enum NodeMatchType
	{
		Token,
		Tag,
		Label,
		Class
    }
}
