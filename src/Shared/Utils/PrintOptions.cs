/*
 * Extension methods that turn the print option enums into titles for the print screen and into
 * sizes and CSS strings for printing. Each static class pairs an All list with GetTitle, and some
 * also add a size or CSS value. Values that a switch does not match fall to its default branch.
 */
using System;
using System.Collections.Generic;

namespace Paprika.Shared.Utils
{
	/// <summary>
	/// Titles and sizes for the print options; each All list is the order the print screen shows.
	/// </summary>
	public static class FontSizes
	{
		public static List<FontSize> All = new List<FontSize> { FontSize.Tiny, FontSize.Small, FontSize.Medium, FontSize.Large, FontSize.ExtraLarge };

		public static string GetTitle(this FontSize size)
		{
			switch (size)
			{
				case FontSize.Tiny: return Localized.TinyFont;
				case FontSize.Small: return Localized.SmallFont;
				case FontSize.Large: return Localized.LargeFont;
				case FontSize.ExtraLarge: return Localized.ExtraLargeFont;
				// Medium and any undefined value both land here.
				default: return Localized.MediumFont;
			}
		}

		/// <summary>The setting holds the enum name (or its number); anything else means Medium.</summary>
		public static FontSize Parse(string value)
		{
			// Parsing ignores case and also accepts numeric strings, so IsDefined is needed to
			// turn an out-of-range number into Medium. Null or empty text also gives Medium.
			return Enum.TryParse(value, true, out FontSize size) && Enum.IsDefined(typeof(FontSize), size) ? size : FontSize.Medium;
		}

		/// <summary>Screen text size in points, two apart per step; Medium is 15.</summary>
		public static double GetDisplaySize(this FontSize size)
		{
			// Uses the enum's underlying number n as 11 + 2n, so n = 0 gives 11 and n = 2 gives
			// 15.
			return 11 + 2 * (int)size;
		}

		/// <summary>Printed text size in points, two apart per step; Medium is 12.</summary>
		public static int GetPrintSize(this FontSize size)
		{
			// Print size is 8 + 2n, so for any value it is 3 points below the display size; n = 2
			// gives 12.
			return 8 + 2 * (int)size;
		}
	}

	public static class PaperSizes
	{
		public static List<PaperSize> All = new List<PaperSize> { PaperSize.Letter, PaperSize.Legal, PaperSize.A4, PaperSize.A5, PaperSize.A6 };

		public static string GetTitle(this PaperSize size)
		{
			// The enum name is shown as it is, not localized.
			return size.ToString();
		}

		/// <summary>The CSS @page size keyword.</summary>
		public static string GetSizeHtml(this PaperSize size)
		{
			// Letter and Legal become the lowercase CSS keywords "letter" and "legal". The A sizes
			// keep their names, such as "A4", which CSS accepts because its keywords ignore case.
			return size == PaperSize.Letter || size == PaperSize.Legal ? size.ToString().ToLower() : size.ToString();
		}
	}

	public static class Orientations
	{
		public static List<Orientation> All = new List<Orientation> { Orientation.Portrait, Orientation.Landscape };

		public static string GetTitle(this Orientation orientation)
		{
			// Anything other than Landscape is titled Portrait.
			return orientation == Orientation.Landscape ? Localized.Landscape : Localized.Portrait;
		}

		public static string GetString(this Orientation orientation)
		{
			// Same split as GetTitle, in the lowercase form that CSS uses.
			return orientation == Orientation.Landscape ? "landscape" : "portrait";
		}
	}

	public static class CardSizes
	{
		public static List<CardSize> All = new List<CardSize> { CardSize.Card3x5, CardSize.Card35x5, CardSize.Card4x6, CardSize.Card5x7 };

		public static string GetTitle(this CardSize size)
		{
			// The title is built from the dimensions, e.g. Card35x5 gives "3.5 x 5 in". The
			// doubles are formatted in the current culture, so some cultures show "3,5".
			var (height, width) = size.GetDimensions();
			return $"{height} x {width} in";
		}

