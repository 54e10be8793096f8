/*
 * RecipePhoto is a SyncEntity linked to a recipe by RecipeUid. Its Filename is fixed at
 * construction from Uid. Deletion cancels any download in progress, then marks or removes the
 * record and removes the file. Pixel size and byte count are read lazily through PhotoManager and
 * formatted together by Metadata.
 */
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;

namespace Paprika.Shared.Models
{
	public class RecipePhoto : SyncEntity
	{
		public string Name { get; set; }
		public long OrderFlag { get; set; }
		public string Filename { get; set; }
		public string PhotoHash { get; set; }
		public string RecipeUid { get; set; }
		public string DownloadErrorMessage { get; set; }
		public bool IsDownloaded { get; set; }
		public bool IsDownloadErrored { get; set; }
		public bool IsUploaded { get; set; }
		public bool IsPendingDeletion { get; set; }
		public RecipePhoto() : base()
		{
			// Uid is already set by the base constructor, giving "<Uid>.jpg". Assigning Uid later
			// does not change Filename.
			Filename = Uid + ".jpg";
		}

		public override OrderedDictionary ToDictionary()
		{
			return new OrderedDictionary
			{
				{ "uid", Uid },
				{ "filename", Filename },
				{ "name", Name },
				{ "deleted", Status == SyncEntityStatus.Deleted },
				{ "order_flag", OrderFlag },
				{ "recipe_uid", RecipeUid },
				{ "hash", PhotoHash }
			};
		}

		/// <summary>
		/// A synced photo is only marked deleted and keeps its file. An unsynced one loses its
		/// file, and its row as well when Id is not 0, since 0 means it was never saved.
		/// </summary>
		public override void DeleteEntity()
		{
			if (PhotoManager.Shared.IsDownloadingPhoto(this))
			{
				PhotoManager.Shared.CancelPhotoDownload(this);
			}
			if (IsSynced)
			{
				Repository.RecipePhotos.MarkDeleted(this);
			}
			else
			{
				if (Id != 0)
				{
					Repository.RecipePhotos.Delete(this);
				}
				PhotoManager.Shared.DeletePhotoFile(this);
			}
		}

		public override void DeleteEntityFromSync()
		{
			if (PhotoManager.Shared.IsDownloadingPhoto(this))
			{
				PhotoManager.Shared.CancelPhotoDownload(this);
			}
			Repository.RecipePhotos.Delete(this);
			PhotoManager.Shared.DeletePhotoFile(this);
		}

		private int width = 0;
		private int height = 0;
		public (int, int) Size
		{
			get
			{
				// Zero means unknown. The size is read only once the photo is downloaded; a photo
				// that still reads as 0x0 is read again on each call.
				if (width == 0 && height == 0 && IsDownloaded)
				{
					var size = PhotoManager.Shared.GetWidthAndHeight(this);
					width = size.Item1;
					height = size.Item2;
				}
				return (width, height);
			}
		}

		public int ByteCount
		{
			get
			{
				// Cached like Size: a zero count is read again on each access while IsDownloaded
				// is true.
				if (_byteCount == 0 && IsDownloaded)
				{
					var data = PhotoManager.Shared.ReadRecipePhoto(this);
					_byteCount = data?.Length ?? 0;
				}
				return _byteCount;
			}
		}
		public string Metadata
		{
			get
			{
				var pieces = new System.Collections.Generic.List<string>();
				string sizeInfo = "0KB";
				if (ByteCount != 0)
				{
					// Example: 1572864 bytes shows "1.50MB", 2048 bytes shows "2KB", and 0 bytes
					// stays "0KB"; N2 and N0 use the current culture.
					const double MEGABYTE = 1024.0 * 1024.0;
					const double KILOBYTE = 1024.0;
					if (ByteCount >= MEGABYTE)
					{
						var mb = ByteCount / MEGABYTE;
						sizeInfo = mb.ToString("N2") + "MB";
					}
					else
					{
						sizeInfo = (ByteCount / KILOBYTE).ToString("N0") + "KB";
					}
				}

				pieces.Add(sizeInfo);
				var dimensionsInfo = "0px";
				var (width, height) = this.Size;
				// Both dimensions must be non-zero. Example result: "2KB 800x600px".
				if (width != 0 && height != 0)
				{
					dimensionsInfo = $"{width}x{height}px";
				}
				pieces.Add(dimensionsInfo);
				return string.Join(" ", pieces);
			}
		}

		int _byteCount;
	}
}
