// Stand-in for Mono.Android's Android.Print: a print job writes what would print (the HTML) into Print/ of the data folder.
using System;
using System.IO;

namespace Android.Print
{
	public class PrintDocumentAdapter : Java.Lang.Object
	{
		internal Func<string> Html;
	}
	public class PrintJob : Java.Lang.Object { public string Path { get; internal set; } }
	public class PrintManager : Java.Lang.Object
	{
		/// <summary>
		/// Android opens the system print dialog and drives the adapter's layout and write
		/// callbacks. This stub does neither: it writes the adapter's HTML to Print/&lt;job
		/// name&gt;.html under the data folder, with characters not allowed in file names removed.
		/// It logs the media size and orientation and returns at once with the file's path.
		/// </summary>
		public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
		{
			var dir = System.IO.Path.Combine(Android.OS.Environment.DataFolder, "Print");
			Directory.CreateDirectory(dir);
			var name = string.Concat((printJobName ?? "print").Split(System.IO.Path.GetInvalidFileNameChars()));
			var path = System.IO.Path.Combine(dir, name + ".html");
			File.WriteAllText(path, documentAdapter.Html?.Invoke() ?? "");
			Console.WriteLine($"[print] \"{printJobName}\" {attributes?.GetMediaSize()?.Id} {(attributes?.GetMediaSize()?.IsPortrait == false ? "landscape" : "portrait")} → {path}");
			return new PrintJob { Path = path };
		}
	}
	public class PrintAttributes : Java.Lang.Object
	{
		MediaSize mediaSize; Margins minMargins;
		public MediaSize GetMediaSize() => mediaSize;
		public Margins GetMinMargins() => minMargins;
		public class Builder : Java.Lang.Object
		{
			readonly PrintAttributes a = new PrintAttributes();
			public Builder SetMediaSize(MediaSize mediaSize) { a.mediaSize = mediaSize; return this; }
			public Builder SetMinMargins(Margins margins) { a.minMargins = margins; return this; }
			public PrintAttributes Build() => a;
		}
		public class Margins : Java.Lang.Object
		{
			public Margins(int leftMils, int topMils, int rightMils, int bottomMils) { LeftMils = leftMils; TopMils = topMils; RightMils = rightMils; BottomMils = bottomMils; }
			public int LeftMils { get; } public int TopMils { get; } public int RightMils { get; } public int BottomMils { get; }
			public static Margins NoMargins { get; } = new Margins(0, 0, 0, 0);
		}
		public class MediaSize : Java.Lang.Object
		{
			MediaSize(string id, int w, int h) { Id = id; WidthMils = w; HeightMils = h; }
			public string Id { get; }
			public int WidthMils { get; }
			public int HeightMils { get; }
			public bool IsPortrait => HeightMils >= WidthMils;
			public MediaSize AsPortrait() => IsPortrait ? this : new MediaSize(Id, HeightMils, WidthMils);
			public MediaSize AsLandscape() => !IsPortrait ? this : new MediaSize(Id, HeightMils, WidthMils);
			public static MediaSize NaLetter { get; } = new MediaSize("NA_LETTER", 8500, 11000);
			public static MediaSize NaLegal { get; } = new MediaSize("NA_LEGAL", 8500, 14000);
			public static MediaSize IsoA4 { get; } = new MediaSize("ISO_A4", 8270, 11690);
			public static MediaSize IsoA5 { get; } = new MediaSize("ISO_A5", 5830, 8270);
			public static MediaSize IsoA6 { get; } = new MediaSize("ISO_A6", 4130, 5830);
			public static MediaSize NaIndex3x5 { get; } = new MediaSize("NA_INDEX_3X5", 3000, 5000);
			public static MediaSize NaIndex4x6 { get; } = new MediaSize("NA_INDEX_4X6", 4000, 6000);
			public static MediaSize UnknownPortrait { get; } = new MediaSize("UNKNOWN_PORTRAIT", 1, int.MaxValue);
			public static MediaSize UnknownLandscape { get; } = new MediaSize("UNKNOWN_LANDSCAPE", int.MaxValue, 1);
		}
	}
}
