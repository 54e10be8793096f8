/*
 * Exposes a sequence of names for callers to iterate.
 */
using System.Collections.Generic;

namespace Paprika.Shared.Ingredients
{
	public interface IterableNames
	{
		IEnumerable<string> Names { get; }
    }
}
