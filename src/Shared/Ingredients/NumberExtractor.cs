/*
 * Turns a short text into a Fraction by reducing it with a small grammar and reading the resulting
 * parse tree. ExtractNumber drives the reduction. The protected Extract_NP and Extract_QR read
 * number phrases and ranges, including from trees that TimeExtractor builds with its own grammar.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Paprika.Shared.Ingredients
{
    public class NumberExtractor
    {
        /// <summary>
        /// Rule names map to productions of tags, quoted literals and other rule names, and the
        /// parenthesized numbers are passed to Reducer as written. PCT builds on NP, so "50%"
        /// reduces to a PCT tree holding an NP and the '%' token.
        /// </summary>
        private static Dictionary<string, List<string>> grammar = new Dictionary<string, List<string>>
        {
            ["NP"] = new List<string> { @"NUMBER (910)", @"FRACTION (910)", @"AMOUNT (910)", @"NUMBER FRACTION (920)" },
            ["PCT"] = new List<string> { @"NP '%' (800)" }
        };

        /// <summary>
        /// Takes the two endpoints of a range by child position: with three children, as in "10 to
        /// 15", left is child 0 and right is child 2; with four or five children, right is child 3.
        /// Other shapes, or endpoints that aren't Trees, give null. Quantity or Range can still be
        /// null when Extract_NP can't read an endpoint.
        /// </summary>
        protected ParsedAmount Extract_QR(Tree tree)
        {
            Tree? left = null;
            Tree? right = null;

            if (tree.Children.Count == 3)
            {
                left = tree.Children[0] as Tree;
                right = tree.Children[2] as Tree;
            }
            else if (tree.Children.Count == 4)
            {
                left = tree.Children[0] as Tree;
                right = tree.Children[3] as Tree;
            }
            else if (tree.Children.Count == 5)
            {
                left = tree.Children[0] as Tree;
                right = tree.Children[3] as Tree;
            }

            if (left != null && right != null)
            {
                var amount = new ParsedAmount(null, null)
                {
                    Quantity = Extract_NP(left),
                    QuantityNode = left,
                    Range = Extract_NP(right),
                    RangeNode = right
                };
                // All children, including the joining word, are kept as the text behind the
                // quantity.
                amount.QuantityTextNodes.AddRange(tree.Children);
                return amount;
            }

            return null;
        }

        /// <summary>
        /// Reads a number phrase by its child count and tags; any shape not handled here gives
        /// null.
        /// </summary>
        protected Fraction Extract_NP(Tree tree)
        {
            if (tree.Children.Count == 1)
            {
                if (tree.Children[0] is Element child)
                {
                    if (child.Tag == Tag.Number) return Fraction.ParseNumber(child.Token);
                    if (child.Tag == Tag.Fraction) return Fraction.ParseFraction(child.Token);
                    if (child.Tag == Tag.Amount) return Fraction.ParseAmount(child.Token);
                }
            }
            else if (tree.Children.Count == 2)
            {
                if (tree.Children[0] is Element child1)
                {
                    if (tree.Children[1] is Element child2)
                    {
                        if (child1.Tag == Tag.Number && child2.Tag == Tag.Fraction)
                        {
                            return Fraction.ParseMixed(child1.Token, child2.Token);
                        }
                        else if (child1.Tag == Tag.Number && child2.Tag == Tag.Amount)
                        {
                            // Both values are parsed and multiplied; if either parse fails, the
                            // method falls through to null.
                            var left = Fraction.ParseNumber(child1.Token);
                            var right = Fraction.ParseAmount(child2.Token);
                            if (left != null && right != null) return left * right;
                        }
                        else if (child1.Tag == Tag.Amount && child2.Tag == Tag.Amount)
                        {
                            var left = Fraction.ParseAmount(child1.Token);
                            var right = Fraction.ParseAmount(child2.Token);
                            if (left != null && right != null) return left * right;
                        }
                    }
                }
            }
            else if (tree.Children.Count == 3)
            {
                // Covers three-child phrases such as NUMBER '-' FRACTION: the middle token is
                // ignored, the outer two are read as a mixed number, and their tags are not
                // checked.
                if (tree.Children[0] is Element child1)
                {
                    if (tree.Children[2] is Element child2)
                    {
                        return Fraction.ParseMixed(child1.Token, child2.Token);
                    }
                }
            }
            return null;
        }

        public Fraction ExtractNumber(string line)
        {
            // A new Reducer is built on each call. It uses this class's grammar even on a
            // TimeExtractor, because the static field is private to this class.
            var reducer = new Reducer(new Tagger(), grammar);
            var matcher = new NodeMatcher(reducer.Reduce(line, false).Nodes);
            // Only the first node is tested, so the number must start the reduced line.
            if (matcher.Label("NP").Matches(false))
            {
                return Extract_NP(matcher.NodeAt(0) as Tree);
            }
            if (matcher.Label("PCT").Matches(false))
            {
                var tree = matcher.NodeAt(0) as Tree;
                var number = Extract_NP(tree.Children[0] as Tree);
                if (number != null)
                {
                    // A percentage is scaled down by 100, so "50%" yields a value of one half.
                    return number / new Fraction(new BigInteger(100));
                }
            }
            return null;
        }
    }
}
