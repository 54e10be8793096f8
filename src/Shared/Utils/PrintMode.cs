/*
 * Declares print layout choices: orientation, photo size, page type, column layout, font size and
 * thumbnail position. SingleColumn has the same value as OneColumn, so either name selects the
 * one-column layout.
 */
namespace Paprika.Shared.Utils
{
	public enum Orientation
	{
		Portrait,
		Landscape
	}

	public enum PhotoSize
	{
		Small,
		Medium,
		Large,
		Full
    }

	public enum PageType
	{
		FullPage,
		IndexCards,
		IndexCardSheets
    }

	public enum LayoutType
	{
		OneColumn,
		TwoColumns,
		TwoColumnsWrap,
		SingleColumn = OneColumn
    }

	public enum FontSize
	{
		Tiny,
		Small,
		Medium,
		Large,
		ExtraLarge
    }

	public enum ThumbnailPosition
	{
		Left,
		Right
    }

}
