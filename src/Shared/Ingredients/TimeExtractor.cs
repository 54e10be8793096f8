/*
 * Finds cooking times in text, converts them to seconds, and can wrap each one in a timer span. A
 * shared Reducer, built once from TimeTagger.Shared and a time grammar, turns a line into nodes in
 * which TP trees mark times. ExtractTime reads a TP at the start of a line, while ProcessText and
 * ProcessLine scan every top-level node and insert markup into each TP tree. Extract_TP uses the
 * inherited Extract_NP and Extract_QR to read the numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Utils;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients
{
    public class TimeExtractor : NumberExtractor
    {
        /// <summary>
        /// One lazily created instance, shared by all callers.
        /// </summary>
        public static TimeExtractor Shared => _Shared.Value;
        private static readonly Lazy<TimeExtractor> _Shared = new(() => new());

        /// <summary>
        /// Unit words come from Localized in lower case alongside the single letters 'h', 'm' and
        /// 's', and range joiners include both the English and the localized "to" and "or". A TP is
        /// a number or a range with one unit, or two number-unit pairs, optionally joined by a MISC
        /// word.
        /// </summary>
        private static Dictionary<string, List<string>> grammar = new Dictionary<string, List<string>>
        {
            ["NP"] = new List<string> { @"NUMBER (910)", @"FRACTION (910)", @"AMOUNT (910)", @"NUMBER FRACTION (920)", @"NUMBER '-' FRACTION (920)", @"NUMBER 'and' FRACTION (920)", @"NUMBER AMOUNT (920)", @"AMOUNT AMOUNT (920)" },
            ["QR"] = new List<string> { @"NP 'to' NP (930)", $@"NP '{Localized.to}' NP (930)", @"NP '-' NP (930)", @"NP '—' NP (930)", @"NP '–' NP (930)", @"NP 'or' NP (930)", $@"NP '{Localized.or}' NP (930)" },
            ["TP"] = new List<string> { @"NP HOURS (700)", @"NP MINUTES (700)", @"NP SECONDS (700)", @"QR HOURS (700)", @"QR MINUTES (700)", @"QR SECONDS (700)", @"NP HOURS NP MINUTES (710)", @"NP MINUTES NP SECONDS (710)", @"NP HOURS MISC NP MINUTES (720)", @"NP MINUTES MISC NP SECONDS (720)" },
            ["HOURS"] = new List<string> { $@"'{Localized.hours.ToLower()}' (800)", $@"'{Localized.hour.ToLower()}' (800)", $@"'{Localized.hrs.ToLower()}' (800)", $@"'{Localized.hr.ToLower()}' (800)", "'h' (800)" },
            ["MINUTES"] = new List<string> { $@"'{Localized.minutes.ToLower()}' (800)", $@"'{Localized.minute.ToLower()}' (800)", $@"'{Localized.mins.ToLower()}' (800)", $@"'{Localized.min.ToLower()}' (800)", "'m' (800)" },
            ["SECONDS"] = new List<string> { $@"'{Localized.seconds.ToLower()}' (800)", $@"'{Localized.second.ToLower()}' (800)", $@"'{Localized.secs.ToLower()}' (800)", $@"'{Localized.sec.ToLower()}' (800)", "'s' (800)" },
            ["MISC"] = new List<string>() { "'and' (800)", "'&' (800)", "',' (800)" }
        };

        /// <summary>
        /// Static initializers run in textual order, so grammar must stay declared above this line
        /// or the Reducer would receive null.
        /// </summary>
        private static Reducer reducer = new Reducer(TimeTagger.Shared, grammar);

        public double? ExtractTime(string line)
        {
            // Only a time at the very start of the line is read; a time anywhere else gives null.
            var sequence = reducer.Reduce(line, false);
            var matcher = new NodeMatcher(sequence.Nodes);
            if (matcher.Label("TP").Matches(false))
            {
                return Extract_TP(matcher.NodeAt(0) as Tree);
            }
            return null;
        }

        /// <summary>
        /// Returns seconds, chosen by the TP shape: two children are an amount and a unit, four are
        /// two number-unit pairs, and five have a MISC word between the pairs.
        /// </summary>
        private double? Extract_TP(Tree tree)
        {
            if (tree.Children.Count == 2)
            {
                // A number that can't be read leaves the value at 0 instead of failing.
                var value = 0.0;
                if (tree.Children[0] is Tree child1)
                {
                    if (child1.Label == "QR")
                    {
                        // For a range only the lower bound counts: "10 to 15 minutes" gives 10 *
                        // 60 = 600 seconds.
                        var amount = Extract_QR(child1);
                        if (amount != null && amount.Quantity != null)
                        {
                            value = amount.Quantity.ToDouble();
                        }
                    }
                    else if (child1.Label == "NP")
                    {
                        var number = Extract_NP(child1);
                        if (number != null)
                        {
                            value = number.ToDouble();
                        }
                    }
                }
                if (tree.Children[1] is Tree child2)
                {
                    if (child2.Label == "HOURS")
                    {
                        // For example, "2 hours" gives 2 * 3600 = 7200.
                        return value * 60 * 60;
                    }
                    else if (child2.Label == "MINUTES")
                    {
                        return value * 60;
                    }
                    else if (child2.Label == "SECONDS")
                    {
                        return value;
                    }
                }
            }
            else if (tree.Children.Count == 4)
            {
                var value1 = 0.0;
                var value2 = 0.0;
                string type1 = null;
                string type2 = null;
                if (tree.Children[0] is Tree child1)
                {
                    if (child1.Label == "NP")
                    {
                        var number = Extract_NP(child1);
                        if (number != null)
                        {
                            value1 = number.ToDouble();
                        }
                    }
                }
                if (tree.Children[1] is Tree unitTree1)
                {
                    type1 = unitTree1.Label;
                }
                if (tree.Children[2] is Tree child2)
                {
                    if (child2.Label == "NP")
                    {
                        var number = Extract_NP(child2);
                        if (number != null)
                        {
                            value2 = number.ToDouble();
                        }
                    }
                }
                if (tree.Children[3] is Tree unitTree2)
                {
                    type2 = unitTree2.Label;
                }
                // Only hours then minutes, or minutes then seconds, are combined; any other pair
                // gives null. "1 hour 30 minutes" gives 3600 + 1800 = 5400.
                if (type1 == "HOURS" && type2 == "MINUTES")
                {
                    return value1 * 60 * 60 + value2 * 60;
                }
                else if (type1 == "MINUTES" && type2 == "SECONDS")
                {
                    return value1 * 60 + value2;
                }
            }
            else if (tree.Children.Count == 5)
            {
                // Same as the four-child case, with child 2, the MISC word, skipped: "1 hour and
                // 30 minutes" also gives 5400.
                var value1 = 0.0;
                var value2 = 0.0;
                string type1 = null;
                string type2 = null;
                if (tree.Children[0] is Tree child1)
                {
                    if (child1.Label == "NP")
                    {
                        var number = Extract_NP(child1);
                        if (number != null)
                        {
                            value1 = number.ToDouble();
                        }
                    }
                }
                if (tree.Children[1] is Tree unitTree1)
                {
                    type1 = unitTree1.Label;
                }
                if (tree.Children[3] is Tree child2)
                {
                    if (child2.Label == "NP")
                    {
                        var number = Extract_NP(child2);
                        if (number != null)
                        {
                            value2 = number.ToDouble();
                        }
                    }
                }
                if (tree.Children[4] is Tree unitTree2)
                {
                    type2 = unitTree2.Label;
                }
                if (type1 == "HOURS" && type2 == "MINUTES")
                {
                    return value1 * 60 * 60 + value2 * 60;
                }
                else if (type1 == "MINUTES" && type2 == "SECONDS")
                {
                    return value1 * 60 + value2;
                }
            }
            return null;
        }

        /// <summary>
        /// Each non-empty line goes through ProcessLine on its own. Empty lines are kept unchanged,
        /// and the result is rejoined with "\n".
        /// </summary>
        public string ProcessText(string text)
        {
            var lines = text.Split(StringSeparator.Newlines);
            var texts = new List<string>();
            foreach (var line in lines)
            {
                if (line.Length > 0)
                {
                    var newLine = ProcessLine(line);
                    texts.Add(newLine);
                }
                else
                {
                    texts.Add(line);
                }
            }
            return string.Join("\n", texts);
        }

        public string ProcessLine(string line)
        {
            var sequence = reducer.Reduce(line, false);
            var matcher = new NodeMatcher(sequence.Nodes);
            // Unlike ExtractTime, this loop wraps every top-level TP in the line, not only a
            // leading one.
            while (matcher.IsValid())
            {
                if (matcher.Label("TP").Matches(false))
                {
                    var tree = matcher.NodeAt(0) as Tree;
                    // Extract_TP must run before the markup is inserted, because it dispatches on
                    // the child count that the two extra elements would change. An unreadable time
                    // leaves the time attribute empty, since a null double? formats to nothing.
                    var time = Extract_TP(tree);
                    var openingTag = $"<span class='timer' time='{time}'>";
                    // The markup travels as an extra Element with the whole tag as its token text,
                    // placed ahead of the time's own children inside the tree.
                    var openingElement = new Element(Tag.Other, new Token(openingTag, openingTag, "", "", "", ""));
                    tree.Children.Insert(0, openingElement);

                    var closingTag = "</span>";
                    var closingElement = new Element(Tag.Other, new Token(closingTag, closingTag, "", "", "", ""));
                    tree.Children.Add(closingElement);
                }
                // The inserted elements go inside the tree, not into sequence.Nodes, so stepping
                // Index by one still visits each top-level node once.
                matcher.Index++;
            }
            return sequence.Text;
        }
    }
}
