/*
 * Callback that receives an EditRecipeInfo when a recipe's photos change.
 */
using Paprika.Shared.Utils;

namespace Paprika.Android.Photos
{
	public interface IPhotoEditedListener
	{
		void PhotosChanged(EditRecipeInfo info);
    }
}
