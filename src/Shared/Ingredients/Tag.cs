/*
 * Word tags for ingredient parsing; Other is the default zero value.
 */
using Paprika.Shared.Utils;

namespace Paprika.Shared.Ingredients
{
	public enum Tag
	{
		Other,

		Number,
		Fraction,
		Amount,
		Measurement,
		Unit,
		Modifier,
		Instruction,
		Ingredient,
		Punctuation,
		Adverb,
	};
}
