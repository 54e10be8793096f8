/*
 * Empty message class, with no data beyond its type.
 */
namespace Paprika.Shared.Messages
{
	class PinsUpdated
	{
	}
}
