/*
 * Declares the two API versions, v1 and v2.
 */
namespace Paprika.Shared.Network
{
	public enum ApiVersion
	{
		v1,
		v2
    }
}
