/*
 * Keeps recipe thumbnails and full-size photos as files in per-recipe folders. Unsaved or newly
 * written images go in a temporary folder, and saved images go in a permanent one.
 * MoveFileFromTemp moves an image from the temporary folder to the permanent one, while synced
 * thumbnails and downloaded photos are written straight to the permanent folder. Full-size photos
 * are downloaded from a queue of photo UIDs: DownloadPhotoIfNeeded adds to it and
 * RunPhotoDownloadTasks empties it, sharing photoUidsToDownload, currentPhotoUid and
 * currentTokenSource with CancelPhotoDownload and IsDownloadingPhoto. Progress goes out through
 * Messenger as PhotoUpdated messages keyed by recipe UID. Imported images are scaled, rotated and
 * cropped as Android bitmaps, saved as JPEG into the temporary folder, and hashed with SHA-256.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Models;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Utils;
using Paprika.Shared.Network;
using System.Net.Http;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using Android.Graphics;
using Paprika.Shared.Messages;
using Android.Renderscripts;
using Path = System.IO.Path;

namespace Paprika.Shared.Managers
{
    public class PhotoManager
    {
        /// <summary>
        /// Lazy singleton built on first access of Shared; the constructor is public too, so
        /// separate instances can still be created.
        /// </summary>
        private static readonly Lazy<PhotoManager> _Shared = new Lazy<PhotoManager>(() => new PhotoManager());
        public static PhotoManager Shared => _Shared.Value;

        public PhotoManager()
        {
            // Separate clients, each with a 120-second timeout: photoClient serves queued
            // full-size downloads and syncClient serves sync thumbnails, both sending the system
            // user agent, while webDownloadClient gets a user agent only when UserAgent is set.
            photoClient = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
            photoClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", SystemInfo.GetUserAgent());
            syncClient = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
            syncClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", SystemInfo.GetUserAgent());
            webDownloadClient = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        }

        // Paths
        public string NewFilename()
        {
            // An uppercased GUID plus ".jpg" gives every newly created image a unique name
            // whatever its source.
            return Guid.NewGuid().ToString().ToUpper() + ".jpg";
        }

        public string GenerateHash(byte[] bytes)
        {
            // Returns the SHA-256 digest as 64 uppercase hex characters; BitConverter joins the
            // byte pairs with dashes, which the Replace strips.
            var sha = SHA256.Create();
            byte[] hashBytes = sha.ComputeHash(bytes);
            return BitConverter.ToString(hashBytes).Replace("-", string.Empty);
        }

        public string BasePhotosUrlForRecipe(Recipe recipe)
        {
            // Permanent folder for the recipe, named by its UID, with a backslash appended to the
            // combined path.
            return Path.Combine(Files.PhotosDirectory, recipe.Uid) + "\\";
        }

        public string FilePathForThumbnail(Recipe recipe, bool thumbIsNew)
        {
            if (recipe.Photo != null)
            {
                // A recipe with Id 0 is not yet saved, so its thumbnail is still in the temp
                // folder; thumbIsNew forces the temp folder for a saved recipe whose replacement
                // thumbnail has not been moved yet.
                var dir = recipe.Id == 0 || thumbIsNew ? Files.TempPhotosDirectory : Files.PhotosDirectory;
                // Only the last path segment of recipe.Photo is used, so a stored value that
                // includes folders still resolves inside this recipe's folder.
                var filename = Path.GetFileName(recipe.Photo);
                var path = Path.Combine(dir, recipe.Uid, filename);
                // Null is returned both when Photo is null and when the file is not on disk, so
                // callers cannot tell the two cases apart.
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        public string FilePathForPhoto(RecipePhoto photo)
        {
            if (photo.Filename != null && photo.RecipeUid != null)
            {
                // Same rule as for thumbnails, without an override flag: a photo with Id 0 is
                // looked up in the temp folder, any other in the permanent one.
                var dir = photo.Id == 0 ? Files.TempPhotosDirectory : Files.PhotosDirectory;
                var path = Path.Combine(dir, photo.RecipeUid, photo.Filename);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        // Read
        public byte[] ReadRecipeThumbnail(Recipe recipe, bool thumbIsNew = false)
        {
            if (recipe.Photo != null)
            {
                var path = FilePathForThumbnail(recipe, thumbIsNew);
                // File.Exists returns false for a null path, so a missing thumbnail falls through
                // to the null return without a separate check.
                if (File.Exists(path))
                {
                    // The file can disappear between the Exists check and the read, so a missing
                    // directory is logged and turned into a null result; any other read error
                    // still propagates.
                    try
                    {
                        return File.ReadAllBytes(path);
                    }
                    catch (DirectoryNotFoundException e)
                    {
                        Log.Error($"File.ReadAllBytes directory not found: {e}, ignoring because the sync may be deleting files.");
                    }
                }
            }
            return null;
        }

        public byte[] ReadRecipePhoto(RecipePhoto recipePhoto)
        {
            var path = FilePathForPhoto(recipePhoto);
            if (File.Exists(path))
            {
                // Unlike the thumbnail read, nothing is caught here, so an exception from the read
                // reaches the caller.
                return File.ReadAllBytes(path);
            }
            return null;
        }

        public global::Android.Graphics.Bitmap GetRecipeThumbnail(Recipe recipe, bool thumbIsNew = false)
        {
            var bytes = ReadRecipeThumbnail(recipe, thumbIsNew);
            // Null when no bytes were read; otherwise BitmapFactory decodes the whole file into a
            // bitmap.
            return bytes != null ? global::Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length) : null;
        }

        public global::Android.Graphics.Bitmap GetRecipePhoto(RecipePhoto recipePhoto)
        {
            var bytes = ReadRecipePhoto(recipePhoto);
            return bytes != null ? global::Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length) : null;
        }

        public (int width, int height) GetWidthAndHeight(RecipePhoto recipePhoto)
        {
            var path = FilePathForPhoto(recipePhoto);

            if (File.Exists(path))
            {
                // InJustDecodeBounds makes DecodeFile read only the image header, filling OutWidth
                // and OutHeight without allocating pixels.
                var bmOptions = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };
                BitmapFactory.DecodeFile(path, bmOptions);
                return (bmOptions.OutWidth, bmOptions.OutHeight);
            }
            // (0, 0) signals that no file was found for the photo.
            return (0, 0);
        }

        // Write
        public string WriteThumbnailToTemp(byte[] bytes, string filename, Recipe recipe)
        {
            // The recipe's temp folder is created on demand; an existing file with the same name
            // is overwritten, and the filename is returned unchanged for the caller to store.
            var recipeDir = Path.Combine(Files.TempPhotosDirectory, recipe.Uid);
            if (!Directory.Exists(recipeDir))
            {
                Directory.CreateDirectory(recipeDir);
            }

            File.WriteAllBytes(Path.Combine(recipeDir, filename), bytes);
            return filename;
        }

        public void WriteThumbnailFromSync(byte[] bytes, Recipe recipe)
        {
            // Sync thumbnails skip the temp folder and are named by the last segment of
            // recipe.Photo, so Photo must already hold the name before this is called.
            var photosDir = Path.Combine(Files.PhotosDirectory, recipe.Uid);
            if (!Directory.Exists(photosDir))
            {
                Directory.CreateDirectory(photosDir);
            }
            var filename = Path.GetFileName(recipe.Photo);
            File.WriteAllBytes(Path.Combine(photosDir, filename), bytes);
        }

        public void WritePhotoToTemp(byte[] bytes, RecipePhoto recipePhoto)
        {
            // Temp folder keyed by the photo's RecipeUid; the write overwrites any file already
            // named recipePhoto.Filename.
            var photosDir = Path.Combine(Files.TempPhotosDirectory, recipePhoto.RecipeUid);
            if (!Directory.Exists(photosDir))
            {
                Directory.CreateDirectory(photosDir);
            }

            File.WriteAllBytes(Path.Combine(photosDir, recipePhoto.Filename), bytes);
        }

        // Move from temp
        public void MovePhotoFromTemp(RecipePhoto photo)
        {
            // Photos and thumbnails share one move path, ending at
            // PhotosDirectory/recipeUid/filename.
            MoveFileFromTemp(photo.Filename, photo.RecipeUid);
        }

        public void MoveThumbnailFromTemp(Recipe recipe)
        {
            MoveFileFromTemp(recipe.Photo, recipe.Uid);
        }

        private void MoveFileFromTemp(string filename, string recipeUid)
        {
            // File.Move does not create directories, so the recipe's permanent folder is made
            // first.
            var newPath = Path.Combine(Files.PhotosDirectory, recipeUid);
            if (!Directory.Exists(newPath))
            {
                Directory.CreateDirectory(newPath);
            }
            var newPhotoPath = Path.Combine(newPath, filename);
            var tempPhotoPath = Path.Combine(Files.TempPhotosDirectory, recipeUid, filename);
            // A missing temp file is ignored, so calling this for an image never written or
            // already moved does nothing; File.Move without an overwrite flag throws if the
            // destination name already exists.
            if (File.Exists(tempPhotoPath))
            {
                File.Move(tempPhotoPath, newPhotoPath);
            }
        }

        // Copy / duplicate


        public void CopyPhotoToDuplicateRecipe(RecipePhoto fromPhoto, RecipePhoto toPhoto)
        {
            // The source path is found with FilePathForPhoto, so it lies in the temp or permanent
            // folder depending on fromPhoto.Id, and nothing is copied when no file exists.
            var startPath = FilePathForPhoto(fromPhoto);
            if (startPath == null)
            {
                return;
            }
            // The copy goes into the temp folder under the target recipe's UID, the same place new
            // images are written; File.Copy throws if toPhoto.Filename already exists there.
            var destinationDirectory = Path.Combine(Files.TempPhotosDirectory, toPhoto.RecipeUid);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }
            var destinationPath = Path.Combine(destinationDirectory, toPhoto.Filename);
            File.Copy(startPath, destinationPath);
        }

        public void CopyThumbnailToDuplicateRecipe(Recipe fromRecipe, Recipe toRecipe)
        {
            // Passing false means the source is read from the temp folder only when fromRecipe.Id
            // is 0.
            var startPath = FilePathForThumbnail(fromRecipe, false);
            if (startPath == null)
            {
                return;
            }
            var destinationDirectory = Path.Combine(Files.TempPhotosDirectory, toRecipe.Uid);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }
            var destinationPath = Path.Combine(destinationDirectory, toRecipe.Photo);
            File.Copy(startPath, destinationPath);
        }

        // Delete
        public void DeleteThumbnailFile(string filename, string recipeUid, bool thumbIsNew)
        {
            // Both the UID and the filename are needed to build a file path, so an empty value in
            // either deletes nothing.
            if (string.IsNullOrEmpty(recipeUid) || string.IsNullOrEmpty(filename))
            {
                return;
            }
            string path;
            // Unlike the thumbnail lookup, the folder depends only on thumbIsNew and not on the
            // recipe's Id.
            var dir = thumbIsNew ? Files.TempPhotosDirectory : Files.PhotosDirectory;
            path = Path.Combine(dir, recipeUid, filename);

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeletePhotoFile(RecipePhoto recipePhoto)
        {
            // A photo not marked as downloaded is skipped; only the permanent folder is searched,
            // never the temp one.
            if (!recipePhoto.IsDownloaded)
            {
                return;
            }

            if (string.IsNullOrEmpty(recipePhoto.Uid) || string.IsNullOrEmpty(recipePhoto.Filename))
            {
                return;
            }

            var path = Path.Combine(Files.PhotosDirectory, recipePhoto.RecipeUid, recipePhoto.Filename);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteTempPhotosDirectoryForRecipe(string recipeUid)
        {
            var path = Path.Combine(Files.TempPhotosDirectory, recipeUid);
            if (Directory.Exists(path))
            {
                // Recursive delete removes the folder together with every image in it.
                Directory.Delete(path, true);
            }
        }

        public void DeleteAllTempPhotos()
        {
            if (Directory.Exists(Files.TempPhotosDirectory))
            {
                // Removes the temp folder of every recipe; later writes recreate per-recipe
                // folders as needed.
                Directory.Delete(Files.TempPhotosDirectory, true);
            }
        }

        public void DeletePhotosDirectoryForRecipe(string recipeUid)
        {
            // An empty UID would make the path point at PhotosDirectory itself, so the recursive
            // delete below could remove every recipe's photos; returning early avoids that.
            if (string.IsNullOrEmpty(recipeUid))
            {
                return;
            }
            var path = Path.Combine(Files.PhotosDirectory, recipeUid);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        // Downloader
        private HttpClient photoClient;
        private HttpClient webDownloadClient;
        private HttpClient syncClient;
        /// <summary>
        /// The default "Other" is only what the getter reports until a value is set; no header is
        /// added for it.
        /// </summary>
        private string userAgent = "Other";
        public string UserAgent
        {
            get => userAgent;
            set
            {
                userAgent = value;
                // Each set adds the value to webDownloadClient's default headers; photoClient and
                // syncClient keep the user agent given in the constructor.
                webDownloadClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
            }
        }

        /// <summary>
        /// FIFO queue of photo UIDs to download. The head is the download in progress while
        /// currentPhotoUid is set, and it stays in the list until that download returns.
        /// </summary>
        private List<string> photoUidsToDownload = new List<string>();
        /// <summary>
        /// Belongs to the download in progress only and is null between downloads.
        /// </summary>
        private CancellationTokenSource currentTokenSource;
        /// <summary>
        /// Non-null while a download runs; RunPhotoDownloadTasks checks it to avoid starting a
        /// second loop.
        /// </summary>
        private string currentPhotoUid;

        public bool IsDownloadingPhoto(RecipePhoto photo)
        {
            // Covers both queued photos and the one downloading, since the current UID stays in
            // the list until its download ends.
            return photoUidsToDownload.Contains(photo.Uid);
        }

        public void DownloadPhotoIfNeeded(RecipePhoto photo, bool userRequested = false)
        {
            // don't download Photos (only Thumbnails) if some settings aren't correct.
            if (!SyncManager.Shared.IsLoggedIn)
            {
                return;
            }
            if (photo.IsDownloaded || IsDownloadingPhoto(photo))
            {
                return;
            }

            // Auto-download applies when sync is Automatic, or when it is set to Wifi and the
            // device is on Wifi. For example, a Wifi setting on a cellular network gives false, so
            // only a user request queues the photo.
            var shouldAutoDownload = SyncManager.Shared.SyncUpdate == SyncUpdate.Wifi && SyncManager.Shared.NetworkStatus == NetworkStatus.Wifi;
            var wantsToAutoDownload = SyncManager.Shared.SyncUpdate == SyncUpdate.Automatic || shouldAutoDownload;

            // A photo that failed earlier is retried only when the user asks for it.
            var canAutoDownload = !photo.IsDownloadErrored;
            if (userRequested || (canAutoDownload && wantsToAutoDownload))
            {
                photoUidsToDownload.Add(photo.Uid);

                // Started on every enqueue; if a download is already running it returns at once,
                // and the running loop picks up the new UID.
                RunPhotoDownloadTasks();
            }
        }

        /// <summary>
        /// Fire-and-forget loop that callers do not await; it takes the queue head, downloads it,
        /// removes it and repeats until the queue is empty or the user is logged out.
        /// </summary>
        private async void RunPhotoDownloadTasks()
        {
            if (currentPhotoUid != null)
            {
                return;
            }

            // Logging out stops the loop after the current download and leaves the remaining UIDs
            // queued for a later run.
            while (SyncManager.Shared.IsLoggedIn && photoUidsToDownload.Count > 0)
            {
                var uid = photoUidsToDownload[0];
                var photo = GetPhotoIfValid(uid);

                // A UID whose record is missing, pending deletion or marked deleted is dropped
                // without any message.
                if (photo == null)
                {
                    photoUidsToDownload.Remove(uid);
                }
                else
                {
                    currentPhotoUid = uid;
                    currentTokenSource = new CancellationTokenSource();

                    Messenger.Shared.Send(new PhotoUpdated(photo, DownloadChangeType.Began), photo.RecipeUid);

                    // Runs on the thread pool. The result is the reloaded record on success, the
                    // record passed in after a cancel or error, or null if the photo was deleted
                    // during the download.
                    photo = await Task.Run(() => DownloadPhotoAsync(photo, currentTokenSource.Token));
                    // Removal happens before currentPhotoUid is cleared, so the next pass takes
                    // the next head; a cancelled UID is removed here as well.
                    photoUidsToDownload.Remove(currentPhotoUid);
                    currentTokenSource = null;
                    currentPhotoUid = null;

                    // Null means the photo vanished during the download, so no final message is
                    // sent; a result with neither flag set is reported as cancelled.
                    if (photo != null)
                    {
                        if (photo.IsDownloadErrored)
                        {
                            Messenger.Shared.Send(new PhotoUpdated(photo, DownloadChangeType.Errored, photo.DownloadErrorMessage), photo.RecipeUid);
                        }
                        else if (photo.IsDownloaded)
                        {
                            Messenger.Shared.Send(new PhotoUpdated(photo, DownloadChangeType.Finished), photo.RecipeUid);
                        }
                        else
                        {
                            Messenger.Shared.Send(new PhotoUpdated(photo, DownloadChangeType.Canceled), photo.RecipeUid);
                        }
                    }
                }
            }
        }

        private async Task<RecipePhoto> DownloadPhotoAsync(RecipePhoto photo, CancellationToken token)
        {
            try
            {
                // Validation failures throw into the general catch below, so they are saved as
                // download errors carrying this message.
                if (string.IsNullOrEmpty(photo.Filename))
                {
                    throw new Exception("Photo filename invalid. Filename: " + photo.Filename);
                }

                if (string.IsNullOrEmpty(photo.RecipeUid))
                {
                    throw new Exception("Recipe UID invalid. UID: " + photo.RecipeUid);
                }

                // Two requests: the API returns metadata holding "photo_url", and the image itself
                // is then fetched from that URL.
                var photoMetadata = await ApiClient.Shared.GetPhotoAsync(photo.Uid, token);
                var photoUrl = (string)photoMetadata?["photo_url"];
                if (string.IsNullOrEmpty(photoUrl))
                {
                    throw new Exception("Photo URL invalid. Url: " + photoUrl);
                }

                var fullPath = Path.Combine(Files.PhotosDirectory, photo.RecipeUid, photo.Filename);
                // Creates the recipe's permanent folder if needed; nothing happens when it already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

                // Written straight to the permanent path rather than the temp folder;
                // FileMode.Create replaces an older file with the same name.
                await DownloadPhotoToFileAsync(photoUrl, fullPath, token);

                // Reloaded so the flags are set on the current stored record, and skipped if the
                // photo was deleted while downloading.
                photo = GetPhotoIfValid(photo.Uid);
                if (photo != null)
                {
                    photo.IsDownloadErrored = false;
                    photo.IsDownloaded = true;
                    photo.DownloadErrorMessage = null;

                    Repository.RecipePhotos.Save(photo);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only cancellation through this token reaches this branch, and the photo is
                // returned unchanged. An HttpClient timeout is also an OperationCanceledException
                // but leaves the token uncancelled, so it is saved as an error below.
                Log.Error("Recipe Photo Download Canceled.");
            }
            catch (Exception ex)
            {
                Log.Error($"Recipe Photo Download Error. {ex}");

                // The saved error state makes DownloadPhotoIfNeeded skip automatic retries until
                // the user requests the photo.
                photo.IsDownloadErrored = true;
                photo.DownloadErrorMessage = ex.Message;
                photo.IsDownloaded = false;

                Repository.RecipePhotos.Save(photo);
            }

            return photo;
        }

        public void CancelPhotoDownload(RecipePhoto photo)
        {
            // The running download is cancelled through its token and left for
            // RunPhotoDownloadTasks to remove; a queued one is simply removed; an unknown UID
            // changes nothing.
            if (currentPhotoUid == photo.Uid)
            {
                currentTokenSource?.Cancel();
                return;
            }
            else if (photoUidsToDownload.Contains(photo.Uid))
            {
                photoUidsToDownload.Remove(photo.Uid);
            }
        }

        private RecipePhoto GetPhotoIfValid(string uid)
        {
            var photo = Repository.RecipePhotos.FindByUid(uid);

            // Null matches neither pattern and is returned as is; a record pending deletion or
            // with status "deleted" counts as gone.
            if (photo is { IsPendingDeletion: true} or {Status: "deleted"})
            {
                photo = null;
            }

            return photo;
        }

        private async Task DownloadPhotoToFileAsync(string fromUrl, string toPath, CancellationToken token)
        {
            var content = await DownloadImageContentAsync(photoClient, fromUrl, token);
            // FileShare.None keeps other handles off the file while it is being written.
            using (FileStream fs = new FileStream(toPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await content.CopyToAsync(fs);
            }
        }

        private async Task<HttpContent> DownloadImageContentAsync(HttpClient client, string fromUrl, CancellationToken? token = null)
        {
            // The nullable token picks the GetAsync overload; without one, only the client's
            // 120-second timeout limits the request.
            var response = token != null
                ? await client.GetAsync(fromUrl, token.Value)
                : await client.GetAsync(fromUrl);

            // Any non-success status becomes an exception naming the URL, numeric code and reason
            // phrase, which DownloadPhotoAsync stores as the photo's error message.
            if (!response.IsSuccessStatusCode)
            {
                var code = (int)response.StatusCode;
                var message = $"Photo could not be downloaded. URL: {fromUrl}. Code: {code}. Message: {response.ReasonPhrase}";
                Log.Error(message);
                throw new Exception(message);
            }

            return response.Content;
        }

        /// <summary>
        /// Returns null for an ordinary URL so that the caller falls back to HTTP; for a data URL
        /// it returns the decoded bytes or throws.
        /// </summary>
        private byte[] GetBase64ImageFromUrl(string imageUrl)
        {
            // sometimes the web images come back as straight up base64 images, where the "WebUrl" is a data url
            if (imageUrl.Contains("data:image") && imageUrl.Contains("image/"))
            {
                var exception = new Exception("Base64 image URL could not be converted.");
                // for some reason the url contains 8 random letters before "base64," and mono decoding fails if those characters are there
                var base64Start = "base64,";
                var index = imageUrl.IndexOf(base64Start);
                if (index != -1)
                {
                    // For "data:image/png;base64,AAAA" the index moves just past "base64,", so
                    // only "AAAA" is decoded.
                    index += base64Start.Length;
                    var base64Data = imageUrl.Substring(index);
                    return Convert.FromBase64String(base64Data);
                }
                else
                {
                    throw exception;
                }
            }
            return null;
        }

        public async Task<byte[]> DownloadSyncThumbnailAsync(string fromUrl, CancellationToken? token = null)
        {
            // Sync thumbnails use syncClient and come back as bytes without being written; storing
            // them is left to the caller.
            var content = await DownloadImageContentAsync(syncClient, fromUrl, token);
            return await content.ReadAsByteArrayAsync();
        }

        public async Task<byte[]> DownloadWebImageAsync(string imageUrl, CancellationToken? token = null)
        {
            // A data URL is decoded locally, and only when that yields null is the image fetched
            // over HTTP with webDownloadClient.
            byte[] bytes = GetBase64ImageFromUrl(imageUrl);
            if (bytes == null)
            {
                var content = await DownloadImageContentAsync(webDownloadClient, imageUrl, token);
                bytes = await content.ReadAsByteArrayAsync();
            }
            return bytes;
            
        }

        // Helpers
        public void ResizeAndWriteThumbnailFromPhoto(RecipePhoto photo, Recipe recipe)
        {
            
            // When the full-size photo is not on disk the recipe is left untouched and the
            // generated filename goes unused.
            var bytes = ReadRecipePhoto(photo);
            var filename = NewFilename();
            if (bytes != null)
            {
                // The thumbnail is written to the temp folder under the new name, and the hash is
                // taken from the written JPEG.
                recipe.PhotoHash = ResizeAndSaveThumbnail(bytes, recipe.Uid, filename);
                recipe.Photo = filename;
                // The recipe now points its thumbnail at the new file and its large photo at the
                // photo's file, is marked as downloaded and not uploaded, and drops its ImageUrl.
                recipe.PhotoLarge = photo.Filename;
                recipe.PhotoIsDownloaded = true;
                recipe.PhotoIsUploaded = false;
                recipe.ImageUrl = null;
            }
        }

        public enum ImageScaleType
        {
            /// <summary>
            /// Shrink the image to fit within the bounds (preserving aspect ratio) if the image exceeds them.
            /// </summary>
            AspectFit,
            /// <summary>
            /// Shrink the image to fit within the bounds (preserving aspect ratio) if the image exceeds them then crop the image.
            /// </summary>
            AspectFill
        }

        /// <summary>
        /// Values follow the EXIF Orientation numbering; ResizeBitmap acts only on Rotate90,
        /// Rotate180 and Rotate270 and treats every other value like Normal.
        /// </summary>
        public enum ExifOrientation
        {
            Undefined = 0,
            Normal = 1,
            FlipHorizontal = 2,
            Rotate180 = 3,
            FlipVertical = 4,
            Transpose = 5,
            Rotate90 = 6,
            Transverse = 7,
            Rotate270 = 8
        }

        public string ResizeAndSaveThumbnail(byte[] bytes, string recipeUid, string photoFilename)
        {
            // For a 1000x500 image: ratio 280/500 = 0.56 gives 560x280, which is cropped to a
            // centered 280x280. An image no larger than 280 on both sides keeps its size and is
            // not cropped.
            return ResizeAndSaveBytes(bytes, recipeUid, 280, ImageScaleType.AspectFill, photoFilename);
        }

        public string ResizeAndSaveFullSize(byte[] bytes, string recipeUid, string photoFilename, ExifOrientation orientation = ExifOrientation.Normal)
        {
            // For a 4000x3000 image: ratio 2048/4000 = 0.512 gives 2048x1536, with no crop; the
            // orientation is applied after scaling.
            return ResizeAndSaveBytes(bytes, recipeUid, 2048, ImageScaleType.AspectFit, photoFilename, orientation);
        }

        private string TempPathForPhoto(string recipeUid, string photoFilename)
        {
            // The per-recipe temp folder is created on demand, so writers need not prepare it.
            var tempRecipeDirectory = Path.Combine(Files.TempPhotosDirectory, recipeUid + "/");
            if (!Directory.Exists(tempRecipeDirectory))
            {
                Directory.CreateDirectory(tempRecipeDirectory);
            }
            return Path.Combine(tempRecipeDirectory, photoFilename);
        }

        /// <summary>
        /// The hash is read back from the saved file, so it reflects the compressed JPEG output
        /// rather than the input bytes.
        /// </summary>
        private string GeneratePhotoHash(string finalPath)
        {
            var imageData = File.ReadAllBytes(finalPath);
            return GenerateHash(imageData);
        }

        /// <summary>
        /// Always writes to the recipe's temp folder, so the result must be moved with
        /// MoveFileFromTemp to reach the permanent folder; returns the file's hash.
        /// </summary>
        private string ResizeAndSaveBytes(byte[] bytes, string recipeUid, int maxSide, ImageScaleType scaleType, string photoFilename, ExifOrientation orientation = ExifOrientation.Normal)
        {
            var tempPath = TempPathForPhoto(recipeUid, photoFilename);

            var bitmap = ResizeBitmap(bytes, maxSide, scaleType, orientation);
            SaveBitmap(bitmap, tempPath);

            return GeneratePhotoHash(tempPath);
        }

        /// <summary>
        /// The ratio stays 1 when neither side exceeds maxSize, so images are never enlarged. The
        /// returned ratio is discarded by ResizeBitmap.
        /// </summary>
        private (double newWidth, double newHeight, double ratio) CalculateNewDimensions(ImageScaleType scaleType, int maxSize, double width, double height)
        {
            double ratio = 1;
            if (width > maxSize || height > maxSize)
            {
                if (scaleType == ImageScaleType.AspectFill)
                {
                    // AspectFill scales the shorter side down to maxSize, leaving the longer side
                    // over it for the later crop.
                    ratio = width < height ? maxSize / width : maxSize / height;
                }
                else if (scaleType == ImageScaleType.AspectFit)
                {
                    // AspectFit scales the longer side down to maxSize, so both sides end up
                    // within the bound.
                    ratio = width > height ? maxSize / width : maxSize / height;
                }
                width = Math.Round(width * ratio);
                height = Math.Round(height * ratio);
            }

            return (width, height, ratio);
        }

        private (int, int, int, int) CalculateRect(int maxSize, double width, double height)
        {
            // Centers the crop on any side longer than maxSize; maxSize / 2 is integer division.
            // For 560x280 at 280 the result is (140, 0, 280, 280).
            double x = width > maxSize ? width / 2 - maxSize / 2 : 0;
            double y = height > maxSize ? height / 2 - maxSize / 2 : 0;

            return ((int)x, (int)y, Math.Min(maxSize, (int)width), Math.Min(maxSize, (int)height));
        }

        private void SaveBitmap(Bitmap bitmap, string path)
        {
            using (FileStream outFileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // JPEG at quality 90; Recycle frees the pixels right after, so the bitmap cannot
                // be used once this returns.
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, outFileStream);
                bitmap.Recycle();
            }
        }

        /// <summary>
        /// Decodes, scales, rotates and then crops; cropping follows rotation so that the centered
        /// rectangle uses the rotated dimensions.
        /// </summary>
        private Bitmap ResizeBitmap(byte[] bitmapBytes, int maxSize, ImageScaleType scaleType, ExifOrientation orientation = ExifOrientation.Normal)
        {
            var bitmap = BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length);
            // Clears only this method's reference; the caller's array is not affected.
            bitmapBytes = null;
            var (newWidth, newHeight, _) = CalculateNewDimensions(scaleType, maxSize, bitmap.Width, bitmap.Height);

            var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, (int)newWidth, (int)newHeight, true);
            // CreateScaledBitmap can return the same instance when the size is unchanged, so the
            // original is recycled only when a new bitmap was made.
            if (resizedBitmap != bitmap)
            {
                bitmap.Recycle(); // Recycle the original bitmap to free up memory if a resized version was created
                bitmap.Dispose();
                bitmap = null;
            }

            var matrix = new Matrix();

            int rotationAmount = 0;
            if (orientation == ExifOrientation.Rotate90)
            {
                rotationAmount = 90;
            }
            else if (orientation == ExifOrientation.Rotate180)
            {
                rotationAmount = 180;
            }
            else if (orientation == ExifOrientation.Rotate270)
            {
                rotationAmount = 270;
            }

            // PostRotate(0) leaves the matrix as identity, and a rotated copy is only created when
            // the amount is nonzero.
            matrix.PostRotate(rotationAmount);
            if (rotationAmount != 0)
            {
                var tempBitmap = resizedBitmap;
                // The source rectangle covers the whole scaled bitmap; a 90 or 270 rotation swaps
                // its sides, so 560x280 becomes 280x560, which is why the size is read back before
                // cropping.
                resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, (int)newWidth, (int)newHeight, matrix, true);

                if (resizedBitmap != tempBitmap)
                {
                    tempBitmap.Recycle(); // Recycle the unrotated bitmap to free up memory if a rotated version was created
                    tempBitmap.Dispose();
                }
                newWidth = resizedBitmap.Width;
                newHeight = resizedBitmap.Height;
            }

            if (scaleType == ImageScaleType.AspectFill)
            {
                // Only AspectFill can leave a side above maxSize; AspectFit output is already
                // within bounds and is never cropped.
                if (newWidth > maxSize || newHeight > maxSize)
                {
                    var (x, y, w, h) = CalculateRect(maxSize, newWidth, newHeight);
                    var finalBitmap = Bitmap.CreateBitmap(resizedBitmap, x, y, w, h);
                    if (finalBitmap != resizedBitmap)
                    {
                        resizedBitmap.Recycle(); // Recycle resizedBitmap to free up memory if a cropped version is created
                        resizedBitmap.Dispose();
                    }

                    return finalBitmap;
                }
            }

            return resizedBitmap;
        }
    }
}
