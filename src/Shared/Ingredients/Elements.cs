/*
 * Defines the node types a parsed line is made of. An Element groups one or more tokens with the
 * candidate tags the tagger assigned and an optional chosen tag. A Tree nests elements and other
 * trees under a label, and a Sequence holds the flat element list for one line. Sequence.Finalize
 * links neighbours, resolves ambiguous tags, demotes unused modifiers and splits ingredient
 * variations into modifier and base elements. Nodes is set only at the end of Finalize, and Text
 * reads Nodes to rebuild the line.
 */
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients;

public abstract class Node
{
    /// <summary>
    /// The base returns null; Element and Tree override it.
    /// </summary>
    public virtual Node Copy() => null;
}

public class Element : Node
{
    public List<Tag> Tags { get; set; }
    public List<Token> Tokens { get; set; }

    /// <summary>
    /// Prev, Next and Index are set by Sequence.Link and reflect the element's position at the last
    /// link.
    /// </summary>
    public Element Prev { get; set; }

    public Element Next { get; set; }

    public int Index { get; set; }

    public Tag? Selected { get; set; }

    /// <summary>
    /// Falls back to the first candidate tag when none has been selected, so an ambiguous element
    /// that no rule resolves reports Tags[0].
    /// </summary>
    public Tag Tag => Selected ?? Tags[0];

    /// <summary>
    /// Joins the lowercased token texts, so tokens "Sour" and "Cream" give "sour cream". Corpus
    /// lookups compare against this string.
    /// </summary>
    public string Token => string.Join(" ", Tokens.Select(o => o.Text));

    public bool IsAmbiguous => Tags.Count > 1;

    public Element(Tag tag, Token token)
        : this(new List<Tag> { tag }, new List<Token> { token })
    {
    }

    public Element(List<Tag> tags, List<Token> tokens)
    {
        Tags = tags;
        Tokens = tokens;
    }

    public void Select(Tag tag)
    {
        Selected = tag;
    }

    /// <summary>
    /// Tests set equality, not containment: an element tagged Modifier, Ingredient and Unit fails
    /// HasAllTags(Modifier, Ingredient). Callers therefore test each exact combination.
    /// </summary>
    public bool HasAllTags(params Tag[] tags)
    {
        return(new HashSet<Tag>(Tags)).SetEquals(new HashSet<Tag>(tags));
    }

    /// <summary>
    /// True when any of the given tags is among the candidates.
    /// </summary>
    public bool HasTags(params Tag[] tags)
    {
        return new HashSet<Tag>(Tags)
            .Intersect(tags)
            .Count() > 0;
    }

    public bool HasTag(Tag tag)
    {
        return HasTags(tag);
    }

    /// <summary>
    /// The lists are new but the Token objects are shared, and Prev and Next are left unset.
    /// </summary>
    public override Node Copy() => new Element(new List<Tag>(Tags), new List<Token>(Tokens))
    {
        Index = Index,
        Selected = Selected
    };
}

public class Tree : Node
{
    public string Label { get; set; }
    public List<Node> Children { get; set; }

    public Tree(string label, List<Node> children)
    {
        Label = label;
        Children = children;
    }

    /// <summary>
    /// Joins each token's OriginalString, so spacing and punctuation come back as written, then
    /// trims the outer whitespace.
    /// </summary>
    public string Text =>
        string.Join("", Tokens.Select(o => o.OriginalString)).Trim();

    /// <summary>
    /// Flattens depth-first in child order; children that are neither Element nor Tree are skipped.
    /// </summary>
    public List<Element> Elements
    {
        get
        {
            var elements = new List<Element>();
            foreach (var child in Children)
            {
                if (child is Element element)
                {
                    elements.Add(element);
                }
                else if (child is Tree tree)
                {
                    elements.AddRange(tree.Elements);
                }
            }
            return elements;
        }
    }

    public List<Token> Tokens
    {
        get
        {
            var tokens = new List<Token>();
            foreach (var element in Elements)
            {
                tokens.AddRange(element.Tokens);
            }
            return tokens;
        }
    }

    /// <summary>
    /// Copies each child through its own Copy override.
    /// </summary>
    public override Node Copy()
    {
        var tree = new Tree(Label, new List<Node>());
        foreach (var node in Children)
        {
            tree.Children.Add(node.Copy());
        }

        return tree;
    }
}

public class Sequence : Node
{
    public List<Node> Nodes { get; set; }
    public List<Element> Elements { get; set; } = new List<Element>();