		/// <summary>Card height and width in inches (landscape cards: the width is the long side).</summary>
		public static (double height, double width) GetDimensions(this CardSize size)
		{
			switch (size)
			{
				case CardSize.Card3x5: return (3, 5);
				case CardSize.Card35x5: return (3.5, 5);
				case CardSize.Card5x7: return (5, 7);
				// Card4x6 and any undefined value both give 4 by 6.
				default: return (4, 6);
			}
		}
	}

	public static class ThumbnailSizes
	{
		public static List<ThumbnailSize> All = new List<ThumbnailSize> { ThumbnailSize.Small, ThumbnailSize.Medium, ThumbnailSize.Large };

		public static string GetTitle(this ThumbnailSize size)
		{
			// Only Medium has a localized title; Small and Large show their enum names.
			return size == ThumbnailSize.Medium ? Localized.Medium : size.ToString();
		}

		/// <summary>Thumbnail width as a CSS length.</summary>
		public static string GetSize(this ThumbnailSize size)
		{
			switch (size)
			{
				case ThumbnailSize.Small: return "1in";
				case ThumbnailSize.Large: return "2.5in";
				// Medium and any undefined value give 1.75in.
				default: return "1.75in";
			}
		}
	}

	public static class PhotoSizes
	{
		public static List<PhotoSize> All = new List<PhotoSize> { PhotoSize.Small, PhotoSize.Medium, PhotoSize.Large, PhotoSize.Full };

		public static string GetTitle(this PhotoSize size)
		{
			return size == PhotoSize.Medium ? Localized.Medium : size.ToString();
		}

		/// <summary>Largest width of an inline photo as a CSS length.</summary>
		public static string GetSize(this PhotoSize size)
		{
			switch (size)
			{
				case PhotoSize.Small: return "2in";
				case PhotoSize.Large: return "5in";
				// Full fills the width of the containing element instead of using a fixed length.
				case PhotoSize.Full: return "100%";
				default: return "3.5in";
			}
		}
	}

	public static class PageTypes
	{
		public static List<PageType> All = new List<PageType> { PageType.FullPage, PageType.IndexCards, PageType.IndexCardSheets };

		public static string GetTitle(this PageType type)
		{
			switch (type)
			{
				case PageType.IndexCards: return Localized.IndexCards;
				case PageType.IndexCardSheets: return Localized.IndexCardSheets;
				// FullPage and any undefined value fall here.
				default: return Localized.FullPage;
			}
		}
	}

	public static class DividerTypes
	{
		public static List<DividerType> All = new List<DividerType> { DividerType.Line, DividerType.PageBreak };

		public static string GetTitle(this DividerType type)
		{
			// These titles are fixed English text, unlike the localized titles above.
			return type == DividerType.PageBreak ? "Page Break" : "Line";
		}
	}

	public static class LayoutTypes
	{
		public static List<LayoutType> All = new List<LayoutType> { LayoutType.OneColumn, LayoutType.TwoColumns, LayoutType.TwoColumnsWrap };

		public static string GetTitle(this LayoutType type)
		{
			switch (type)
			{
				case LayoutType.TwoColumns: return "Two Columns";
				case LayoutType.TwoColumnsWrap: return "Two Columns (Wrap)";
				default: return "One Column";
			}
		}
	}

	public static class PhotoTypes
	{
		public static List<PhotoType> All = new List<PhotoType> { PhotoType.ThumbnailOnly, PhotoType.AllPhotos, PhotoType.None };

		public static string GetTitle(this PhotoType type)
		{
			// ThumbnailOnly and any undefined value fall here.
			switch (type)
			{
				case PhotoType.AllPhotos: return "All Photos";
				case PhotoType.None: return Localized.None;
				default: return "Thumbnail Only";
			}
		}
	}

	public static class ThumbnailPositions
	{
		public static List<ThumbnailPosition> All = new List<ThumbnailPosition> { ThumbnailPosition.Left, ThumbnailPosition.Right };

		public static string GetTitle(this ThumbnailPosition position)
		{
			return position.ToString();
		}
	}
}
