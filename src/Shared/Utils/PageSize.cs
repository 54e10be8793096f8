/*
 * Declares paper, index card and thumbnail sizes and HTML output types; Normal has the same value
 * as Print.
 */
namespace Paprika.Shared.Utils
{
	public enum PaperSize
	{
		Letter,
		Legal,
		A4,
		A5,
		A6
	}

	public enum CardSize
	{
		Card3x5,
		Card35x5,
		Card4x6,
		Card5x7
	}

	public enum ThumbnailSize
	{
		Small,
		Medium,
		Large
	}

	public enum HtmlType
	{
		Print,
		Email,
		Export,
		Normal = Print
    }
}
