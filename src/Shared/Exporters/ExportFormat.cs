/*
 * Declares the two export formats, Html and PaprikaRecipes.
 */
namespace Paprika.Shared.Exporters
{
	public enum ExportFormat
	{
		Html,
		PaprikaRecipes
    }
}
