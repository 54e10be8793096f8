/*
 * Declares volume and weight measurement types, plus metric and standard measurement systems.
 */
using Paprika.Shared.Utils;

namespace Paprika.Shared.Ingredients
{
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
