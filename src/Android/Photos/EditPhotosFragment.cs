/*
 * Lets the user manage a recipe's photos in a dialog-style fragment. It shows the current
 * thumbnail plus a draggable grid of photos, and adds new ones from the gallery, the camera or the
 * clipboard. The working copy of the recipe's edit state lives in EditRecipeInfo. It is restored
 * from saved state or arguments, changed by adds, reorders, thumbnail picks and PhotoUpdated
 * messages, and finally handed back to the target EditRecipeFragment on close. Adding photos is a
 * two-step flow: ShowPhotoOptions lists the sources, and OnClick maps the chosen index back to a
 * source. Camera and gallery results then arrive in OnActivityResult and converge on
 * AddPhotoFromBytes, which refreshes the grid, thumbnail and empty labels.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Managers;
using Paprika.Shared.Utils;
using Android.Provider;
using System.IO;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Android.Net;
using Android.Graphics.Drawables;
using AndroidX.ExifInterface.Media;
using AndroidX.RecyclerView.Widget;
using Android.Text;
using Paprika.Android.Extensions;
using AndroidX.Core.Content;
using Paprika.Shared.Messages;
using Paprika.Android.Recipes;
using Paprika.Android.Views;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Photos
{
    public class EditPhotosFragment : BaseFragment, RecyclerViewHolder.Callback,
        IDialogInterfaceOnClickListener, IPhotoEditedListener
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult so OnActivityResult can tell a camera
        /// result from a gallery result.
        /// </summary>
        static int REQUEST_TAKE_PHOTO = 1;
        static int REQUEST_IMAGE_GALLERY = 2;

        RecyclerView RecyclerView;
        EditRecipeInfo EditRecipeInfo;
        EditPhotosAdapter Adapter;
        ImageView imageView;
        ImageView placeholderView;
        TextView emptyTitle;
        TextView emptyDescription;
        Button emptyButton;

        /// <summary>
        /// Absolute path of the file the camera app writes into. It is kept in saved state so the
        /// result can still be found if the fragment is recreated while the camera is open.
        /// </summary>
        string cameraResultTmpFile;

        bool HasCamera
        {
            get
            {
                return Context.PackageManager.HasSystemFeature(PackageManager.FeatureCamera);
            }
        }

        /// <summary>
        /// True only when the clipboard has a primary clip that is either labelled "paprika web
        /// image" or has an image MIME type, and the ClipboardImages cache folder also exists.
        /// PasteFromClipboard deletes that folder, so after one paste this turns false until the
        /// folder is recreated.
        /// </summary>
        bool HasClipboardImage
        {
            get
            {
                var clipboard = Context.GetSystemService(Context.ClipboardService) as global::Android.Content.ClipboardManager;
                if (clipboard.HasPrimaryClip)
                {
                    var desc = clipboard.PrimaryClipDescription;
                    var isOurImage = desc.Label == "paprika web image";

                    isOurImage = isOurImage || desc.HasMimeType("image/*");
                    var path = Path.Combine(global::Android.App.Application.Context.ExternalCacheDir.Path, "ClipboardImages");

                    if (!Directory.Exists(path))
                    {
                        return false;
                    }
                    return isOurImage;
                }

                return false;
            }
        }

        /// <summary>
        /// Grid adapter over the recipe's non-deleted photos. SelectionMode switches the cells into
        /// thumbnail-picking mode by showing a checkbox on each one.
        /// </summary>
        public class EditPhotosAdapter : RecyclerAdapter
        {
            public List<RecipePhoto> Photos;
            public bool SelectionMode;
            public EditPhotosAdapter(List<RecipePhoto> photos)
            {
                Photos = photos;
            }

            public override int ItemCount => Photos.Count;

            public override object GetItem(int position)
            {
                return Photos[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var inflater = LayoutInflater.From(parent.Context);
                var view = inflater.Inflate(Resource.Layout.edit_photo_cell, parent, false);
                return new EditPhotosViewHolder(view, Callback);
            }

            /// <summary>
            /// Holders are recycled, so the image, image visibility and progress bar are reset
            /// first. Then exactly one of four states is shown: downloading shows a spinner;
            /// errored shows the filled image placeholder; not downloaded shows the outline
            /// placeholder; downloaded shows the bitmap.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                base.OnBindViewHolder(holder, position);
                var photoHolder = holder as EditPhotosViewHolder;

                Drawable ExternalPhotoImage = global::Android.App.Application.Context.GetDrawable(Resource.Drawable.ic_baseline_image_24);
                Drawable NotDownloadedImage = global::Android.App.Application.Context.GetDrawable(Resource.Drawable.ic_outline_image_24);

                RecipePhoto photo = Photos[position];
                var isDownloading = PhotoManager.Shared.IsDownloadingPhoto(photo);
                var isDownloaded = photo.IsDownloaded;
                var hasError = photo.IsDownloadErrored;
                var message = photo.DownloadErrorMessage;

                // A photo marked downloaded whose file can no longer be resolved is shown as an
                // error with a file-not-found message, not as an empty image.
                if (isDownloaded)
                {
                    if (PhotoManager.Shared.FilePathForPhoto(photo) == null)
                    {
                        hasError = true;
                        message = Localized.FileNotFound;
                    }
                }

                photoHolder.ImageView.SetImageBitmap(null);
                photoHolder.ImageView.Visibility = ViewStates.Visible;
                photoHolder.ProgressBar.Visibility = ViewStates.Gone;

                if (isDownloading)
                {
                    photoHolder.PlaceholderView.Visibility = ViewStates.Invisible;
                    photoHolder.ProgressBar.Visibility = ViewStates.Visible;
                }
                else
                {
                    if (hasError)
                    {
                        photoHolder.PlaceholderView.Visibility = ViewStates.Visible;
                        photoHolder.PlaceholderView.SetImageDrawable(ExternalPhotoImage);
                    }
                    else if (!isDownloaded)
                    {
                        photoHolder.PlaceholderView.Visibility = ViewStates.Visible;
                        photoHolder.PlaceholderView.SetImageDrawable(NotDownloadedImage);
                    }
                    else if (photo.IsDownloaded)
                    {
                        var bitmap = PhotoManager.Shared.GetRecipePhoto(photo);
                        photoHolder.ImageView.SetImageBitmap(bitmap);
                        photoHolder.PlaceholderView.Visibility = ViewStates.Invisible;
                    }
                }

                photoHolder.InfoText.Text = photo.Name + " - " + photo.Metadata;
                photoHolder.AddCheckbox.Visibility = SelectionMode ? ViewStates.Visible : ViewStates.Gone;
            }

            /// <summary>
            /// Moves the photo within the list, then renumbers OrderFlag as 0..n-1 in list order,
            /// marking only photos whose flag changed as "modified". Example: [A0,B1,C2] moving 0
            /// to 1 gives [B,A,C]; B becomes 0 and A becomes 1, both modified, while C keeps 2 and
            /// is not marked.
            /// </summary>
            public override void OnItemMove(int fromPosition, int toPosition)
            {
                // Set before the -1 guard, so even an ignored move counts as user dragging.
                IsUserDragging = true;

                if (fromPosition == -1 || toPosition == -1)
                {
                    return;
                }

                var temp = Photos[fromPosition];
                Photos.RemoveAt(fromPosition);
                Photos.Insert(toPosition, temp);

                long orderFlag = 0;

                foreach (var item in Photos)
                {
                    if (item.OrderFlag != orderFlag)
                    {
                        item.OrderFlag = orderFlag;
                        item.Status = "modified";
                    }

                    orderFlag++;
                }

                NotifyItemMoved(fromPosition, toPosition);
            }

            /// <summary>
            /// Enables drag-and-drop on the grid, including left/right movement, which a
            /// multi-column grid needs. TouchHelper is also used by ItemLongClicked to start a
            /// drag.
            /// </summary>
            public override void ConfigureForDragging(RecyclerView recyclerView)
            {
                AllowDragging = true;
                var callback = new ItemTouchHelperCallback(this);
                callback.IsLeftRightDragEnabled = true;
                TouchHelper = new ItemTouchHelper(callback);
                TouchHelper.AttachToRecyclerView(recyclerView);
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The dialog keeps a reference back to this fragment. Outside touches don't cancel it,
            // so edits are only handed back through the navigation button.
            var dialog = new EditPhotosDialog(Context, Theme);
            dialog.Fragment = this;
            dialog.SetCanceledOnTouchOutside(false);
            return dialog;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Saved instance state wins over the fragment arguments, so a recreated fragment keeps
            // edits made before recreation instead of reverting to the original info.
            string info = savedInstanceState?.GetString("edit_recipe_info");
            if (info != null)
            {
                EditRecipeInfo = EditRecipeInfo.FromJSON(info);
            }
            else
            {
                EditRecipeInfo = EditRecipeInfo.FromJSON(Arguments.GetString("edit_recipe_info"));
            }

            SetNavigationMode(NavigationMode.Close);
            toolbar.SetNavigationIcon(Resource.Drawable.ic_clear_24);
            toolbar.SetTitle(Resource.String.add_photo);
            toolbar.InflateMenu(Resource.Menu.change_photo);

            imageView = view.FindViewById<ImageView>(Resource.Id.preview_main);
            placeholderView = view.FindViewById<ImageView>(Resource.Id.placeholder_main);
            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.cover_recyclerview);
            emptyTitle = view.FindViewById<TextView>(Resource.Id.empty_title_label);
            emptyDescription = view.FindViewById<TextView>(Resource.Id.empty_description_label);
            emptyButton = view.FindViewById<Button>(Resource.Id.empty_button);
            emptyButton.Visibility = ViewStates.Gone;
            emptyTitle.SetText(Resource.String.photos);
            emptyDescription.SetText(Resource.String.no_photos_yet);

            // The adapter must exist before UpdateEmptyLabels, which reads Adapter.Photos.
            SetupRecyclerView();
            UpdateThumbnail();
            UpdateEmptyLabels();

            cameraResultTmpFile = savedInstanceState?.GetString("temp_file");

            // Subscription is keyed by the recipe's Uid, and OnDestroyView unsubscribes with the
            // same key and handler. Both must stay in step if either changes.
            Messenger.Shared.Subscribe<PhotoUpdated>(PhotoUpdated, EditRecipeInfo.Recipe.Uid);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Messenger.Shared.Unsubscribe<PhotoUpdated>(PhotoUpdated, EditRecipeInfo.Recipe.Uid);
        }

        /// <summary>
        /// Replaces the updated photo, matched by Uid, in the adapter list and in
        /// EditRecipeInfo.Photos, then rebinds just that cell. Photos not in the adapter's list are
        /// ignored.
        /// </summary>
        void PhotoUpdated(PhotoUpdated e)
        {
            var index = Adapter.Photos.FindIndex(p => p.Uid == e.Photo.Uid);

            if (index > -1)
            {
                Adapter.Photos[index] = e.Photo;

                var infoIndex = EditRecipeInfo.Photos.FindIndex(p => p.Uid == e.Photo.Uid);
                if (infoIndex >= 0)
                {
                    EditRecipeInfo.Photos[infoIndex] = e.Photo;
                }

                Adapter.NotifyItemChanged(index);
            }
        }

        /// <summary>
        /// Only the header preview is reset here; the grid is left as it is.
        /// </summary>
        void DeleteThumbnailClicked()
        {
            EditRecipeInfo.DeleteThumbnail();
            placeholderView.Visibility = ViewStates.Visible;
            imageView.SetImageDrawable(null);
        }

        /// <summary>
        /// Enters thumbnail-picking mode through the overridden ShowActionBar, which turns on
        /// SelectionMode. The next grid tap in ItemClicked then chooses the thumbnail.
        /// </summary>
        void ChangeThumbnailClicked()
        {
            ShowActionBar();
            actionbar.Title = Localized.ChangeThumbInstructions;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.edit_photos, container, false);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("temp_file", cameraResultTmpFile);
            outState.PutString("edit_recipe_info", EditRecipeInfo.ToJSON());
        }

        /// <summary>
        /// Shows the placeholder whenever the thumbnail bitmap is null. This covers recipes without
        /// a thumbnail and a thumbnail that could not be loaded.
        /// </summary>
        void UpdateThumbnail()
        {
            var thumbnail = PhotoManager.Shared.GetRecipeThumbnail(EditRecipeInfo.Recipe, EditRecipeInfo.ThumbIsNew);
            imageView.SetImageBitmap(thumbnail);

            placeholderView.Visibility = thumbnail == null ? ViewStates.Visible : ViewStates.Invisible;
        }

        void SetupRecyclerView()
        {
            var layoutManager = new AutoGridLayoutManager(Context);
            RecyclerView.SetLayoutManager(layoutManager);
            var spacing = Context.DpToPx(5);
            RecyclerView.SetPadding(spacing, spacing, spacing, spacing);

            // The adapter takes the NonDeletedPhotos list as read now. Callers that change photos
            // reassign Adapter.Photos from NonDeletedPhotos again before notifying.
            Adapter = new EditPhotosAdapter(EditRecipeInfo.NonDeletedPhotos);
            Adapter.Callback = this;
            RecyclerView.SetAdapter(Adapter);
            Adapter.ConfigureForDragging(RecyclerView);
        }

        protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_add_photo:
                    ShowPhotoOptions();
                    break;
                case Resource.Id.action_delete_thumb:
                    DeleteThumbnailClicked();
                    break;
                case Resource.Id.action_change_thumbnail:
                    ChangeThumbnailClicked();
                    break;
            }
        }

        /// <summary>
        /// The option order is fixed: library, then camera if the device has one, then clipboard if
        /// an image is available. OnClick depends on this order to map the tapped index back to a
        /// source.
        /// </summary>
        void ShowPhotoOptions()
        {
            var options = new List<string>();
            options.Add(Localized.PhotoLibrary);
            if (HasCamera)
            {
                options.Add(Localized.Camera);
            }
            if (HasClipboardImage)
            {
                options.Add(Localized.Clipboard);
            }

            var alert = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.photo)
                .SetItems(options.ToArray(), this)
                .Create();

            alert.Show();
        }

        /// <summary>
        /// Creates an empty file named with an uppercase GUID prefix and a .jpg suffix in
        /// CameraPhotos. It exposes that file to the camera app through a FileProvider content URI
        /// and remembers its path for OnActivityResult.
        /// </summary>
        void ShowCamera()
        {
            var dir = Path.Combine(Files.LocalDataDirectory, "CameraPhotos");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var uid = Guid.NewGuid().ToString().ToUpper();
            var ext = ".jpg";

            Java.IO.File path = new Java.IO.File(dir);
            var file = Java.IO.File.CreateTempFile(uid, ext, path);
            var uri = FileProvider.GetUriForFile(Context, Files.Authority, file);

            cameraResultTmpFile = file.AbsolutePath;

            Intent intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, uri);
            StartActivityForResult(intent, REQUEST_TAKE_PHOTO);
        }

        void ShowPhotoGallery()
        {
            global::Android.Net.Uri uri = MediaStore.Images.Media.ExternalContentUri;
            Intent intent = new Intent(Intent.ActionGetContent, uri);
            intent.SetType("image/*");
            StartActivityForResult(intent, REQUEST_IMAGE_GALLERY);
        }

        /// <summary>
        /// The clip URI is opened twice because ExifInterface consumes its stream; the second
        /// stream supplies the image bytes. If no orientation tag exists, Normal is kept as the
        /// default.
        /// </summary>
        void PasteFromClipboard()
        {
            var clipboard = Context.GetSystemService(Context.ClipboardService) as global::Android.Content.ClipboardManager;
            var uri = clipboard.PrimaryClip.GetItemAt(0).Uri;
            var orientation = PhotoManager.ExifOrientation.Normal;

            using (var stream = uri.OpenStream(Context))
            {
                var exif = new ExifInterface(stream);
                orientation = (PhotoManager.ExifOrientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)orientation);
            }

            using (var stream = uri.OpenStream(Context))
            {
                var bytes = stream.ToBytes();
                AddPhotoFromBytes(bytes, orientation);
            }

            // Removing the cache folder and clearing the clipboard makes HasClipboardImage report
            // false, so the clipboard option is not offered again for the same image.
            var path = Path.Combine(global::Android.App.Application.Context.ExternalCacheDir.Path, "ClipboardImages");

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            clipboard.Text = "";
        }

        /// <summary>
        /// Cancelled results, unknown request codes and a missing camera file all leave bytes null,
        /// which AddPhotoFromBytes ignores.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            byte[] bytes = null;
            var orientation = PhotoManager.ExifOrientation.Normal;

            if (requestCode == REQUEST_IMAGE_GALLERY && resultCode == (int)global::Android.App.Result.Ok)
            {
                var photoUri = data.Data;
                var imageStream = Context.ContentResolver.OpenInputStream(photoUri);

                // A second stream is opened only for EXIF, so imageStream is still unread when its
                // bytes are taken.
                var exifStream = Context.ContentResolver.OpenInputStream(photoUri);
                var exif = new ExifInterface(exifStream);
                orientation = (PhotoManager.ExifOrientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)orientation);
                exifStream.Close();

                bytes = imageStream.ToBytes();
            }
            else if (requestCode == REQUEST_TAKE_PHOTO && resultCode == (int)global::Android.App.Result.Ok)
            {
                if (cameraResultTmpFile != null && File.Exists(cameraResultTmpFile))
                {
                    var exif = new ExifInterface(cameraResultTmpFile);
                    orientation = (PhotoManager.ExifOrientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)orientation);

                    bytes = File.ReadAllBytes(cameraResultTmpFile);
                    // The temporary camera file is deleted and the path cleared once its bytes are
                    // read, so a later result can't reuse it.
                    File.Delete(cameraResultTmpFile);
                    cameraResultTmpFile = null;
                }
            }

            AddPhotoFromBytes(bytes, orientation);
        }

        /// <summary>
        /// Does nothing for null bytes. NeedsThumb is read before the photo is added and passed as
        /// setAsThumb. The adapter list is then reloaded from NonDeletedPhotos so the new photo
        /// shows up.
        /// </summary>
        void AddPhotoFromBytes(byte[] bytes, PhotoManager.ExifOrientation orientation = PhotoManager.ExifOrientation.Normal)
        {
            if (bytes != null)
            {
                var setAsThumb = EditRecipeInfo.NeedsThumb;

                EditRecipeInfo.AddPhoto(bytes, orientation, setAsThumb);
                bytes = null;

                Adapter.Photos = EditRecipeInfo.NonDeletedPhotos;
                Adapter.NotifyDataSetChanged();

                UpdateThumbnail();
                UpdateEmptyLabels();
            }
        }

        /// <summary>
        /// Invisible rather than Gone keeps the layout from shifting when the first photo is added.
        /// </summary>
        void UpdateEmptyLabels()
        {
            var hasPhotos = Adapter.Photos.Count > 0;
            emptyTitle.Visibility = hasPhotos ? ViewStates.Invisible : ViewStates.Visible;
            emptyDescription.Visibility = hasPhotos ? ViewStates.Invisible : ViewStates.Visible;
        }

        /// <summary>
        /// In selection mode, a tap makes the photo the thumbnail and leaves selection mode.
        /// Otherwise an errored photo opens the error dialog, an idle undownloaded photo starts a
        /// download, and a downloaded photo opens the gallery. A photo already downloading does
        /// nothing.
        /// </summary>
        public void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            RecipePhoto photo = Adapter.Photos[position];
            if (Adapter.SelectionMode)
            {
                EditRecipeInfo.AddThumbnailFromPhoto(photo);
                UpdateThumbnail();
                HideActionBar();
            }
            else
            {
                if (photo.IsDownloadErrored)
                {
                    PhotoErrorDialog.Show(Activity, photo);
                }
                else if (!photo.IsDownloaded && !PhotoManager.Shared.IsDownloadingPhoto(photo))
                {
                    PhotoManager.Shared.DownloadPhotoIfNeeded(photo, false);
                }
                else if (photo.IsDownloaded)
                {
                    // The gallery gets a JSON snapshot of the edit info and the tapped position.
                    // Its target fragment is set to this fragment, which implements
                    // IPhotoEditedListener.
                    var dialog = new PhotoGalleryFragment();
                    var args = new Bundle();
                    args.PutString("edit_recipe_info", EditRecipeInfo.ToJSON());
                    args.PutInt("photo_pos", position);
                    dialog.Arguments = args;
                    dialog.SetTargetFragment(this, 0);
                    dialog.Show(FragmentManager, "photo_gallery_dialog");
                }
            }
        }

        /// <summary>
        /// Edits are handed to the target fragment before the base navigation handling closes this
        /// one.
        /// </summary>
        protected override void NavigationClicked(object sender, Toolbar.NavigationClickEventArgs e)
        {
            OnPhotosDismissed();
            base.NavigationClicked(sender, e);
        }

        /// <summary>
        /// Both overrides rebind every cell because SelectionMode changes whether each cell's
        /// checkbox is shown.
        /// </summary>
        public override void ShowActionBar()
        {
            base.ShowActionBar();
            Adapter.SelectionMode = true;
            Adapter.NotifyDataSetChanged();
        }

        public override void HideActionBar()
        {
            base.HideActionBar();
            Adapter.SelectionMode = false;
            Adapter.NotifyDataSetChanged();
        }

        public void ItemLongClicked(int position, RecyclerView.ViewHolder vh)
        {
            Adapter.TouchHelper.StartDrag(vh);
        }

        public void ItemDragged(int position, RecyclerView.ViewHolder vh)
        {
        }

        public void ItemEdited(int position, RecyclerView.ViewHolder vh)
        {
        }

        /// <summary>
        /// `which` is the index in the list built by ShowPhotoOptions. Index 1 means camera when
        /// the device has one, and clipboard otherwise; index 2 exists only when both camera and
        /// clipboard are offered.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == 0)
            {
                ShowPhotoGallery();
            }
            else if (which == 1 && HasCamera)
            {
                ShowCamera();
            }
            else if (which == 2 || (which == 1 && !HasCamera))
            {
                PasteFromClipboard();
            }
        }

        /// <summary>
        /// Takes the edit info back from a listener call and rebuilds the grid, thumbnail and empty
        /// labels from it, as AddPhotoFromBytes does.
        /// </summary>
        void IPhotoEditedListener.PhotosChanged(EditRecipeInfo info)
        {
            EditRecipeInfo = info;
            Adapter.Photos = info.NonDeletedPhotos;
            Adapter.NotifyDataSetChanged();

            UpdateThumbnail();
            UpdateEmptyLabels();
        }

        /// <summary>
        /// Passes the current EditRecipeInfo, including reorders and thumbnail changes, to the
        /// target fragment cast to EditRecipeFragment.
        /// </summary>
        public void OnPhotosDismissed()
        {
            (TargetFragment as EditRecipeFragment).OnPhotosDismissed(EditRecipeInfo);
        }
    }
}
