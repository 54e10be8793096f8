/*
 * Extracts every archive entry under destDir, or under the current directory when destDir is empty
 * or null. It first checks that each entry's resolved path stays inside the target, then creates
 * directories as needed and overwrites existing files.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Paprika.Shared.Extensions
{
    public static class ZipArchiveExtensions
    {
        public static void UnzipToDirectory(this ZipArchive archive, string destDir)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(destDir) ? "." : destDir);
            // The trailing separator stops a sibling such as "/out2/x" from passing the prefix
            // check for "/out".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = Path.GetFullPath(Path.Combine(destDir ?? string.Empty, file.FullName));
                if (!completeFileName.StartsWith(basePath, StringComparison.Ordinal))
                {
                    // Entries before the rejected one are already extracted when this throws.
                    throw new IOException("Archive entry is outside the target directory: " + file.FullName);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));

                // Entry names ending in a separator have an empty file name and stand for a
                // directory.
                if (Path.GetFileName(completeFileName).Length == 0)
                {
                    // if it is a directory:
                    Directory.CreateDirectory(completeFileName);
                }
                else
                {
                    using (var fileStream = new FileStream(completeFileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, false))
                    using (var stream = file.Open())
                    {
                        stream.CopyTo(fileStream);
                    }

                    Utils.Files.ScanFile(completeFileName);
                }
            }
        }
    }
}
