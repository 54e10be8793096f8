/*
 * Chooses and runs the importer for a file based on the user-selected format and, where a format
 * has several variants, on the file's lowercase extension. Both Import overloads copy the progress
 * callback and cancellation token onto the chosen importer before Parse, then return its new and
 * updated counts. A .paprikarecipe file is sniffed with IsZipFile because it may hold either one
 * recipe or a zip of several.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace Paprika.Shared.Importers
{
	public class PaprikaImporter
	{
		/// <summary>
		/// Declaration order sets the numeric values, and Formats.All lists the formats in that
		/// order.
		/// </summary>
		public enum Format {
			Cookn,
			CopyMeThat,
			LivingCookbook,
			MasterCook,
			MealMaster,
			Paprika,
			Pepperplate,
			YAML,
			MyCookbook
		}

		public Importer.ProgressCallback Callback {
			get;
			set;
		}

		public CancellationToken CancellationToken {
			get;
			set;
		}

		public (int NewRecipes, int UpdatedRecipes) Import (string path, Format format)
		{
			using (var stream = new FileStream (path, FileMode.Open, FileAccess.Read)) {
				// Only the file name is passed on, because its extension drives the choice of
				// importer.
				string filename = Path.GetFileName (path);
				return Import (stream, filename, format);
			}
		}

		public (int NewRecipes, int UpdatedRecipes) Import (Stream stream, string filename, Format format)
		{
			Importer importer = null;
			var ext = Path.GetExtension (filename).ToLower ().TrimStart ('.');
			if (format == Format.Paprika) {
				if (ext.Equals ("paprikarecipe")) {
					if (IsZipFile (stream)) {
						importer = new PaprikaRecipesImporter ();
					} else {
						importer = new PaprikaRecipeImporter ();
					}
				} else if (ext.Equals ("paprikarecipes")) {
					importer = new PaprikaRecipesImporter ();
				}
			}
			else if (format == Format.MasterCook) {
				if (ext.Equals ("mx2")) {
					importer = new MasterCookImporter ();
				} else if (ext.Equals ("mxp")) {
					importer = new MasterCookMxpImporter ();
				} else if (ext.Equals ("mz2")) {
					importer = new MasterCookMz2Importer ();
				}
			} else if (format == Format.YAML) {
				importer = new YamlImporter ();
			} else if (format == Format.LivingCookbook) {
				if (ext.Equals ("fdx")) {
					importer = new LivingCookbookImporter ();
				} else if (ext.Equals ("fdxz")) {
					importer = new LivingCookbookFdxzImporter ();
				}
			} else if (format == Format.MealMaster) {
				importer = new MealMasterImporter ();
			} else if (format == Format.Cookn) {
				importer = new CooknImporter ();
			} else if (format == Format.Pepperplate) {
				if (ext.Equals ("db")) {
					importer = new PepperplateImporter ();
				} else if (ext.Equals ("zip")) {
					importer = new PepperplateZipImporter ();
				}
			} else if (format == Format.CopyMeThat) {
				importer = new CopyMeThatImporter ();
			} else if (format == Format.MyCookbook) {
				importer = new MyCookbookImporter ();
			}

			if (importer != null) {
				importer.CancellationToken = CancellationToken;
				importer.Callback = Callback;
				importer.Parse (stream);

				return (importer.ProcessedRecipes, importer.UpdatedRecipes);
			} else {
				// Reached when a format with several variants gets an extension it does not know,
				// for example MasterCook with "txt".
				throw new Exception(Utils.Localized.FileNotRecognized);
			}
		}

		bool IsZipFile(Stream stream) {
			// A stream that cannot seek cannot be rewound after sniffing, so it is treated as a
			// single recipe.
			if (!stream.CanSeek) {
				return false;
			}

			// This is the ZIP local file header signature, "PK\x03\x04".
			var signature = new byte[] { 0x50, 0x4B, 0x03, 0x04 };
			var sample = new byte[signature.Length];

			int read = stream.Read (sample, 0, sample.Length);
			if (read != sample.Length) {
				return false;
			}

			// Rewinding lets the chosen importer read from the first byte.
			stream.Seek (0, SeekOrigin.Begin);

			return sample.SequenceEqual (signature);
		}
	}
}
