/*
 * Recognizes keywords, whether single words or multi-word phrases, at the scanner's current
 * position. Keywords are tokenized once at construction. One-token keywords go into a word set,
 * and longer ones are filed under their first token with the remaining tokens as a suffix. Match
 * prefers the longest suffix that follows the current token, then falls back to a single word.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Ingredients;

public class KeywordMatcher
{
    Dictionary<string, List<List<string>>> SearchPhrases =
        new Dictionary<string, List<List<string>>>();

    HashSet<string> SearchWords =
        new HashSet<string>();

    public KeywordMatcher(IEnumerable<string> keywords)
    {
        Load(keywords);
    }

    /// <summary>
    /// Duplicate keywords are dropped first, and keywords that tokenize to nothing are ignored.
    /// </summary>
    void Load(IEnumerable<string> keywords)
    {
        var tokenizer = new CharTokenizer();

        var words = new HashSet<string>(keywords);

        foreach (var word in words)
        {
            var subtokens =
                tokenizer
                    .Tokenize(word)
                    .Select(t => t.Text);

            var items = subtokens.ToList();
            if (items.Count == 1)
            {
                SearchWords.Add(word);
            }
            else if (items.Count > 1)
            {
                var key = items[0];
                if (!SearchPhrases.ContainsKey(key))
                {
                    SearchPhrases[key] = new List<List<string>>();
                }
                SearchPhrases[key].Add(items.GetRange(1, items.Count - 1));
            }
        }

        // sort the phrases by length descending so longer ones are first
        foreach (var pair in SearchPhrases)
        {
            // Sorting longest first means Match returns the longest phrase that fits, not the
            // first one loaded.
            pair.Value.Sort((x, y) => y.Count.CompareTo(x.Count));
        }
    }

    /// <summary>
    /// Returns the matched tokens, or an empty list when nothing matches. For keywords "cream" and
    /// "cream cheese", the tokens "cream cheese" give two tokens. The tokens "cream sauce" fail the
    /// suffix and fall back to the single word "cream".
    /// </summary>
    public List<Token> Match(TokenScanner scanner)
    {
        var token = scanner.Token;
        if (token != null)
        {
            var isWord = SearchWords.Contains(token.Text);
            var startsPhrase = SearchPhrases.ContainsKey(token.Text);
            if (isWord == true && startsPhrase == false)
            {
                return new List<Token> { token };
            }
            else if (startsPhrase)
            {
                foreach (var suffix in SearchPhrases[token.Text])
                {
                    if (scanner.MatchSuffix(suffix))
                    {
                        var tokens = new List<Token> { token };
                        tokens.AddRange(scanner.SuffixTokens(suffix.Count));
                        return tokens;
                    }
                }
            }

            if (isWord == true)
            {
                return new List<Token> { token };
            }
        }

        return new List<Token> { };
    }
}
