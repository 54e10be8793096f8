/*
 * Android file helpers: paths under the app's personal folder, the public Downloads folder and an
 * external cache Attachments folder; reading and unzipping resources embedded in the executing
 * assembly; hashing a file with SHA-256; and asking the media scanner to index files.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System.IO;
using System.Security.Cryptography;
using System;
using System.IO.Compression;
using Paprika.Shared.Extensions;
using Environment = Android.OS.Environment;

namespace Paprika.Shared.Utils {
	internal class Files
	{
        public static string LocalDataDirectory => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        public static string DatabaseDirectory => Path.Combine(LocalDataDirectory, "Database");
        public static string PhotosDirectory => Path.Combine(LocalDataDirectory, "Photos");
        public static string TempPhotosDirectory => Path.Combine(LocalDataDirectory, "TempPhotos");
        public static string DownloadsDirectory => Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).Path;
        public static string AttachmentsDirectory => Path.Combine(global::Android.App.Application.Context.ExternalCacheDir.Path, "Attachments");
        
        /// <summary>
        /// Turns a slash path into a manifest resource name, so "Data/a.txt" becomes
        /// "Paprika.Android.Resources.Data.a.txt". GetManifestResourceStream returns null when no
        /// such resource exists.
        /// </summary>
        public static Stream GetResourceStream(string filename)
        {
	        filename = filename.Replace("/", ".");
	        var assetPath = "Paprika.Android.Resources." + filename;
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            return assembly.GetManifestResourceStream(assetPath);
        }

        /// <summary>
        /// Reads the whole resource as text. The name must match an embedded resource, since a null
        /// stream cannot be read.
        /// </summary>
        public static string ReadString(string filename)
        {
	        using (var stream = GetResourceStream(filename))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static string Authority = "com.garletro.paprika.android.v3.fileprovider";
        
        public static void UnzipToDirectory(string zipFilename, string destDir)
        {
	        using (var stream = GetResourceStream(zipFilename))
            using (var zipArchive = new ZipArchive(stream))
            {
                zipArchive.UnzipToDirectory(destDir);
            }
        }

        /// <summary>
        /// Reads the file through a 100000-byte buffer and returns the hash as 64 uppercase hex
        /// characters without dashes.
        /// </summary>
        public static string SHA256(string filename)
        {
	        using (var bufferedStream = new BufferedStream(System.IO.File.OpenRead(filename), 100000))
	        {
		        return BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(bufferedStream)).Replace("-", string.Empty);
	        }
        }
        
        /// <summary>
        /// Broadcasts a media-scanner request for one file through the application context.
        /// </summary>
        public static void ScanFile(string filename)
        {
	        var scanFileIntent = new Intent(Intent.ActionMediaScannerScanFile);
	        var scannedFile = global::Android.Net.Uri.FromFile(new Java.IO.File(filename));
	        scanFileIntent.SetData(scannedFile);
	        global::Android.App.Application.Context.SendBroadcast(scanFileIntent);
        }
        
        /// <summary>
        /// Scans only the files directly in dir; subdirectories are not entered.
        /// </summary>
        public static void ScanDirectory(string dir)
        {
	        var files = System.IO.Directory.EnumerateFiles(dir);
	        foreach (var file in files)
	        {
		        ScanFile(file);
	        }
        }
	}
}
