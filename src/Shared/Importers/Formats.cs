/*
 * Maps each PaprikaImporter.Format value to a display title and its accepted file extensions, and
 * builds file-dialog filter strings from those two lookups. GetFilter combines one format's title
 * and extensions, SupportedFilesFilter joins every format's filter and appends a combined entry,
 * and ForExtension searches the same extension table in reverse. All lists the enum in declared
 * value order, which sets the order of both the filters and ForExtension's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Paprika.Shared.Importers
{
	public static class Formats
	{
		public static string GetTitle(this PaprikaImporter.Format format) {
			switch (format) {
			case PaprikaImporter.Format.Paprika:
				return "Paprika";
			case PaprikaImporter.Format.YAML:
				return "YAML";
			case PaprikaImporter.Format.MasterCook:
				return "MasterCook";
			case PaprikaImporter.Format.MealMaster:
				return "MealMaster";
			case PaprikaImporter.Format.Pepperplate:
				return "Pepperplate";
			case PaprikaImporter.Format.CopyMeThat:
				return "Copy Me That";
			case PaprikaImporter.Format.Cookn:
				return "Cook'n";
			case PaprikaImporter.Format.LivingCookbook:
				return "Living Cookbook";
			case PaprikaImporter.Format.MyCookbook:
				return "My Cookbook";
			}
			// Reached only for a numeric value not named in the enum.
			return null;
		}

		/// <summary>
		/// Extensions are lowercase and have no leading dot; "zip" belongs to both Pepperplate and
		/// CopyMeThat.
		/// </summary>
		public static string[] GetFileExtensions(this PaprikaImporter.Format format) {
			switch (format) {
			case PaprikaImporter.Format.Paprika:
				return new string[]{ "paprikarecipe", "paprikarecipes" };
			case PaprikaImporter.Format.YAML:
				return new string[]{ "yml" };
			case PaprikaImporter.Format.MasterCook:
				return new string[]{ "mx2", "mxp", "mz2" };
			case PaprikaImporter.Format.MealMaster:
				return new string[]{ "mmf" };
			case PaprikaImporter.Format.Pepperplate:
				return new string[]{ "zip", "db" };
			case PaprikaImporter.Format.CopyMeThat:
				return new string[]{ "zip" };
			case PaprikaImporter.Format.Cookn:
				return new string[]{ "dvo" };
			case PaprikaImporter.Format.LivingCookbook:
				return new string[]{ "fdx", "fdxz" };
			case PaprikaImporter.Format.MyCookbook:
				return new string[]{ "mcb" };
			}

			return new string[0];
		}

		public static string GetFilter(this PaprikaImporter.Format format) {
			string title = format.GetTitle ();
			string[] extensions = format.GetFileExtensions ();
			// For Paprika this yields "Paprika|*.paprikarecipe;*.paprikarecipes": the title, a
			// pipe, then semicolon-separated wildcards.
			string filter = String.Join (";", extensions.Select (x => "*." + x));

			return title + "|" + filter;
		}

		public static List<PaprikaImporter.Format> ForExtension(string extension) {
			// Matching is exact and case-sensitive, so pass a lowercase extension without the dot;
			// "zip" returns CopyMeThat then Pepperplate, and an unknown extension gives an empty
			// list.
			return All.Where (o => o.GetFileExtensions().Contains(extension)).ToList ();
		}

		public static List<PaprikaImporter.Format> All {
			get {
				return Enum.GetValues (typeof(PaprikaImporter.Format)).Cast<PaprikaImporter.Format> ().ToList ();
			}
		}

		public static string SupportedFilesFilter {
			get {
				string individualFilters = String.Join ("|", All.Select (o => o.GetFilter ()));
				// A shared extension such as "zip" appears once per format in this combined list.
				string extensions = String.Join (";", All.SelectMany (o => o.GetFileExtensions ().Select (b => "*." + b)));

				return individualFilters + "|All Supported Files|" + extensions;
			}
		}
	}
}
