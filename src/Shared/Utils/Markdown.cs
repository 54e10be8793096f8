/*
 * Emphasis start and end markers, plus divider types; NextPage has the same value as PageBreak.
 */
namespace Paprika.Shared.Utils
{
	public enum EmphasisType
	{
		StartBold,
		EndBold,
		StartItalics,
		EndItalics
	}

	public enum DividerType
	{
		PageBreak,
		Line,
		NextPage = PageBreak
	}
}