    /// <summary>
    /// Link must run first because the resolver reads element positions, such as an Index of 0.
    /// </summary>
    public void Finalize()
    {
        Link();

        var resolver = new SequenceResolver();
        resolver.Resolve(this);

        // A Modifier whose token is in the ingredient-specific modifier list is kept only in three
        // cases: it is itself an ingredient variation, it is a global modifier, or it is a listed
        // modifier of some Ingredient element in this line. Otherwise Modifier is removed from its
        // tags and Other is selected.
        foreach (var element in Elements)
        {
            if (element.Tag == Tag.Modifier && IngredientCorpus.Shared.IngredientModifiers.Contains(element.Token))
            {
                var demote = true;

                if (IngredientCorpus.Shared.FindIngredientVariation(element.Token) != null)
                {
                    demote = false;
                }

                if (IngredientCorpus.Shared.GlobalModifiers.Contains(element.Token))
                {
                    demote = false;
                }

                foreach (var e in Elements.Where(o => o.Tag == Tag.Ingredient))
                {
                    var mods = IngredientCorpus.Shared.GetModifiersForToken(e.Token);
                    if (mods.Contains(element.Token))
                    {
                        demote = false;
                    }
                }

                if (demote)
                {
                    element.Tags.Remove(Tag.Modifier);
                    element.Select(Tag.Other);
                }
            }
        }

        // Ingredient elements that match a corpus variation are split into one Modifier element
        // per corpus modifier, followed by an Ingredient element for the base. The plural form
        // uses the plural modifiers and plural base; any other form uses the singular ones.
        for (int i = 0; i < Elements.Count; i++)
        {
            var element = Elements[i];
            if (element.Tag == Tag.Ingredient)
            {
                var ingredient = IngredientCorpus.Shared.FindIngredientVariation(element.Token);
                if (ingredient is { })
                {
                    if (element.Token == ingredient.Plural)
                    {
                        if (ingredient.PluralModifiers.Count > 0 && ingredient.PluralBase is { })
                        {
                            // Regenerate based on corpus
                            var overwrite = new List<Element>();

                            for (int m = 0; m < ingredient.PluralModifiers.Count; m++)
                            {
                                var mod = ingredient.PluralModifiers[m];
                                // The first new element inherits the first original token's prefix
                                // and leading space. The base element takes the last token's
                                // suffix and trailing space, and each modifier token gets a
                                // trailing space, so the rebuilt line keeps its surrounding text.
                                var prefix = m == 0 ? element.Tokens.First().Prefix : "";
                                var leading = m == 0 ? element.Tokens.First().LeadingSpace : "";

                                overwrite.Add(new Element(Tag.Modifier, new Token(mod, mod, leading, " ", prefix, "")));
                            }

                            var suffix = element.Tokens.Last().Suffix;
                            var trailing = element.Tokens.Last().TrailingSpace;
                            overwrite.Add(new Element(Tag.Ingredient, new Token(ingredient.PluralBase, ingredient.PluralBase, "", trailing, "", suffix)));

                            Elements.ReplaceRange(i, i+1, overwrite);
                            // Moves i to the last inserted element so the loop's increment steps
                            // past all of them. With two modifiers, overwrite holds 3 elements and
                            // i grows by 2, so the new base element is not expanded again.
                            i = i + overwrite.Count - 1;
                        }
                    }
                    else if (ingredient.Modifiers.Count > 0 && ingredient.Base is { })
                    {
                        var overwrite = new List<Element>();

                        for (int m = 0; m < ingredient.Modifiers.Count; m++)
                        {
                            var mod = ingredient.Modifiers[m];
                            var prefix = m == 0 ? element.Tokens.First().Prefix : "";
                            var leading = m == 0 ? element.Tokens.First().LeadingSpace : "";

                            overwrite.Add(new Element(Tag.Modifier, new Token(mod, mod, leading, " ", prefix, "")));
                        }

                        var suffix = element.Tokens.Last().Suffix;
                        var trailing = element.Tokens.Last().TrailingSpace;
                        overwrite.Add(new Element(Tag.Ingredient, new Token(ingredient.Base, ingredient.Base, "", trailing, "", suffix)));

                        Elements.ReplaceRange(i, i+1, overwrite);
                        i = i + overwrite.Count - 1;
                    }
                }
            }
        }

        // Relinks because the expansion shifted positions and the new elements have no neighbours
        // yet.
        Link();
        // Nodes is only set here, so Text needs Finalize to have run.
        Nodes = new List<Node>(Elements);
    }

    /// <summary>
    /// Sets each element's Index to its list position and chains consecutive elements through Prev
    /// and Next.
    /// </summary>
    void Link()
    {
        Element last = null;
        for (int i = 0; i < Elements.Count; i++)
        {
            var e = Elements[i];
            if (last != null)
            {
                e.Prev = last;
                last.Next = e;
            }
            e.Index = i;
            last = e;
        }
    }

    public string Text
    {
        get
        {
            var tokens = new List<string>();
            var elements = new List<Element>();
            foreach (var node in Nodes)
            {
                if (node is Element element)
                {
                    elements.Add(element);
                }
                else if (node is Tree tree)
                {
                    elements.AddRange(tree.Elements);
                }
            }

            for (int i = 0; i < elements.Count; i++)
            {
                var e = elements[i];
                var tokenList = e.Tokens;
                for (int j = 0; j < tokenList.Count; j++)
                {
                    var token = tokenList[j];
                    var text = token.OriginalString;
                    // Adds a space in one case: the last token of an element has no trailing
                    // space, and the element's Next is punctuation that is not among the collected
                    // elements.
                    if (i < elements.Count - 1 && j == tokenList.Count - 1 && token.TrailingSpace.Length == 0)
                    {
                        if (e.Next is { } && e.Next.Tag == Tag.Punctuation && elements.Contains(e.Next) == false)
                        {
                            text += " ";
                        }
                    }

                    tokens.Add(text);
                }
            }

            return string.Join("", tokens);
        }
    }
}
