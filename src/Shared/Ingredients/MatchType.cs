/*
 * Distinguishes matching by token from matching by tag.
 */
namespace Paprika.Shared.Ingredients
{
	public enum MatchType
	{
		Token,
		Tag
	}
}
