/*
 * Represents one parsed amount, a quantity with a unit or measurement, together with the parse
 * nodes it was read from, so that changed values can be written back into the text. Compare and
 * CompareInner decide whether two amounts have a matching shape. Add merges a second amount into
 * this one through MeasurementConverter, then UpdateText rewrites the referenced nodes so that
 * Text shows the new numbers and inflected words. Copy duplicates both values and nodes,
 * re-linking the node references to the copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients
{
    public class ParsedAmount
    {
        public Fraction? Quantity { get; set; }
        public Fraction? Range { get; set; }
        public string? Unit { get; set; }
        public string? Measurement { get; set; }
        public ParsedAmount? Inner { get; set; }
        public ParsedAmount? Extra { get; set; }
        public string? Modifier { get; set; }

        /// <summary>
        /// These point at nodes held in the text-node lists below; UpdateText replaces their
        /// contents in place, which is how new values reach Text.
        /// </summary>
        public Tree? QuantityNode { get; set; }
        public Tree? RangeNode { get; set; }
        public Node? ModifierNode { get; set; }
        public Element? UnitElement { get; set; }
        public Element? MeasurementElement { get; set; }

        public List<Element> MiscElements { get; set; } = new List<Element>();
        public List<Node> QuantityTextNodes { get; set; } = new List<Node>();
        public List<Node> UnitTextNodes { get; set; } = new List<Node>();
        public List<Node> InnerTextNodes { get; set; } = new List<Node>();
        /// <summary>
        /// When false, Text leaves out the nodes of the Inner amount.
        /// </summary>
        public Boolean IncludeInnerInUnitText { get; set; } = true;

        public ParsedAmount(Fraction? quantity = null, Fraction? range = null)
        {
            Quantity = quantity;
            Range = range;
        }

        public string Text
        {
            get
            {
                List<Element> elements = new List<Element>();
                IEnumerable<Node> nodes = QuantityTextNodes.Concat(UnitTextNodes);
                if (IncludeInnerInUnitText)
                {
                    nodes = nodes.Concat(InnerTextNodes);
                }
                foreach (Node node in nodes)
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

                // Nodes are flattened to Elements and sorted by Index so the pieces come out in
                // source order even though the quantity, unit and inner lists are concatenated
                // separately; the tokens are then joined with no separator and the ends trimmed.
                elements.Sort((x, y) =>
                {
                    return x.Index.CompareTo(y.Index);
                });

                List<Token> allTokens = new List<Token>();
                foreach (Element element in elements)
                {
                    allTokens.AddRange(element.Tokens);
                }
                return String.Join("", allTokens.Select(o => o.TrimmedString)).Trim();
            }
        }

        public string MeasurementText
        {
            get
            {
                // A stored "t" is swapped for the original spelling of the measurement token, so
                // MeasurementElement must be set with at least one token in that case.
                if (Measurement == "t")
                {
                    return MeasurementElement.Tokens[0].Original;
                }
                return Measurement;
            }
        }

        public bool Compare(ParsedAmount amount)
        {
            // Quantity and Range only need to be present or absent on both sides; their values are
            // not compared here, only in CompareInner.
            if (Quantity != null && amount.Quantity == null)
            {
                return false;
            }
            else if (Quantity == null && amount.Quantity != null)
            {
                return false;
            }

            if (Range != null && amount.Range == null)
            {
                return false;
            }
            else if (Range == null && amount.Range != null)
            {
                return false;
            }

            // A modifier, when either side has one, must be the identical string on both.
            if (Modifier != null || amount.Modifier != null)
            {
                if (Modifier != amount.Modifier)
                {
                    return false;
                }
            }

            // When either measurement is missing, Inners must be both present or both absent, and
            // two present Inners must pass CompareInner.
            if (Measurement == null || amount.Measurement == null)
            {
                // Only micro-compare inner values if the measurement cannot be converted
                // For example, 2 tbsp 1/2 tsp can be compared to 1/8 cup
                if (Inner != null && amount.Inner == null)
                {
                    return false;
                }
                else if (Inner == null && amount.Inner != null)
                {
                    return false;
                }
                else if (Inner != null && amount.Inner != null)
                {
                    if (!Inner.CompareInner(amount.Inner))
                    {
                        return false;
                    }
                }
            }

            // Two measurements match when the converter can convert between them; otherwise two
            // units match when equivalent, and amounts with neither match each other. Any other
            // mix, such as a measurement against a bare unit, returns false.
            if (Measurement != null && amount.Measurement != null)
            {
                return MeasurementConverter.Shared.IsConvertible(MeasurementText, amount.MeasurementText);
            }
            else if (Unit != null && amount.Unit != null)
            {
                return MeasurementConverter.Shared.IsEquivalent(Unit, amount.Unit);
            }
            else if (Measurement == null && amount.Measurement == null && Unit == null && amount.Unit == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stricter than Compare: quantities and ranges must be equal by the Fraction != operator,
        /// and a measurement or unit present on one side must be present and equivalent on the
        /// other.
        /// </summary>
        public bool CompareInner(ParsedAmount amount)
        {
            if (Quantity != null || amount.Quantity != null)
            {
                if (Quantity != amount.Quantity)
                {
                    return false;
                }
            }

            if (Range != null || amount.Range != null)
            {
                if (Range != amount.Range)
                {
                    return false;
                }
            }

            if (Measurement != null || amount.Measurement != null)
            {
                if (Measurement != null && amount.Measurement != null)
                {
                    if (!MeasurementConverter.Shared.IsEquivalent(MeasurementText, amount.MeasurementText))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            if (Unit != null || amount.Unit != null)
            {
                if (Unit != null && amount.Unit != null)
                {
                    if (!MeasurementConverter.Shared.IsEquivalent(Unit, amount.Unit))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Merges amount into this one in place and always returns true. Example: adding 4 tbsp to
        /// 1 cup first converts the tablespoon values into cups, adds them, then lets the converter
        /// rescale the sum to another measurement if it chooses.
        /// </summary>
        public bool Add(ParsedAmount amount)
        {
            Fraction? quantity = amount.Quantity;
            Fraction? range = amount.Range;

            if (Measurement != null && amount.Measurement != null)
            {
                string measurement = MeasurementConverter.Shared.Normalize(MeasurementText);
                string otherMeasurement = MeasurementConverter.Shared.Normalize(amount.MeasurementText);
                // Names are compared after Normalize, so two spellings of one measurement skip
                // conversion.
                if (measurement != otherMeasurement)
                {
                    if (amount.Quantity != null)
                    {
                        quantity = MeasurementConverter.Shared.ConvertMeasurement(amount.Quantity!, otherMeasurement, measurement);
                    }
                    if (amount.Range != null)
                    {
                        range = MeasurementConverter.Shared.ConvertMeasurement(amount.Range!, otherMeasurement, measurement);
                    }
                }
            }

            // Values are added only when both sides have them; a missing Quantity or Range on this
            // side stays missing, and Inner and Extra are not merged.
            if (Quantity != null && quantity != null)
            {
                Quantity += quantity;
            }

            if (Range != null && range != null)
            {
                Range += range;
            }

            // Rescaling needs both sides to have had a measurement; when the converter declines,
            // Measurement is still set to MeasurementText, which replaces a stored "t" with its
            // original spelling.
            if (Quantity != null && Measurement != null && amount.Measurement != null)
            {
                (bool rescaled, Fraction newQuantity, Fraction? newRange, string newMeasurement) = MeasurementConverter.Shared.RescaleQuantityRange(Quantity!, Range, MeasurementText);
                if (rescaled)
                {
                    Quantity = newQuantity;
                    Range = newRange;
                    Measurement = newMeasurement;
                }
                else
                {
                    Measurement = MeasurementText;
                }
            }

            // Rewriting the nodes last keeps Text in step with the new values.
            UpdateText();

            return true;
        }

        /// <summary>
        /// Pushes the current values back into the referenced nodes. QuantityNode, RangeNode,
        /// MeasurementElement and UnitElement must be set whenever their matching value is, each
        /// with at least one element or token, or the ! dereferences and First calls throw.
        /// </summary>
        public void UpdateText()
        {
            MeasurementConverter converter = MeasurementConverter.Shared;

            if (Measurement != null)
            {
                // Plural for a quantity or range above one or exactly zero, singular otherwise: 2
                // cups and 0 cups, but 1 cup and 1/2 cup.
                if ((Quantity != null && (Quantity.ToDouble() > 1 || Quantity.ToDouble() == 0)) || (Range != null && (Range!.ToDouble() > 1 || Range!.ToDouble() == 0)))
                {
                    Measurement = converter.FindPlural(Measurement);
                }
                else
                {
                    Measurement = converter.FindSingular(Measurement);
                }
            }
            // A unit is inflected only when there is no measurement; otherwise it keeps its
            // current form.
            if (Unit != null && Measurement == null)
            {
                if ((Quantity != null && (Quantity.ToDouble() > 1 || Quantity.ToDouble() == 0)) || (Range != null && (Range!.ToDouble() > 1 || Range!.ToDouble() == 0)))
                {
                    Unit = converter.FindPlural(Unit);
                }
                else
                {
                    Unit = converter.FindSingular(Unit);
                }
            }

            if (Quantity != null)
            {
                string quantity = converter.PrintQuantity(Quantity, Measurement);
                // The quantity tree is collapsed to a single Number element that keeps the first
                // element's Index, so the sort in Text still places it where the original quantity
                // was, plus the original spacing, prefix and suffix.
                int index = QuantityNode?.Elements.First()?.Index ?? 0;
                string leadingSpace = QuantityNode?.Elements.First()?.Tokens.First()?.LeadingSpace ?? "";
                string trailingSpace = QuantityNode?.Elements.Last()?.Tokens.Last()?.TrailingSpace ?? "";
                string prefix = QuantityNode?.Elements.First()?.Tokens.First()?.Prefix ?? "";
                string suffix = QuantityNode?.Elements.Last()?.Tokens.First()?.Suffix ?? "";
                Element element = new Element(Tag.Number, new Token(quantity, quantity, leadingSpace, trailingSpace, prefix, suffix));
                element.Index = index;
                // Replacing Children discards all of the tree's original child nodes, so Text
                // shows only the printed value.
                QuantityNode!.Children = new List<Node>() { element };
            }

            if (Range != null)
            {
                string range = converter.PrintQuantity(Range, Measurement);
                int index = RangeNode?.Elements.First()?.Index ?? 0;
                string leadingSpace = RangeNode?.Elements.First()?.Tokens.First()?.LeadingSpace ?? "";
                string trailingSpace = RangeNode?.Elements.Last()?.Tokens.Last()?.TrailingSpace ?? "";
                string prefix = RangeNode?.Elements.First()?.Tokens.First()?.Prefix ?? "";
                string suffix = RangeNode?.Elements.Last()?.Tokens.First()?.Suffix ?? "";
                Element element = new Element(Tag.Number, new Token(range, range, leadingSpace, trailingSpace, prefix, suffix));
                element.Index = index;
                RangeNode!.Children = new List<Node>() { element };
            }

            if (Measurement != null)
            {
                string? word = MeasurementElement?.Tokens.First()?.Original;

                // If they capitalized something to make it stand out, we need to keep that
                string leadingSpace = MeasurementElement?.Tokens.First()?.LeadingSpace ?? "";
                string trailingSpace = MeasurementElement?.Tokens.Last()?.TrailingSpace ?? "";
                string prefix = MeasurementElement?.Tokens.First()?.Prefix ?? "";
                string suffix = MeasurementElement?.Tokens.Last()?.Suffix ?? "";
                bool capitalized = word?.IsCapitalized() ?? false;
                bool allCaps = word?.IsAllCaps() ?? false;
                string actual = Measurement;
                // Case of the original word is carried over, with all caps giving an upper-case
                // measurement and a capitalized word a capitalized one, except when the original
                // is exactly "T", where Measurement is written as stored.
                if (word != "T")
                {
                    if (allCaps)
                    {
                        actual = Measurement.ToUpper();
                    }
                    else if (capitalized)
                    {
                        actual = Measurement.Capitalize();
                    }
                }
                MeasurementElement!.Tokens = new List<Token>() { new Token(actual, actual, leadingSpace, trailingSpace, prefix, suffix) };
            }

            if (Unit != null)
            {
                string leadingSpace = UnitElement?.Tokens.First()?.LeadingSpace ?? "";
                string trailingSpace = UnitElement?.Tokens.Last()?.TrailingSpace ?? "";
                string prefix = UnitElement?.Tokens.First()?.Prefix ?? "";
                string suffix = UnitElement?.Tokens.Last()?.Suffix ?? "";
                UnitElement!.Tokens = new List<Token>() { new Token(Unit, Unit, leadingSpace, trailingSpace, prefix, suffix) };
            }
        }

        /// <summary>
        /// Copies values and nodes so that calling Add or UpdateText on the copy rewrites only the
        /// copy's nodes and leaves the original's Text unchanged.
        /// </summary>
        public ParsedAmount Copy()
        {
            ParsedAmount copy = new ParsedAmount();
            copy.Quantity = Quantity?.Copy();
            copy.Range = Range?.Copy();
            copy.Unit = Unit;
            copy.Measurement = Measurement;
            copy.Inner = Inner?.Copy();
            copy.Extra = Extra?.Copy();
            copy.Modifier = Modifier;
            foreach (Node node in QuantityTextNodes)
            {
                Node newNode = node.Copy();
                // References are re-linked by identity within the lists; a referenced node absent
                // from its list leaves the copy's reference null, as does a ModifierNode that is
                // not a Tree.
                if (node == QuantityNode)
                {
                    copy.QuantityNode = newNode as Tree;
                }
                else if (node == RangeNode)
                {
                    copy.RangeNode = newNode as Tree;
                }
                copy.QuantityTextNodes.Add(newNode);
            }
            foreach (Node node in UnitTextNodes)
            {
                Node newNode = node.Copy();
                if (node == ModifierNode)
                {
                    copy.ModifierNode = newNode as Tree;
                }
                else if (node == UnitElement)
                {
                    copy.UnitElement = newNode as Element;
                }
                else if (node == MeasurementElement)
                {
                    copy.MeasurementElement = newNode as Element;
                }
                copy.UnitTextNodes.Add(newNode);
            }
            // MiscElements is not copied and starts empty in the copy.
            copy.InnerTextNodes = InnerTextNodes.Select(o => o.Copy()).ToList();
            copy.IncludeInnerInUnitText = IncludeInnerInUnitText;

            return copy;
        }
    }
}
