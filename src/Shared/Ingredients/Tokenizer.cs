/*
 * Splits ingredient text into tokens one character at a time. Tokenize resets all instance state,
 * classifies each character and, looking up to two characters back and one ahead, either extends
 * the current token or closes it through SaveToken and starts another. Numbers with separators,
 * words with apostrophes, and emphasis and bracket markers stay with their words. All state lives
 * in fields, so one instance handles one text at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients;

public class CharTokenizer
{
	protected static char[] NumberPunctuation = [',', '.', '/'];
	protected static char DecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()[0];

	protected int Index = 0;
	/// <summary>
	/// True until the first SaveToken, which carries the text's leading whitespace into the next
	/// token.
	/// </summary>
	protected bool First = true;

	protected Token Current = new("", "", "", "", "", "");
	protected List<Token> Tokens = [];
	protected List<char> Chars = [];
	protected Dictionary<char, CharType> Types = [];

	/// <summary>
	/// Out-of-range offsets give null, so look-behind at the start and look-ahead at the end match
	/// no type.
	/// </summary>
	protected char? CharAt(int offset = 0)
	{
		var index = Index + offset;
		if (index < 0 || index >= Chars.Count)
		{
			return null;
		}
		return Chars[index];
	}

	protected CharType? TypeAt(int offset = 0)
	{
		var character = CharAt(offset);
		return GetType(character);
	}

	/// <summary>
	/// Punctuation is tested before letters, and characters fitting no category count as letters;
	/// results are cached in Types.
	/// </summary>
	protected CharType? GetType(char? character)
	{
		if (character == null)
		{
			return null;
		}
		var ch = (char)character;
		var type = Types.Get(ch);
		if (type != CharType.Unknown)
		{
			return type;
		}

		if (Char.IsDigit(ch))
		{
			type = CharType.Digit;
		}
		else if (ch.IsPunct())
		{
			type = CharType.Punctuation;
		}
		else if (Char.IsLetter(ch))
		{
			type = CharType.Letter;
		}
		else if (Char.IsWhiteSpace(ch))
		{
			type = CharType.Space;
		}
		else if (ch.IsFraction())
		{
			type = CharType.Fraction;
		}
		else
		{
			type = CharType.Letter;
		}

		Types[ch] = type;
		return type;
	}

	private bool IsValid()
	{
		return Index >= 0 && Index < Chars.Count;
	}

	public List<Token> Tokenize(string text)
	{
		Chars = [.. text.ToCharArray()];
		Tokens = [];
		Current = new("", "", "", "", "", "");
		Index = 0;
		First = true;
		while (IsValid())
		{
			char? character = this.CharAt();
			char ch = character.Value;
			var type = GetType(ch);
			switch (type)
			{
				case CharType.Digit:
					// Digits following a digit, a ',', '.' or '/' after a digit, the decimal separator,
					// or an emphasis or bracket opener extend the current token.
					if (TypeAt(-1) == CharType.Digit)
					{
						Current.AddChar(ch);
					}
					else if (CharAt(-1) is char sep && NumberPunctuation.Contains(sep) && TypeAt(-2) == CharType.Digit)
					{
						// In "1.5", '.' already joined because digits surround it, so '5' joins
						// too, giving one token "1.5".
						Current.AddChar(ch);
					}
					else if (CharAt(-1) == DecimalSeparator)
					{
						Current.AddChar(ch);
					}
					else if (CharAt(-1) == '*' || CharAt(-1) == '_' || CharAt(-1) == '[')
					{
						Current.AddChar(ch);
					}
					else
					{
						SaveToken(ch);
					}
					break;
				case CharType.Letter:
					if (TypeAt(-1) == CharType.Letter)
					{
						Current.AddChar(ch);
					}
					else if (CharAt(-1) == '\'')
					{
						Current.AddChar(ch);
					}
					else if (CharAt(-1) == '*' || CharAt(-1) == '_' || CharAt(-1) == '[')
					{
						Current.AddChar(ch);
					}
					else if (Current.LeadingSpace.Length > 0)
					{
						// A token holding only leading whitespace takes the letter instead of
						// being closed, so that whitespace is not dropped.
						Current.AddChar(ch);
					}
					else
					{
						SaveToken(ch);
					}
					break;
				case CharType.Space:
					// Whitespace before text becomes leading space; after text it ends the token,
					// so further spaces go to the next token.
					if (Current.Text.Length == 0)
					{
						Current.AddLeadingSpace(ch);
					}
					else
					{
						Current.AddTrailingSpace(ch);
						SaveToken();
					}
					break;
				case CharType.Punctuation:
					if (ch == '-')
					{
						// A hyphen touching a letter on one side and no space on the other is
						// passed to AddChar as its second argument and closes the token, so
						// "low-fat" gives "low" and "fat"; other hyphens stand alone.
						if (TypeAt(-1) == CharType.Letter && TypeAt(1) != CharType.Space)
						{
							Current.AddChar(null, ch);
							SaveToken();
						}
						else if (TypeAt(1) == CharType.Letter && TypeAt(-1) != CharType.Space)
						{
							Current.AddChar(null, ch);
							SaveToken();
						}
						else
						{
							SaveToken(ch);
						}
					}
					else if (NumberPunctuation.Contains(ch))
					{
						if (TypeAt(-1) == CharType.Digit && TypeAt(1) == CharType.Digit)
						{
							Current.AddChar(ch);
						}
						else
						{
							SaveToken(ch);
						}
					}
					else if (ch == '\'')
					{
						if (TypeAt(-1) == CharType.Letter || TypeAt(1) == CharType.Letter)
						{
							Current.AddChar(ch);
						}
						else
						{
							SaveToken(ch);
						}
					}
					else if (ch == '*' || ch == '_')
					{
						var prevChar = CharAt(-1);
						var nextChar = CharAt(1);
						// before means the marker opens emphasis: start, space or punctuation
						// behind, a non-space ahead, empty token. after means it closes emphasis
						// on a token with text. Otherwise it stands alone.
						var before = (prevChar == null || (prevChar?.IsSpace() ?? false) || (prevChar?.IsPunct() ?? false)) && nextChar != null && !(nextChar?.IsSpace() ?? false) && Current.Text.Length == 0;
						var after = (nextChar == null || (nextChar?.IsSpace() ?? false) || (nextChar?.IsPunct() ?? false)) && prevChar != null && !(prevChar?.IsSpace() ?? false) && Current.Text.Length > 0;
						if (before)
						{
							// Consecutive markers such as "**" stack on one token instead of each
							// closing it.
							if (prevChar != '*' && prevChar != '_')
							{
								SaveToken();
							}
							Current.AddPrefix(ch);
						}
						else if (after)
						{
							Current.AddSuffix(ch);
						}
						else
						{
							SaveToken(ch);
						}
					}
					else if (ch == '[')
					{
						// '[' becomes a prefix unless a space follows; ']' becomes a suffix unless
						// a space precedes it.
						if (TypeAt(1) != CharType.Space)
						{
							Current.AddPrefix(ch);
						}
						else
						{
							SaveToken(ch);
						}
					}
					else if (ch == ']')
					{
						if (TypeAt(-1) != CharType.Space)
						{
							Current.AddSuffix(ch);
						}
						else
						{
							SaveToken(ch);
						}
					}
					else
					{
						SaveToken(ch);
					}
					break;
				case CharType.Fraction:
					SaveToken(ch);
					break;
			}
			Index++;
		}
		SaveToken();
		return Tokens;
	}

	private void SaveToken(char? character = null)
	{
		// Keeps the current token only if it has content, starts a fresh one, copies leading space
		// on the first call only, and seeds it with the given character.
		var prev = Current;
		if (Current.HasContent)
		{
			Tokens.Add(Current);
		}
		Current = new("", "", "", "", "", "");
		if (First)
		{
			Current.LeadingSpace = prev.LeadingSpace;
			First = false;
		}
		if (character != null)
		{
			Current.AddChar(character.Value);
		}
	}
}

public enum CharType
{
	Unknown,
	Digit,
	Punctuation,
	Letter,
	Space,
	Fraction
}
