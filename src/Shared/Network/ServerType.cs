/*
 * Selects the production, local or dev server.
 */
namespace Paprika.Shared.Network
{
	public enum ServerType
	{
		Production,
		Local,
		Dev
	}
}
