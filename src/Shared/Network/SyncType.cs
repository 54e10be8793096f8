/*
 * Full sync, either automatic or user-initiated, or partial sync.
 */
namespace Paprika.Shared.Network
{
	public enum SyncType
	{
		FullAutomatic,
		FullUserInitiated,
		Partial
	}
}
