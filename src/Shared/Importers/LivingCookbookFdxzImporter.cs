/*
 * Reads the zipped Living Cookbook format. Parse opens Data.xml from the archive and hands it to
 * the shared XML parser. ParseImage falls back to the archive's "Images/" entry named by FileName
 * when there is no inline image. The archive field is usable only while Parse runs.
 */
using System.IO;
using System.IO.Compression;
using System.Xml;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;

namespace Paprika.Shared.Importers
{
	internal class LivingCookbookFdxzImporter : LivingCookbookImporter
	{
		private ZipArchive archive;

		public override int Parse(Stream stream)
		{
			using var archive = this.archive = new ZipArchive(stream, ZipArchiveMode.Read);
			using var dataFile = archive.GetEntry("Data.xml").Open();
			return ParseDocument(dataFile);
		}

		protected override byte[] ParseImage(XmlReader reader)
		{
			var bytes = base.ParseImage(reader);
			if (bytes == null)
			{
				var filename = reader.GetAttribute("FileName");
				if (filename != null)
				{
					// A missing entry yields null instead of throwing.
					using var file = archive.GetEntry("Images/" + filename)?.Open();
					return file?.ToBytes();
				}
			}
			return bytes;
		}
	}
}
