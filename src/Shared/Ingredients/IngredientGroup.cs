/*
 * Collects the parse nodes that make up one ingredient line and turns them into display text and
 * parsed ingredients. Nodes holds the main ingredient and element nodes, Misc the extra
 * descriptive nodes and Instructions the preparation words. Each text property flattens its lists
 * into elements, sorts them by Index to restore source order and joins their tokens. Finalize must
 * run before Ingredients or Compare is used: it marks the alternatives after an "or" as optional,
 * then asks each IngredientNode for its ParsedIngredient list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;
namespace Paprika.Shared.Ingredients
{
    public class IngredientGroup : Node
    {
        public ParsedAmount Amount { get; set; }
        public List<Node> Nodes { get; set; } = new List<Node>();
        public List<Node> Misc { get; set; } = new List<Node>();
        public List<Node> Instructions { get; set; } = new List<Node>();
        public Sequence Sequence { get; set; }
        public List<ParsedIngredient> Ingredients { get; set; }
        /// <summary>
        /// A null node leaves Nodes empty, so the group can be filled in later.
        /// </summary>
        public IngredientGroup(Node node = null)
        {
            if (node != null)
            {
                Nodes.Add(node);
            }
        }
        /// <summary>
        /// Ingredients stays null until this runs, and Compare reads its Count without a null
        /// check.
        /// </summary>
        public void Finalize()
        {
            Ingredients = GenerateIngredients();
        }
        public string Quantity
        {
            get { return Amount?.Text ?? ""; }
        }
        public string Ingredient
        {
            get { return GetIngredientText(true); }
        }
        public string IngredientShort
        {
            get { return GetIngredientText(false); }
        }
        public string Instruction
        {
            get
            {
                // Instructions can hold more node kinds than Nodes; any other kind adds nothing to
                // the text.
                var elements = new List<Element>();
                foreach (var node in Instructions)
                {
                    if (node is IngredientNode inode) elements.AddRange(inode.Elements);
                    else if (node is Element element) elements.Add(element);
                    else if (node is Tree tree) elements.AddRange(tree.Elements);
                    else if (node is IngredientGroup group) elements.AddRange(group.Elements);
                    else if (node is ModifierGroup modifier) elements.AddRange(modifier.Elements);
                }
                // Sorting by Index puts elements gathered from different nodes back in their order
                // in the source line.
                elements.Sort((x, y) => x.Index.CompareTo(y.Index));
                var tokens = new List<Token>();
                foreach (var element in elements)
                {
                    tokens.AddRange(element.Tokens);
                }
                // OriginalString values are joined with no separator, and leading commas and
                // spaces are dropped, so ", finely chopped" becomes "finely chopped".
                return string.Join("", tokens.Select(o => o.OriginalString)).Trim().TrimStart(',', ' ');
            }
        }
        public List<Element> Elements
        {
            get { return GetElements(true); }
        }
        private List<Element> GetElements(bool includeMisc)
        {
            var elements = new List<Element>();
            // Only IngredientNode and Element entries of Nodes contribute; other node types in
            // Nodes are skipped.
            foreach (var node in Nodes)
            {
                if (node is IngredientNode inode) elements.AddRange(inode.Elements);
                else if (node is Element element) elements.Add(element);
            }
            // Misc elements are merged before the sort so they interleave with the ingredient
            // elements by position.
            if (includeMisc) elements.AddRange(GetMiscElements());
            elements.Sort((x, y) => x.Index.CompareTo(y.Index));
            return elements;
        }
        private List<Element> GetMiscElements()
        {
            var miscElements = new List<Element>();
            foreach (var node in Misc)
            {
                if (node is Element element) miscElements.Add(element);
                else if (node is ModifierGroup group) miscElements.AddRange(group.Elements);
                else if (node is Tree tree) miscElements.AddRange(tree.Elements);
            }
            return miscElements;
        }
        private string GetIngredientText(bool includeMisc)
        {
            var texts = new List<string>();
            var elements = GetElements(includeMisc);
            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                var tokens = element.Tokens;
                for (int j = 0; j < tokens.Count; j++)
                {
                    var token = tokens[j];
                    var text = token.TrimmedString;
                    // if token is in between two ingredient elements, it needs to be added back
                    // only if the space after was removed and only if the thing directly after it isn't an ingredient element
                    if (i < elements.Count - 1 && j == tokens.Count - 1 && token.TrailingSpace.Length == 0 && element.Next != null && element.Next.Tag == Tag.Punctuation && !elements.Contains(element.Next))
                    {
                        text = text + " ";
                    }
                    texts.Add(text);
                }
            }
            return string.Join("", texts).Trim();
        }
        /// <summary>
        /// Walks backwards from the node just before orNode, collecting IngredientNodes and
        /// stepping over "," tokens, and stops at any other node or at the start of the list. For
        /// "salt , pepper or paprika" the list becomes salt, pepper, paprika; every entry but the
        /// first is marked Optional, so only salt stays required.
        /// </summary>
        private void ExpandOptional(List<Node> nodes, Node orNode, IngredientNode ingredient)
        {
            var list = new List<IngredientNode> { ingredient };
            var matcher = new NodeMatcher(nodes);
            matcher.Index = matcher.Nodes.IndexOf(orNode) - 1;
            while (matcher.IsValid())
            {
                // Matches clears the rules it was given, so a fresh chain is built on every pass.
                if (matcher.Class(typeof(IngredientNode)).Matches(false))
                {
                    list.Insert(  0, matcher.NodeAt(0) as IngredientNode);
                }
                else if (!matcher.Token(",").Matches(false))
                {
                    break;
                }
                matcher.Index--;
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) list[i].Optional = true;
            }
        }
        /// <summary>
        /// The first pass only sets Optional flags, and it completes before any node generates its
        /// ingredients in the second pass.
        /// </summary>
        private List<ParsedIngredient> GenerateIngredients()
        {
            var matcher = new NodeMatcher(Nodes);
            while (matcher.IsValid())
            {
                // True when the node at Index is an "or" token and the node after it is an
                // IngredientNode.
                if (matcher.Token("or").Class(typeof(IngredientNode)).Matches(false))
                {
                    ExpandOptional(matcher.Nodes, matcher.NodeAt(0), matcher.NodeAt(1) as IngredientNode);
                }
                matcher.Index++;
            }
            var ingredients = new List<ParsedIngredient>();
            foreach (var node in Nodes)
            {
                if (node is IngredientNode inode)
                {
                    var parsed = inode.GenerateIngredients();
                    ingredients.AddRange(parsed);
                }
            }
            return ingredients;
        }
        /// <summary>
        /// Groups are equal when they hold the same number of ingredients, each pair compares equal
        /// in order, and their Misc elements tagged Other carry the same set of tokens.
        /// </summary>
        public bool Compare(IngredientGroup group)
        {
            if (Ingredients.Count != group.Ingredients.Count) return false;
            // With no parsed ingredients on either side, the ingredient text decides, and two
            // blank texts don't count as equal.
            if (Ingredients.Count == 0 || group.Ingredients.Count == 0)
            {
                return Ingredient == group.Ingredient && !Ingredient.IsBlank();
            }
            for (int i = 0; i < Ingredients.Count; i++)
            {
                if (!Ingredients[i].Compare(group.Ingredients[i]))
                {
                    return false;
                }
            }
            // Compared as sets, so the order and repeats of these tokens don't matter.
            var misc1 = GetMiscElements().Where(o => o.Tag == Tag.Other).Select(o => o.Token);
            var misc2 = group.GetMiscElements().Where(o => o.Tag == Tag.Other).Select(o => o.Token);
            if (!new HashSet<string>(misc1).SetEquals(new HashSet<string>(misc2))) return false;
            return true;
        }
    }
}
