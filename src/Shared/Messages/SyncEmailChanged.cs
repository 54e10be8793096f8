/*
 * Message with no members; its type is the whole payload.
 */
namespace Paprika.Shared.Messages
{
	class SyncEmailChanged
	{
	}
}
