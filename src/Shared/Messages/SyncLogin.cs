/*
 * Empty message class that carries no data of its own.
 */
namespace Paprika.Shared.Messages
{
	class SyncLogin
	{
	}
}
