/*
 * Opens a MasterCook MZ2 zip archive and passes every entry whose name ends in mx2, in any case,
 * to the inherited ParseDocument. The open archive is kept in a field so that ParseImage can read
 * image entries by name while parsing runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
	internal class MasterCookMz2Importer: MasterCookImporter
	{
		ZipArchive archive;

		public override int Parse (Stream stream)
		{
            // Entry names are decoded as ISO-8859-1. Because leaveOpen is false, disposing the
            // archive also closes the caller's stream.
            using (var zip = this.archive = new ZipArchive(stream, ZipArchiveMode.Read, false, Encoding.GetEncoding("ISO-8859-1")))
            {
				foreach (var entry in archive.Entries) {
                    if (entry.Name.ToLower().EndsWith("mx2"))
                    {
                        using (var item = entry.Open())
                        {
                            ParseDocument(item);
                        }
                    }
                }
            }

		    return ProcessedRecipes;
		}

	    protected override byte[] ParseImage(string imageFilename)
        {
            try
            {
                if (string.IsNullOrEmpty(imageFilename))
                    return null;

                var entry = archive.GetEntry(imageFilename);
				using (var stream = entry.Open())
				{
					return stream.ToBytes();
				}
            }
            catch (Exception ex)
            {
                // Any failure, including a name with no matching entry, is logged and yields null.
                Log.Error("Mastercook MZ2 image could not be parsed.", ex);
                return null;
            }
        }
	}
}
