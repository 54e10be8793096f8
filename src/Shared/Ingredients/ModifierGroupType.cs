/*
 * Declares And and Or as the modifier group types.
 */
namespace Paprika.Shared.Ingredients
{
	public enum ModifierGroupType
	{
		And,
		Or
	};
}
