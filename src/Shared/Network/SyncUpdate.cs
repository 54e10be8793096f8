/*
 * Sync update modes: automatic, manual or Wi-Fi.
 */
namespace Paprika.Shared.Network
{
	public enum SyncUpdate
	{
		Automatic,
		Manual,
		Wifi
    }
}
