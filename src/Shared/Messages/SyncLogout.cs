/*
 * Message type without members; only its type is sent.
 */
namespace Paprika.Shared.Messages
{
	class SyncLogout
	{
	}
}
