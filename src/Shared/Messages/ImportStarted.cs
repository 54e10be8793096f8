/*
 * Message class without members; receivers can act only on its type.
 */
namespace Paprika.Shared.Messages
{
	class ImportStarted
	{
	}
}
