/*
 * Declares a separate set of parser states for each of four importers; every set starts with None,
 * its default zero value, followed by the sections that parser tells apart.
 */
using Paprika.Shared.Models;
using System.IO.Compression;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
	enum McbParserState
	{
		None,
		Directions,
		Ingredients,
		Nutrition,
		Description,
		Source
	};


	enum MxpParserState
	{
		None,
		Directions,
		Ingredients,
		Categories,
		Notes,
		Name
	};


	enum MMfImporterState
	{
		None,
		Directions,
		Ingredients
	};


	enum PepperplateImporterState
	{
		None,
		Directions,
		Ingredients,
		Notes,
	};
}
