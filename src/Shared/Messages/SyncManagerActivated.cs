/*
 * Message with one settable flag, IsLoggedIn, which is false until set.
 */
namespace Paprika.Shared.Messages
{
	public class SyncManagerActivated
	{
		public bool IsLoggedIn { get; set; }
	}
}
