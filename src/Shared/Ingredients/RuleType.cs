/*
 * A rule is either a tag rule or a literal rule.
 */
namespace Paprika.Shared.Ingredients
{
	public enum RuleType
	{
		Tag,
		Literal
	}
}
