/*
 * Parses one line of ingredient text into an IngredientGroup that holds the ingredient nodes, the
 * amount, leftover words in Misc and trailing words in Instructions. Extract reduces the line to a
 * Sequence of tagged elements and labelled trees. It then makes ordered passes with a NodeMatcher
 * over one shared node list, each pass rewriting or removing nodes for the next. Modifier trees
 * become ModifierGroup nodes, ingredient words become IngredientNode nodes that absorb their
 * neighbours, and those become IngredientGroup nodes that absorb following ingredients. Amount
 * extraction then consumes quantity nodes, and the Extract_ helpers turn labelled trees into
 * ParsedAmount and modifier objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Paprika.Shared.Ingredients
{
	public class IngredientExtractor : NumberExtractor
    {
		/// <summary>
		/// One lazily created instance for shared use. The reducer below is static, so every
		/// instance uses the same one.
		/// </summary>
		private static readonly Lazy<IngredientExtractor> _Shared = new Lazy<IngredientExtractor>(() => new IngredientExtractor());
		public static IngredientExtractor Shared
		{
			get => _Shared.Value;
		}

		private static Reducer reducer = new IngredientReducer();

		public IngredientGroup Extract(string line, bool preprocess = true)
		{
			Sequence sequence = reducer.Reduce(line, preprocess);
			// Every pass works on m.Nodes, a new List built from the sequence's nodes, so removals
			// here do not shrink the list kept in sequence.
			NodeMatcher m = new NodeMatcher(new List<Node>(sequence.Nodes));

			m.Index = 0;
			while (m.IsValid())
			{
				if (m.Label("MG").Matches())
				{
					ModifierGroup mg = Extract_MG(m.NodeAt(0) as Tree);
					m.ReplaceNode(mg);
				}
				m.Index++;
			}

			m.Index = 0;
			while (m.IsValid())
			{
				// ExpandIngredientLeft can remove modifier nodes in front of the new node, which
				// shifts its position, so the index is looked up again before advancing past it.
				if (m.Tag(Tag.Ingredient).Matches())
				{
					IngredientNode ingredient = new IngredientNode(m.NodeAt(0) as Element);
					m.ReplaceNode(ingredient);
					this.ExpandIngredientLeft(m.Nodes, ingredient);
					m.Index = m.Nodes.IndexOf(ingredient);
				}
				m.Index++;
			}

			m.Index = 0;
			while (m.IsValid())
			{
				if (m.Class(typeof(IngredientNode)).Matches())
				{
					// Nodes absorbed to the right are removed from the list, so the next step
					// lands on the first node that was not absorbed.
					this.ExpandIngredientRight(m.Nodes, m.NodeAt(0) as IngredientNode);
				}
				m.Index++;
			}

			m.Index = 0;
			while (m.IsValid())
			{
				if (m.Class(typeof(IngredientNode)).Matches())
				{
					// An IngredientNode already absorbed by an earlier group has left the list, so
					// only ingredients that no group picked up start a group of their own. For
					// example, with salt, "and", pepper nodes, the salt group takes "and" and
					// pepper, leaving a single group.
					IngredientGroup group = new IngredientGroup(m.NodeAt(0));
					m.ReplaceNode(group);
					this.ExpandIngredientGroupRight(m.Nodes, group);
				}
				m.Index++;
			}

			// Only the first group in the list becomes the result; any later group ends up among
			// the leftover nodes split off below.
			IngredientGroup found = null;
			m.Index = 0;
			while (m.IsValid())
			{
				if (m.Class(typeof(IngredientGroup)).Matches())
				{
					found = m.NodeAt(0) as IngredientGroup;
					break;
				}
				m.Index++;
			}

			IngredientGroup result = null;
			if (found != null)
			{
				result = found;
				// The amount is looked for among all remaining nodes, the group included, and
				// matched nodes are removed before the rest is split.
				result.Amount = this.ExtractAmount(m.Nodes);
				result.Finalize();
				// Walks leftward from the node just before the group and pops each one into Misc,
				// so Misc receives the preceding nodes nearest-first and the group ends up at the
				// front of the list.
				m.Index = m.Nodes.IndexOf(result) - 1;

				while (m.IsValid())
				{
					result.Misc.AddRange(m.Pop());
					m.Index--;
				}

				// A "(" among the preceding nodes without a matching ")" means the group sits
				// inside an open parenthesis. In that case the nodes after the group are treated
				// as part of that aside and go to Misc instead of Instructions.
				bool leftParen = false;
				bool rightParen = false;
				foreach (Node node in result.Misc)
				{
					if (node is Element element)
					{
						if (element.Token == "(")
						{
							leftParen = true;
						}
						else if (element.Token == ")")
						{
							rightParen = true;
						}
					}
				}

				m.Index = m.Nodes.IndexOf(result) + 1;
				// Pop removes the node at Index and the next one slides into its place, so the
				// loop drains the list to its end without moving Index.
				while (m.IsValid())
				{
					if (leftParen && rightParen == false)
					{
						result.Misc.AddRange(m.Pop());
					}
					else
					{
						result.Instructions.AddRange(m.Pop());
					}
				}
			}
			else
			{
				// When no ingredient was recognized, a group with no ingredient node still carries
				// any amount found, and every other node goes to Misc.
				result = new IngredientGroup(null);
				result.Amount = this.ExtractAmount(m.Nodes);
				result.Finalize();

				m.Index = 0;
				while (m.IsValid())
				{
					result.Misc.AddRange(m.Pop());
				}
			}
			result.Sequence = sequence;

			return result;
		}

		/// <summary>
		/// Walks leftward from the node before the ingredient and moves each ModifierGroup into the
		/// ingredient's Modifiers. Each one is inserted at the front so they keep their
		/// left-to-right order. Other nodes are stepped over and stay in the list. The walk stops
		/// at another IngredientNode, a unit-tagged element or an opening parenthesis, so modifiers
		/// beyond those stay in the list.
		/// </summary>
		private void ExpandIngredientLeft(List<Node> nodes, IngredientNode ingredient)
		{
			NodeMatcher m = new NodeMatcher(nodes);
			m.Index = m.Nodes.IndexOf(ingredient) - 1;
			while (m.IsValid())
			{
				if (m.Class(typeof(ModifierGroup)).Matches())
				{
					ingredient.Modifiers.Insert(0, m.NodeAt(0));
					m.Pop();
				}
				else if (m.Class(typeof(IngredientNode)).Matches() || m.Tag(Tag.Unit).Matches() || m.Token("(").Matches())
				{
					break;
				}
				m.Index--;
			}
		}

		/// <summary>
		/// Absorbs nodes that directly follow the ingredient. Each branch pops what it takes so the
		/// next node slides to Index, and any unmatched node ends the walk. Modifier groups,
		/// optionally after a comma or dash, join Modifiers. Further ingredient or unit words, "or"
		/// plus a unit, and a parenthesized unit join Ingredients as elements.
		/// </summary>
		private void ExpandIngredientRight(List<Node> nodes, IngredientNode ingredient)
		{
			NodeMatcher m = new NodeMatcher(nodes);
			m.Index = m.Nodes.IndexOf(ingredient) + 1;
			while (m.IsValid())
			{
				// A comma or dash followed by a unit and an instruction, with or without a
				// modifier group in between, is left in place for the amount and instruction
				// steps.
				if (m.Token(",", "-").Tag(Tag.Unit).Tag(Tag.Instruction).Matches() || m.Token(",", "-").Class(typeof(ModifierGroup)).Tag(Tag.Unit).Tag(Tag.Instruction).Matches())
				{
					break;
				}
				else if (m.Class(typeof(ModifierGroup)).Matches())
				{
					ingredient.Modifiers.AddRange(m.Pop());
				}
				else if (m.Token(",", "-").Class(typeof(ModifierGroup)).Matches())
				{
					ingredient.Modifiers.AddRange(m.Pop(2));
				}
				else if (m.Tag(Tag.Ingredient).Matches())
				{
					ingredient.Ingredients.AddRange(m.Pop().Cast<Element>());
				}
				else if (m.Tag(Tag.Unit).Matches())
				{
					ingredient.Ingredients.AddRange(m.Pop().Cast<Element>());
				}
				else if (m.Token("or").Tag(Tag.Unit).Matches())
				{
					ingredient.Ingredients.AddRange(m.Pop(2).Cast<Element>());
				}
				else if (m.Token("(").Tag(Tag.Unit).Token(")").Matches())
				{
					ingredient.Ingredients.AddRange(m.Pop(3).Cast<Element>());
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Appends following IngredientNodes to the group together with their joining tokens, such
		/// as "and", "or", "with", ", and", "w /", a parenthesized ingredient or "( or ...)".
		/// Adjacent ingredient nodes with no joiner are also appended; the first node that fits
		/// none of these forms ends the walk.
		/// </summary>
		private void ExpandIngredientGroupRight(List<Node> nodes, IngredientGroup group)
		{
			NodeMatcher m = new NodeMatcher(nodes);
			m.Index = m.Nodes.IndexOf(group) + 1;
			while (m.IsValid())
			{
				if (m.Token("and", "or", "/", "&", "with", "in", ",", "for").Class(typeof(IngredientNode)).Matches())
				{
					group.Nodes.AddRange(m.Pop(2));
				}
				else if (m.Token(",").Token("and", "or", "&", "with").Class(typeof(IngredientNode)).Matches())
				{
					group.Nodes.AddRange(m.Pop(3));
				}
				else if (m.Token("w").Token("/").Class(typeof(IngredientNode)).Matches())
				{
					group.Nodes.AddRange(m.Pop(3));
				}
				else if (m.Token("(").Class(typeof(IngredientNode)).Token(")").Matches())
				{
					group.Nodes.AddRange(m.Pop(3));
				}
				else if (m.Token("(").Token("or").Class(typeof(IngredientNode)).Token(")").Matches())
				{
					group.Nodes.AddRange(m.Pop(4));
				}
				else if (m.Class(typeof(IngredientNode)).Matches())
				{
					group.Nodes.AddRange(m.Pop());
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Tries three places in order: an amount opening the remaining nodes, then one closing
		/// them, then one anywhere. The first two remove the matched nodes from the list, while the
		/// third leaves them in place.
		/// </summary>
		private ParsedAmount ExtractAmount(List<Node> nodes)
		{
			ParsedAmount amount = ExtractAmountLeft(nodes, true);
			if (amount == null)
			{
				amount = ExtractAmountRight(nodes);
			}
			if (amount == null)
			{
				amount = ExtractAmountLeft(nodes, false);
			}
			return amount;
		}

		/// <summary>
		/// With left true only the first node is tried, because the final else ends the loop after
		/// one position, so the amount must open the list. With left false the scan moves through
		/// every position but only the labelled-tree forms are tried. Nothing they match is popped,
		/// and a bare NP is accepted only when followed by "of". Each form with a trailing "of" is
		/// tested before its plain form so the "of" is consumed with it.
		/// </summary>
		private ParsedAmount ExtractAmountLeft(List<Node> nodes, bool left)
		{
			ParsedAmount result = null;
			NodeMatcher m = new NodeMatcher(nodes);
			m.Index = 0;

			while (m.IsValid())
			{
				if (m.Label("MUP").Token("of").Matches())
				{
					result = Extract_MUP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (m.Label("MUP").Matches())
				{
					result = Extract_MUP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (m.Label("PMP").Matches())
				{
					result = Extract_PMP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (m.Label("PUP").Matches())
				{
					result = Extract_PUP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (m.Label("MP").Token("of").Matches())
				{
					result = Extract_MP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (m.Label("MP").Matches())
				{
					result = Extract_MP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (m.Label("UP").Token("of").Matches())
				{
					result = Extract_UP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (m.Label("UP").Matches())
				{
					result = Extract_UP(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (m.Label("NP").Token("of").Matches())
				{
					Tree np = m.NodeAt(0) as Tree;
					result = new ParsedAmount(Extract_NP(np), null);
					result.QuantityNode = np;
					result.QuantityTextNodes.Add(np);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (left && m.Label("NP").Matches())
				{
					Tree np = m.NodeAt(0) as Tree;
					result = new ParsedAmount(Extract_NP(np), null);
					result.QuantityNode = np;
					result.QuantityTextNodes.Add(np);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (left && m.Label("QR").Matches())
				{
					result = Extract_QR(m.NodeAt(0) as Tree);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (left && m.Tag(Tag.Unit).Token("of").Matches())
				{
					Element unit = m.NodeAt(0) as Element;
					result = new ParsedAmount(null, null);
					result.Unit = unit.Token;
					result.UnitElement = unit;
					result.UnitTextNodes.Add(unit);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (left && m.Tag(Tag.Unit).Matches())
				{
					Element unit = m.NodeAt(0) as Element;
					result = new ParsedAmount(null, null);
					result.Unit = unit.Token;
					result.UnitElement = unit;
					result.UnitTextNodes.Add(unit);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (left && m.Tag(Tag.Measurement).Token("of").Matches())
				{
					Element measurement = m.NodeAt(0) as Element;
					result = new ParsedAmount(null, null);
					result.Measurement = measurement.Token;
					result.MeasurementElement = measurement;
					result.UnitTextNodes.Add(measurement);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (left && m.Tag(Tag.Measurement).Matches())
				{
					Element measurement = m.NodeAt(0) as Element;
					result = new ParsedAmount(null, null);
					result.Measurement = measurement.Token;
					result.MeasurementElement = measurement;
					result.UnitTextNodes.Add(measurement);
					if (left)
					{
						m.Pop(1);
					}
					break;
				}
				else if (left && m.Class(typeof(ModifierGroup)).Tag(Tag.Unit).Token("of").Matches())
				{
					ModifierGroup modifier = m.NodeAt(0) as ModifierGroup;
					Element unit = m.NodeAt(1) as Element;
					result = new ParsedAmount(null, null);
					result.Modifier = modifier.Node.Text;
					result.ModifierNode = modifier.Node;
					result.UnitTextNodes.Add(modifier.Node);
					result.Unit = unit.Token;
					result.UnitElement = unit;
					result.UnitTextNodes.Add(unit);
					if (left)
					{
						m.Pop(3);
					}
					break;
				}
				else if (left && m.Class(typeof(ModifierGroup)).Tag(Tag.Unit).Matches())
				{
					ModifierGroup modifier = m.NodeAt(0) as ModifierGroup;
					Element unit = m.NodeAt(1) as Element;
					result = new ParsedAmount(null, null);
					result.Modifier = modifier.Node.Text;
					result.ModifierNode = modifier.Node;
					result.UnitTextNodes.Add(modifier.Node);
					result.Unit = unit.Token;
					result.UnitElement = unit;
					result.UnitTextNodes.Add(unit);
					if (left)
					{
						m.Pop(2);
					}
					break;
				}
				else if (left)
				{
					break;
				}
				m.Index++;
			}

			// Once an amount is found, a later "plus" followed by a measured amount, optionally
			// after a comma or dash, is removed from the list and stored as Extra; this runs in
			// both modes.
			if (result != null && result.Extra == null)
			{
				m.Index = 0;
				while (m.IsValid())
				{
					if (m.Token(",", "-").Token("plus").Label("MP").Matches())
					{
						result.Extra = this.Extract_MP(m.NodeAt(2) as Tree);
						m.Pop(3);
						break;
					}
					else if (m.Token("plus").Label("MP").Matches())
					{
						result.Extra = this.Extract_MP(m.NodeAt(1) as Tree);
						m.Pop(2);
						break;
					}
					m.Index++;
				}
			}

			return result;
		}

		/// <summary>
		/// Looks only at the last node. A bare MUP, PMP or PUP tree is accepted there, while the
		/// other forms need a comma or dash before them. Matches(true) makes a pattern end at
		/// Index, so NodeAt(0) is the last node and NodeAt(-2) or NodeAt(-3) reach earlier ones.
		/// The two "plus" forms are tested before the plain comma-MP form, which would otherwise
		/// match their last two nodes.
		/// </summary>
		private ParsedAmount ExtractAmountRight(List<Node> nodes)
		{
			ParsedAmount amount = null;
			NodeMatcher m = new NodeMatcher(nodes);
			m.Index = m.Nodes.Count - 1;

			if (m.Label("MUP").Matches())
			{
				amount = Extract_MUP(m.NodeAt(0) as Tree);
				m.Pop();
			}
			else if (m.Label("PMP").Matches())
			{
				amount = Extract_PMP(m.NodeAt(0) as Tree);
				m.Pop();
			}
			else if (m.Label("PUP").Matches())
			{
				amount = Extract_PUP(m.NodeAt(0) as Tree);
				m.Pop();
			}
			else if (m.Token(",", "-").Label("NP").Matches(true))
			{
				Tree np = m.NodeAt(0) as Tree;
				amount = new ParsedAmount(Extract_NP(np), null);
				amount.QuantityNode = np;
				amount.QuantityTextNodes.Add(np);
				m.Pop(2, true);
			}
			else if (m.Token(",", "-").Label("MUP").Matches(true))
			{
				amount = Extract_MUP(m.NodeAt(0) as Tree);
				m.Pop(2, true);
			}
			else if (m.Token(",", "-").Label("MP").Token("plus").Label("MP").Matches(true))
			{
				amount = Extract_MP(m.NodeAt(-2) as Tree);
				amount.Extra = Extract_MP(m.NodeAt(0) as Tree);
				m.Pop(4, true);
			}
			else if (m.Token(",", "-").Label("MP").Token(",", "-").Token("plus").Label("MP").Matches(true))
			{
				amount = Extract_MP(m.NodeAt(-3) as Tree);
				amount.Extra = Extract_MP(m.NodeAt(0) as Tree);
				m.Pop(5, true);
			}
			else if (m.Token(",", "-").Label("MP").Matches(true))
			{
				amount = Extract_MP(m.NodeAt(0) as Tree);
				m.Pop(2, true);
			}
			else if (m.Token(",", "-").Label("UP").Matches(true))
			{
				amount = Extract_UP(m.NodeAt(0) as Tree);
				m.Pop(2, true);
			}

			return amount;
		}

		/// <summary>
		/// Builds a ModifierGroup from a labelled tree. MO children become members, MAL, MOL and
		/// nested MG children become sub-groups, and ML children are flattened into this group;
		/// element children are skipped.
		/// </summary>
		private ModifierGroup Extract_MG(Tree tree)
		{
			ModifierGroup group = new ModifierGroup(tree);
			foreach (Node node in tree.Children)
			{
				if (node is Tree child)
				{
					if (child.Label == "MO")
					{
						ModifierNode modifier = this.Extract_MO(child);
						group.Modifiers.Add(modifier);
					}
					else if (child.Label == "MAL" || child.Label == "MOL")
					{
						ModifierGroup subGroup = this.Extract_MOL_MAL(child);
						group.Modifiers.Add(subGroup);
					}
					else if (child.Label == "MG")
					{
						ModifierGroup subGroup = this.Extract_MG(child);
						group.Modifiers.Add(subGroup);
					}
					else if (child.Label == "ML")
					{
						this.Extract_ML(child, group);
					}
				}
			}
			return group;
		}

		private ModifierGroup Extract_MOL_MAL(Tree tree)
		{
			// An MOL tree yields a group of type Or, and an MAL tree keeps whatever type
			// ModifierGroup starts with.
			ModifierGroup group = new ModifierGroup(tree);
			if (tree.Label == "MOL")
			{
				group.Type = ModifierGroupType.Or;
			}
			foreach (Node node in tree.Children)
			{
				if (node is Tree child)
				{
					if (child.Label == "MO")
					{
						ModifierNode matched = this.Extract_MO(child);
						group.Modifiers.Add(matched);
					}
					else if (child.Label == "ML")
					{
						this.Extract_ML(child, group);
					}
				}
			}
			return group;
		}

		/// <summary>
		/// Recursive flattening: every MO found at any depth of nested ML trees is appended to the
		/// same group in order.
		/// </summary>
		private void Extract_ML(Tree tree, ModifierGroup group)
		{
			foreach (Node node in tree.Children)
			{
				if (node is Tree child)
				{
					if (child.Label == "MO")
					{
						ModifierNode matched = this.Extract_MO(child);
						group.Modifiers.Add(matched);
					}
					else if (child.Label == "ML")
					{
						this.Extract_ML(child, group);
					}
				}
			}
		}

		/// <summary>
		/// The name comes from the last recognised child, since each match overwrites it. That
		/// child can be a modifier-tagged word, a PCT tree turned into a percentage, or the text of
		/// a TH or AR tree. With no such child, the name stays as constructed.
		/// </summary>
		private ModifierNode Extract_MO(Tree tree)
		{
			ModifierNode value = new ModifierNode();
			foreach (Node node in tree.Children)
			{
				if (node is Element element)
				{
					if (element.Tag == Tag.Modifier)
					{
						value.Name = element.Token;
					}
				}
				else if (node is Tree child)
				{
					if (child.Label == "PCT")
					{
						value.Name = this.Extract_PCT(child);
					}
					else if (child.Label == "TH")
					{
						value.Name = child.Text;
					}
					else if (child.Label == "AR")
					{
						value.Name = child.Text;
					}
				}
			}
			return value;
		}

		private string Extract_PCT(Tree tree)
		{
			// The first child is read as a tree, and the number parsed from it is followed by "%".
			return this.Extract_NP(tree.Children[0] as Tree).ToString() + "%";
		}

		/// <summary>
		/// Reads children in order. The first NP or MP child creates the result, and a later MP,
		/// PMP or PUP child becomes its Inner amount. An UP or QR child replaces the result
		/// outright. An MG child or a unit-tagged element adds modifier or unit text to whatever
		/// result exists at that point.
		/// </summary>
		private ParsedAmount Extract_MUP(Tree tree)
		{
			ParsedAmount result = null;
			foreach (Node node in tree.Children)
			{
				if (node is Tree child)
				{
					if (child.Label == "NP")
					{
						result = new ParsedAmount(null, null);
						result.Quantity = this.Extract_NP(child);
						result.QuantityNode = child;
						result.QuantityTextNodes.Add(child);
					}
					else if (child.Label == "PMP")
					{
						result.Inner = this.Extract_PMP(child);
						result.InnerTextNodes.Add(child);
					}
					else if (child.Label == "MP")
					{
						if (result == null)
						{
							result = this.Extract_MP(child);
						}
						else
						{
							result.Inner = this.Extract_MP(child);
							result.InnerTextNodes.Add(child);
						}

					}
					else if (child.Label == "UP")
					{
						result = this.Extract_UP(child);
					}
					else if (child.Label == "QR")
					{
						result = this.Extract_QR(child);
					}
					else if (child.Label == "PUP")
					{
						result.Inner = this.Extract_PUP(child);
						result.InnerTextNodes.Add(child);
					}
					else if (child.Label == "MG")
					{
						result.Modifier = child.Text;
						result.ModifierNode = child;
						result.UnitTextNodes.Add(child);
					}
				}
				else if (node is Element element && element.Tag == Tag.Unit)
				{
					result.Unit = element.Token;
					result.UnitElement = element;
					result.UnitTextNodes.Add(element);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the amount of the first MP child, or null when there is none; Extract_PUP does
		/// the same with the first UP child.
		/// </summary>
		private ParsedAmount Extract_PMP(Tree tree)
		{
			foreach (Node node in tree.Children)
			{
				if (node is Tree child && child.Label == "MP")
				{
					return this.Extract_MP(child);
				}
			}
			return null;
		}

		private ParsedAmount Extract_PUP(Tree tree)
		{
			foreach (Node node in tree.Children)
			{
				if (node is Tree child && child.Label == "UP")
				{
					return this.Extract_UP(child);
				}
			}
			return null;
		}

		/// <summary>
		/// Child 0 supplies the quantity, and child 1, if present, a measurement, an instruction or
		/// modifier-group text. The child count decides the rest. With 3 children the third is a
		/// measurement that overrides child 1's. With 4, the third and fourth are a number and
		/// measurement stored as Extra. With 5, the fourth and fifth form Inner, and the third
		/// appears only in the inner text nodes.
		/// </summary>
		private ParsedAmount Extract_MP(Tree tree)
		{
			ParsedAmount result = null;

			if (tree.Children[0] is Tree child)
			{
				if (child.Label == "QR")
				{
					result = Extract_QR(child);
				}
				else if (child.Label == "NP")
				{
					result = new ParsedAmount(null, null);
					result.Quantity = this.Extract_NP(child);
					result.QuantityNode = child;
					result.QuantityTextNodes.Add(child);
				}
			}

			if (tree.Children.Count >= 2)
			{
				Node childNode = tree.Children[1];
				if (childNode is Element element)
				{
					if (element.Tag == Tag.Measurement)
					{
						result.Measurement = element.Token;
						result.MeasurementElement = element;
					}
					else if (element.Tag == Tag.Instruction)
					{
						result.Modifier = element.Token;
						result.ModifierNode = element;
					}
				}
				else if (childNode is Tree childTree)
				{
					if (childTree.Label == "MG")
					{
						result.Modifier = childTree.Text;
						result.ModifierNode = childTree;
					}
				}
				// Child 1 counts as unit text whatever kind it is, so the unit text covers it even
				// when it set no field.
				result.UnitTextNodes.Add(childNode);
			}

			if (tree.Children.Count == 3)
			{
				Node node = tree.Children[2];
				if (node is Element element && element.Tag == Tag.Measurement)
				{
					result.Measurement = element.Token;
					result.MeasurementElement = element;
				}
				result.UnitTextNodes.Add(node);
			}

			else if (tree.Children.Count == 4)
			{
				Node firstNode = tree.Children[2];
				Node secondNode = tree.Children[3];

				if (firstNode is Tree child1)
				{
					result.Extra = new ParsedAmount(Extract_NP(child1), null);
					result.Extra.QuantityNode = child1;
					result.Extra.QuantityTextNodes.Add(child1);
				}

				if (secondNode is Element element)
				{
					result.Extra.Measurement = element.Token;
					result.Extra.MeasurementElement = element;
				}

				result.UnitTextNodes.Add(firstNode);
				result.UnitTextNodes.Add(secondNode);
			}

			else if (tree.Children.Count == 5)
			{
				Node firstNode = tree.Children[2];
				Node secondNode = tree.Children[3];
				Node thirdNode = tree.Children[4];

				if (secondNode is Tree child2)
				{
					result.Inner = new ParsedAmount(Extract_NP(child2), null);
					result.Inner.QuantityNode = child2;
					result.Inner.QuantityTextNodes.Add(secondNode);
				}

				if (thirdNode is Element element)
				{
					result.Inner.Measurement = element.Token;
					result.Inner.MeasurementElement = element;
				}

				result.InnerTextNodes.Add(firstNode);
				result.InnerTextNodes.Add(secondNode);
				result.InnerTextNodes.Add(thirdNode);
			}

			return result;
		}

		/// <summary>
		/// Accepts two layouts. One is a leading unit element with the quantity tree at index 2.
		/// The other is a leading quantity tree followed by a unit, instruction or modifier-group
		/// node at index 1 and, optionally, an element at index 2 that is then taken as the unit.
		/// </summary>
		private ParsedAmount Extract_UP(Tree tree)
		{
			ParsedAmount result = null;

			if (tree.Children[0] is Element unit && unit.Tag == Tag.Unit)
			{
				if (tree.Children[2] is Tree child)
				{
					if (child.Label == "QR")
					{
						result = this.Extract_QR(child);
					}
					else if (child.Label == "NP")
					{
						result = new ParsedAmount(null, null);
						result.Quantity = this.Extract_NP(child);
						result.QuantityNode = child;
						result.QuantityTextNodes.Add(child);
					}
				}
			}
			else if (tree.Children[0] is Tree child)
			{
				if (child.Label == "QR")
				{
					result = this.Extract_QR(child);
				}
				else if (child.Label == "NP")
				{
					result = new ParsedAmount(null, null);
					result.Quantity = this.Extract_NP(child);
					result.QuantityNode = child;
					result.QuantityTextNodes.Add(child);
				}
				if (tree.Children.Count >= 2)
				{
					Node childNode = tree.Children[1];
					if (childNode is Element element)
					{
						if (element.Tag == Tag.Unit)
						{
							result.Unit = element.Token;
							result.UnitElement = element;
						}
						else if (element.Tag == Tag.Instruction)
						{
							result.Modifier = element.Token;
							result.ModifierNode = element;
						}
					}
					else if (childNode is Tree childTree)
					{
						if (childTree.Label == "MG")
						{
							result.Modifier = childTree.Text;
							result.ModifierNode = childTree;
						}
					}
					result.UnitTextNodes.Add(childNode);
				}
				if (tree.Children.Count >= 3)
				{
					Node node = tree.Children[2];
					if (node is Element element)
					{
						// An element at index 2 overrides any unit set from index 1.
						result.Unit = element.Token;
						result.UnitElement = element;
						result.UnitTextNodes.Add(element);
					}
				}
			}

			return result;
		}
	}
}
