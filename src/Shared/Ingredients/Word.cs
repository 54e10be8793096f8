using Paprika.Shared.Utils;

namespace Paprika.Shared.Ingredients
{
	/// <summary>
	/// Character classes used when splitting ingredient text.
	/// </summary>
	public enum CharType
	{
		None,
		Digit,
		Fraction,
		Letter,
		Space,
		Punctuation
	}

	enum MeasurementType
	{
		Volume,
		Weight
	}

	public enum MeasurementSystem
	{
		Metric,
		Standard
	}
}
