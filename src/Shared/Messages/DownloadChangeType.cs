using Paprika.Shared.Models;

namespace Paprika.Shared.Messages
{
	/// <summary>
	/// Stages reported for a download.
	/// </summary>
	public enum DownloadChangeType
	{
		Began,
		Finished,
		Errored,
		Canceled,
		Error = Errored,
		// A download stopped before it finished (its token was canceled or timed out).
		Timeout = Canceled
	}
}
