/*
 * Turns a line of text into a tagged Sequence. The line is normalized, optionally preprocessed and
 * tokenized. A scanner then repeatedly asks every registered KeywordMatcher for a match at the
 * current token, builds one Element from the longest match and advances past its tokens.
 * Sequence.Finalize runs at the end. IngredientTagger and TimeTagger differ only in which matchers
 * they register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients;

class TagMatch
{
    public Tag Tag { get; set; }
    public List<Token> Tokens { get; set; }
}

public class Tagger
{
    /// <summary>
    /// Subclasses fill this in their constructors; each key is the tag given to tokens its matcher
    /// accepts.
    /// </summary>
    protected Dictionary<Tag, KeywordMatcher> Matchers =
        new Dictionary<Tag, KeywordMatcher>();

    Element CalculateTags(TokenScanner scanner)
    {
        var token = scanner.Token;

        var matches = new List<TagMatch>();

        foreach (var pair in Matchers)
        {
            var tag = pair.Key;
            var tokens = pair.Value.Match(scanner);
            if (tokens.Count > 0)
            {
                matches.Add(new TagMatch {
                    Tag = tag,
                    Tokens = tokens
                });
            }
        }

        // All matches start at the current token and run contiguously, so matches of equal length
        // cover the same tokens. Every tag with the longest length becomes a candidate, which
        // leaves the element ambiguous when more than one matcher tied.
        if (matches.Count > 0)
        {
            var maxMatch = matches.OrderByDescending(o => o.Tokens.Count).First();
            return new Element(matches.Where(o => o.Tokens.Count == maxMatch.Tokens.Count).Select(o => o.Tag).ToList(), maxMatch.Tokens);
        }

        // Only reached when no matcher accepted the token. The fraction, number and punctuation
        // checks then give a single-token element, with Other as the default.
        if (token.Text.IsFraction())
        {
            return new Element(Tag.Fraction, token);
        }
        else if (token.Text.IsNumber())
        {
            return new Element(Tag.Number, token);
        }
        else if (token.Text.IsPunct())
        {
            return new Element(Tag.Punctuation, token);
        }

        return new Element(Tag.Other, token);
    }

    public Sequence Parse(string line, bool preprocess)
    {
        var normalized = TextPreprocessor.Normalize(line);
        var processed = preprocess ? TextPreprocessor.Preprocess(normalized) : normalized;

        var tokenizer = new CharTokenizer();
        var tokens = tokenizer.Tokenize(processed);
        var scanner = new TokenScanner(tokens);

        var sequence = new Sequence();

        // Each element holds at least one token, so every iteration advances the scanner and the
        // loop ends.
        while (scanner.IsValid())
        {
            var element = CalculateTags(scanner);
            sequence.Elements.Add(element);
            scanner.Next(element.Tokens.Count);
        }

        sequence.Finalize();
        return sequence;
    }
}

public class IngredientTagger : Tagger
{
    KeywordMatcher Ingredients;
    KeywordMatcher Modifiers;
    KeywordMatcher Amounts;
    KeywordMatcher Adverbs;
    KeywordMatcher Instructions;
    KeywordMatcher Measurements;
    KeywordMatcher Units;

    /// <summary>
    /// Built once on first use of Shared, which loads all the corpus files read in the constructor.
    /// </summary>
    static readonly Lazy<IngredientTagger> _Shared = new Lazy<IngredientTagger>(() => {
        return new IngredientTagger();
    });
    public static IngredientTagger Shared => _Shared.Value;

    public IngredientTagger()
    {
        Ingredients = new KeywordMatcher(Corpus.Iterate(IngredientCorpus.Shared.Ingredients));
        // One matcher serves both global and ingredient-specific modifiers. Sequence.Finalize
        // later demotes ingredient-specific ones that no ingredient in the line accepts.
        Modifiers = new KeywordMatcher(IngredientCorpus.Shared.GlobalModifiers.Concat(IngredientCorpus.Shared.IngredientModifiers));
        Amounts = new KeywordMatcher(Corpus.LoadStrings("Ingredients.amounts.json"));
        Adverbs = new KeywordMatcher(Corpus.LoadStrings("Ingredients.adverbs.json"));
        Instructions = new KeywordMatcher(Corpus.LoadStrings("Ingredients.instructions.json"));
        Measurements = new KeywordMatcher(Corpus.Iterate(Corpus.LoadItems("Ingredients.measurements.json")));
        Units = new KeywordMatcher(Corpus.Iterate(Corpus.LoadItems("Ingredients.units.json")));

        Matchers[Tag.Amount] = Amounts;
        Matchers[Tag.Adverb] = Adverbs;
        Matchers[Tag.Ingredient] = Ingredients;
        Matchers[Tag.Instruction] = Instructions;
        Matchers[Tag.Measurement] = Measurements;
        Matchers[Tag.Modifier] = Modifiers;
        Matchers[Tag.Unit] = Units;
    }
}

/// <summary>
/// Registers only the amount matcher, so all other tokens fall back to the fraction, number,
/// punctuation or Other tags.
/// </summary>
public class TimeTagger : Tagger
{
    KeywordMatcher Amounts;

    static readonly Lazy<TimeTagger> _Shared = new Lazy<TimeTagger>(() => {
        return new TimeTagger();
    });
    public static TimeTagger Shared => _Shared.Value;

    public TimeTagger()
    {
        Amounts = new KeywordMatcher(Corpus.LoadStrings("Ingredients.amounts.json"));
        Matchers[Tag.Amount] = Amounts;
    }
}
