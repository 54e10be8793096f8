/*
 * Chooses which photos to include: the thumbnail only, all photos, or none.
 */
namespace Paprika.Shared.Utils
{
	public enum PhotoType
	{
		ThumbnailOnly,
        AllPhotos,
		None
    }
}
