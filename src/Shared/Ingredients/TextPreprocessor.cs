/*
 * Static helpers that rewrite ingredient text: Normalize maps fraction slashes and dashes to
 * ASCII, and Preprocess trims bullet characters and replaces trademark signs and curly quotes.
 */
using System.Text.RegularExpressions;

namespace Paprika.Shared.Ingredients;

public class TextPreprocessor
{
	protected static char[] CharactersToTrim = ['+', '-', '–', '—', '_', '•', '·', '*', '#'];

	public static string Normalize(string text)
	{
		return Regex.Replace(Regex.Replace(text, "⁄", "/"), @"[-–—]", "-");
	}

	public static string Preprocess(string text)
	{
		return Regex.Replace(Regex.Replace(Regex.Replace(text.Trim(CharactersToTrim), "[®™]", ""), "[’‘`]", "'"), "[“”]", "\"");
	}
}
