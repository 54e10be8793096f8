/*
 * Shows a recipe's photos full screen in a pager of page fragments. OnViewCreated picks the
 * source: an EditRecipeInfo JSON argument turns on editing mode with rename and delete, and
 * otherwise the saved photos for a recipe uid are fetched. It starts downloads for all photos and
 * subscribes to PhotoUpdated for the recipe until OnDestroyView. UpdatePhotoControls keeps the
 * title and toolbar buttons in step with the current page after page changes, download updates,
 * renames and deletions. Renames and deletions are applied to the EditRecipeInfo and reported to
 * the target fragment through IPhotoEditedListener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Paprika.Android.Photos;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AndroidX.ViewPager.Widget;
using Paprika.Android.Views;
using Messenger=Paprika.Shared.Utils.Messenger;
using Settings=Paprika.Shared.Utils.Settings;
using Toolbar=AndroidX.AppCompat.Widget.Toolbar;
using Paprika.Android.Utils;

namespace Paprika.Android.Photos
{
    public class PhotoGalleryFragment : DialogFragment, EditPhotoNameFragment.IEditPhotoNameListener, IOnApplyWindowInsetsListener
    {
		private ViewPager viewPager;
		private PhotoGalleryPagerAdapter adapter;
        private EditRecipeInfo editRecipeInfo;
        /// <summary>
        /// This is recomputed on every read from the pager's current item, so it needs a non-empty
        /// photo list.
        /// </summary>
        private RecipePhoto currentPhoto => adapter.RecipePhotos[viewPager.CurrentItem];
		private PhotoPageFragment currentPhotoPage => (PhotoPageFragment)adapter.GetItem(viewPager.CurrentItem);
        private Toolbar toolbar;
        private IMenuItem downloadButton;
        private IMenuItem linkButton;
        private bool showEditingControls = false;
        private string recipeUid;
        private string imageUrl;

		private class PhotoGalleryPagerAdapter : FragmentStatePagerAdapter
		{
			public List<RecipePhoto> RecipePhotos;

			public PhotoGalleryPagerAdapter(FragmentManager fm) : base(fm)
			{
			}

			public override int Count
			{
				get
				{
					return RecipePhotos.Count;
				}
			}

            /// <summary>
            /// Each call builds a new page fragment with a snapshot of the photo's download state
            /// in its arguments. The page does not update itself, so changes reach it only when it
            /// is recreated.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                var photo = RecipePhotos[position];
				var fragment = new PhotoPageFragment();

				var args = new Bundle();
				args.PutBoolean("is_downloading", PhotoManager.Shared.IsDownloadingPhoto(photo));
                args.PutBoolean("is_download_errored", photo.IsDownloadErrored);
                args.PutBoolean("is_downloaded", photo.IsDownloaded);
                args.PutString("download_error_message", photo.DownloadErrorMessage);
                if (photo.IsDownloaded)
                {
					var path = PhotoManager.Shared.FilePathForPhoto(photo);
                    if (path != null)
                    {
						args.PutString("photo_file_path", path);
                    }
                }

				fragment.Arguments = args;

				return fragment;
            }

            /// <summary>
            /// Returning PositionNone makes NotifyDataSetChanged rebuild every page, so new
            /// download states and deletions show up.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object @object)
            {
                return PositionNone;
            }
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Uses a frameless full-screen dialog style for the gallery.
			SetStyle(DialogFragment.StyleNoFrame, Resource.Style.AppTheme_FullScreenDialog);
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_photo_gallery, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
		{	
			base.OnViewCreated(view, savedInstanceState);
            ViewCompat.SetOnApplyWindowInsetsListener(view, this);

			viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
			adapter = new PhotoGalleryPagerAdapter(ChildFragmentManager);

			List<RecipePhoto> photos;
			// A missing position reads as 0, which is the first page.
			var initialPhotoPos = Arguments.GetInt("photo_pos");
            var editRecipeInfoJson = Arguments.GetString("edit_recipe_info");
			if (editRecipeInfoJson != null)
			{
				editRecipeInfo = EditRecipeInfo.FromJSON(editRecipeInfoJson);
				// In editing mode the gallery shows only the edit copy's non-deleted photos, and
				// the link comes from the edited recipe.
				photos = editRecipeInfo.NonDeletedPhotos;
				imageUrl = editRecipeInfo.Recipe.ImageUrl;
				showEditingControls = true;
			}
			else
			{
				var recipeUidArgument = Arguments.GetString("recipe_uid");
				imageUrl = Arguments.GetString("image_url");
                photos = Repository.RecipePhotos.FetchPhotosForRecipe(recipeUidArgument).ToList();
				showEditingControls = false;
			}

		    adapter.RecipePhotos = photos;
			viewPager.Adapter = adapter;
			viewPager.PageSelected += ViewPager_PageSelected;

			toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);
			toolbar.NavigationClick += Toolbar_NavigationClick;
			toolbar.MenuItemClick += Toolbar_MenuItemClick;
			toolbar.SetNavigationIcon(Resource.Drawable.toolbar_close);
			toolbar.InflateMenu(Resource.Menu.menu_photo_viewer);

			downloadButton = toolbar.Menu.FindItem(Resource.Id.downloadButton);
            linkButton = toolbar.Menu.FindItem(Resource.Id.linkButton);
			// Edit and delete are offered only in editing mode, because DeletePhoto works through
			// editRecipeInfo, which is null otherwise.
			if (!showEditingControls)
            {
    			toolbar.Menu.RemoveItem(Resource.Id.editButton);
    			toolbar.Menu.RemoveItem(Resource.Id.deleteButton);
		    }

			// Position 0 is already the pager's default, so only a later position needs setting.
			if (initialPhotoPos > 0)
			{
				viewPager.CurrentItem = initialPhotoPos;
			}

            UpdatePhotoControls();

            // First throws on an empty list, so the gallery needs at least one photo.
            recipeUid = photos.First().RecipeUid;
            photos.ForEach((photo) => 
            {
                PhotoManager.Shared.DownloadPhotoIfNeeded(photo);
            });
			// The subscription is keyed by recipeUid, and OnDestroyView uses the same key to
			// unsubscribe.
			Messenger.Shared.Subscribe<PhotoUpdated>(PhotoUpdated, recipeUid);
		}

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewCompat.SetOnApplyWindowInsetsListener(View, null);
			Messenger.Shared.Unsubscribe<PhotoUpdated>(PhotoUpdated, recipeUid);
        }

        public override void OnStart()
		{
			base.OnStart();

			var width = ViewGroup.LayoutParams.MatchParent;
			var height = ViewGroup.LayoutParams.MatchParent;
			// Stretches the dialog window to fill the whole screen in both directions.
			Dialog.Window.SetLayout(width, height);

			// Draw the dialog behind translucent system bars
			Dialog.Window.SetFlags(WindowManagerFlags.TranslucentNavigation, WindowManagerFlags.TranslucentNavigation);
			Dialog.Window.SetFlags(WindowManagerFlags.TranslucentStatus, WindowManagerFlags.TranslucentStatus);

            // Lay out the content behind the status and navigation bars
            var uiOptions = SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen;
            Dialog.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
		}

		private void PhotoUpdated(PhotoUpdated e)
		{
			var updatedPhoto = e.Photo;
			// Photos are matched by Uid, and updates for photos not in the pager are ignored.
			var index = adapter.RecipePhotos.FindIndex(p => updatedPhoto.Uid == p.Uid);
			if (index >= 0)
			{
				var photo = adapter.RecipePhotos[index];
				photo.IsDownloaded = updatedPhoto.IsDownloaded;
				photo.IsDownloadErrored = updatedPhoto.IsDownloadErrored;
                photo.DownloadErrorMessage = updatedPhoto.DownloadErrorMessage;
				// While editing, the adapter's photos are the edit copy's own objects, so the photos
				// handed back on save carry the new download state and keep a pending rename.

				adapter.NotifyDataSetChanged();
				UpdatePhotoControls();
			}
		}

		private void UpdatePhotoControls()
		{
            toolbar.Title = currentPhoto.Name;
            var downloading = PhotoManager.Shared.IsDownloadingPhoto(currentPhoto);
            // The download button is shown only for photos not yet downloaded, and it is disabled
            // while a download is running.
            var show = !currentPhoto.IsDownloaded;
			var enable = !downloading;
			downloadButton.SetVisible(show);
			downloadButton.SetEnabled(enable);

            // The link button appears only when there is a source image URL.
            var showLink = !string.IsNullOrEmpty(imageUrl);
            linkButton.SetVisible(showLink);
		}

		private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
		{
			UpdatePhotoControls();
		}

		private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
				case Resource.Id.downloadButton:
					DownloadPhoto();
					break;
				case Resource.Id.editButton:
					EditPhoto();
					break;
				case Resource.Id.deleteButton:
					DeletePhoto();
					break;
                case Resource.Id.linkButton:
                    ShowImageLink();
                    break;
			}
		}

        private void ShowImageLink()
        {
            var uri = global::Android.Net.Uri.Parse(imageUrl);
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

		private void DownloadPhoto()
		{
            // This passes userRequested so the download is marked as asked for by the user.
            PhotoManager.Shared.DownloadPhotoIfNeeded(currentPhoto, userRequested:true);
		}

		private void EditPhoto()
		{
			var nameFragment = new EditPhotoNameFragment();
			var bundle = new Bundle();
			bundle.PutString("name", currentPhoto.Name);
			nameFragment.Arguments = bundle;
			// The target is this gallery, which implements
			// EditPhotoNameFragment.IEditPhotoNameListener and gets the result in PhotoNameEdited.
			nameFragment.SetTargetFragment(this, 0);
            nameFragment.Show(FragmentManager, "edit_photo_name_dialog");
		}

		private void DeletePhoto()
		{
            // The deletion is recorded on the edit copy, and ReloadPhotos re-reads that copy's
            // non-deleted photos.
            editRecipeInfo.DeletePhoto(currentPhoto);

            ReloadPhotos();
		}

		private void ReloadPhotos()
		{
			adapter.RecipePhotos = editRecipeInfo.NonDeletedPhotos;
			adapter.NotifyDataSetChanged();
			// This is skipped when no photos remain, because currentPhoto would then index an
			// empty list.
			if (editRecipeInfo.NonDeletedPhotos.Count > 0)
			{
			    UpdatePhotoControls();
			}
			(TargetFragment as IPhotoEditedListener).PhotosChanged(editRecipeInfo);

			// Close if there are no more photos!
			if (editRecipeInfo.NonDeletedPhotos.Count == 0)
			{
				Dismiss();
			}
		}

		private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			Dismiss();
		}


        public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
        {
            // Content is laid out behind the translucent status bar, so the toolbar gets a top
            // margin equal to the top inset. This cast assumes the toolbar sits in a
            // RelativeLayout.
            var layoutParams = toolbar.LayoutParameters as RelativeLayout.LayoutParams;
            layoutParams.TopMargin = insets.SystemWindowInsetTop;
            toolbar.LayoutParameters = layoutParams;

            return insets;
        }

        public void PhotoNameEdited(string newName)
        {
            // A null or unchanged name is ignored. A real change marks the photo as modified and
            // is reported to the target fragment.
            if (currentPhoto.Name != newName && newName != null)
            {
                currentPhoto.Name = newName;
                currentPhoto.Status = "modified";
                UpdatePhotoControls();
                (TargetFragment as IPhotoEditedListener).PhotosChanged(editRecipeInfo);
            }
        }
    }
}
