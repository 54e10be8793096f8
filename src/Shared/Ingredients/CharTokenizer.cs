/*
 * Holds a token cursor and the token type that tokenizing produces. TokenScanner walks a list of
 * Tokens by index and can test whether the tokens just after the current one spell out a given
 * phrase, which lets keyword matching consume multi-token phrases. Each Token keeps a lowercased
 * Text for matching, alongside the Original characters and the surrounding spaces, prefix and
 * suffix, so a line can be rebuilt as it was written.
 */
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients;

public class TokenScanner
{
    int Index;
    List<Token> Tokens;

    public TokenScanner(List<Token> tokens)
    {
        Index = 0;
        Tokens = tokens;
    }

    /// <summary>
    /// Yields null once Index moves past the end, so callers test IsValid or null before reading
    /// Text.
    /// </summary>
    public Token Token => Index < Tokens.Count ? Tokens[Index] : null;

    public bool IsValid() => Index < Tokens.Count;

    /// <summary>
    /// Advances by count and returns the new current token. For example, with 3 tokens at Index 1,
    /// Next(2) sets Index to 3 and returns null.
    /// </summary>
    public Token Next(int count)
    {
        Index += count;
        return Token;
    }

    /// <summary>
    /// Compares suffix against the tokens after the current one, not including it. With Index 0, a
    /// two-word suffix and 3 tokens, the bound 0+2+1 &gt; 3 is false, so tokens 1 and 2 are
    /// checked. With only 2 tokens it returns false without indexing out of range.
    /// </summary>
    public bool MatchSuffix(List<string> suffix)
    {
        if (Index + suffix.Count + 1 > Tokens.Count)
            return false;

        for (int i = 0; i < suffix.Count; i++)
        {
            var item = suffix[i];
            var token = Tokens[Index + i + 1];
            if (item != token.Text)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the count tokens that follow the current one, which is the same range MatchSuffix
    /// checks.
    /// </summary>
    public List<Token> SuffixTokens(int count)
    {
        return ListExtensions.Slice(Tokens, Index + 1, Index + 1 + count);
    }
}

public class Token
{
    public string Text { get; set; }
    public string Original { get; set; }

    public string LeadingSpace { get; set; }
    public string TrailingSpace { get; set; }

    public string Prefix { get; set; }
    public string Suffix { get; set; }

    public Token(
        string text = "",
        string original = "",
        string leadingSpace = "",
        string trailingSpace = "",
        string prefix = "",
        string suffix = "")
    {
        Text = text;
        Original = original;
        LeadingSpace = leadingSpace;
        TrailingSpace = trailingSpace;
        Prefix = prefix;
        Suffix = suffix;
    }

    /// <summary>
    /// Text receives the lowercased character. Original keeps the source character, or the separate
    /// original character when one is given.
    /// </summary>
    public void AddChar(char? character = null, char? original = null)
    {
        if (character != null)
        {
            Text += character.Value.ToString().ToLower();
        }

        if (original != null)
        {
            Original += original.Value.ToString();
        }
        else if (character != null)
        {
            Original += character.Value.ToString();
        }
    }

    public void AddLeadingSpace(char character)
    {
        LeadingSpace += character;
    }

    public void AddTrailingSpace(char character)
    {
        TrailingSpace += character;
    }

    public void AddPrefix(char character)
    {
        Prefix += character;
    }

    public void AddSuffix(char character)
    {
        Suffix += character;
    }

    /// <summary>
    /// LeadingSpace and Text are not considered, so a token holding only leading whitespace counts
    /// as having no content.
    /// </summary>
    public bool HasContent
    {
        get
        {
            var collection = new List<string>
            {
                Prefix, Original, Suffix, TrailingSpace
            };
            foreach (var item in collection)
            {
                if (item.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Leaves out the leading space, prefix and suffix, unlike OriginalString below.
    /// </summary>
    public string TrimmedString => Original + TrailingSpace;

    public string OriginalString => LeadingSpace + Prefix + Original + Suffix + TrailingSpace;
}
