/*
 * Four download events: began, finished, errored and canceled.
 */
using Paprika.Shared.Models;

namespace Paprika.Shared.Messages
{
	public enum DownloadChangeType
	{
		Began,
		Finished,
		Errored,
		Canceled
	}
}
