/*
 * Message pairing a RecipePhoto with a DownloadChangeType and error text, which stays null unless
 * the sender passes one.
 */
using Paprika.Shared.Models;

namespace Paprika.Shared.Messages
{
	public class PhotoUpdated
	{
		public RecipePhoto Photo { get; set; }
		public DownloadChangeType Type { get; set; }
		public string ErrorMessage { get; set; }
		public PhotoUpdated(RecipePhoto photo, DownloadChangeType type, string errorMsg = null)
		{
			Photo = photo;
			Type = type;
			ErrorMessage = errorMsg;
		}
	}
}
