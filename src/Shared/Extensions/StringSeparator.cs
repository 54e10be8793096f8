/*
 * Selects separation of strings by newlines or by whitespace.
 */
namespace Paprika.Shared.Extensions
{
	public enum StringSeparator
	{
		Newlines,
		Whitespace
    }
}
