/*
 * Turns a tagged line into a tree by repeatedly rewriting spans of nodes according to a grammar.
 * Each grammar string becomes a Rule made of literal and tag parts, with a priority. Reducer sorts
 * the rules once. Reduce then gets a node sequence from the tagger and loops: it finds the first
 * rule, in sorted order, that matches at its leftmost possible position, and replaces the matched
 * nodes with one Tree labelled by the rule. The loop ends when no rule matches anywhere, and
 * IngredientReducer supplies the grammar for ingredient lines.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients
{
  public class RulePart
  {
    public string Token { get; set; }
    public RuleType Type { get; set; }
  }

  /// <summary>
  /// Parses one grammar string such as "NUMBER 'and' FRACTION (920)" into three parts: a NUMBER
  /// tag, the literal and, and a FRACTION tag, with Priority 920 and Length 3.
  /// </summary>
  public class Rule
  {
    /// <summary>
    /// Splits on whitespace but keeps a quoted phrase as one part, so 'inch thick' stays a single
    /// literal matched against one element's token.
    /// </summary>
    private static Regex WhitespaceRegex = new Regex(@"('.*?'|\S+)");
    private static Regex PriorityRegex = new Regex(@"\((\d+)\)");
    private static Regex StringLiteralRegex = new Regex(@"'(.*)'");

    private string Value;
    public string Label { get; }
    public int Length { get; }
    /// <summary>
    /// Used when the last part is not a parenthesised number.
    /// </summary>
    public int Priority { get; } = 100;
    public List<RulePart> Parts { get; } = new List<RulePart>();

    public Rule(string label, string value)
    {
      Label = label;
      Value = value;

      var parts = WhitespaceRegex.FindAll(value).ToList();
      // Only the last part is checked for a priority. The part is removed even when the number is
      // too large for int, and then the default stays.
      var priorityMatch = PriorityRegex.Match(parts.Last());
      if (priorityMatch.Success)
      {
        int priority;
        if (int.TryParse(priorityMatch.Groups[1].Value, out priority))
        {
          Priority = priority;
        }
        parts.RemoveLast();
      }

      foreach (var part in parts)
      {
        // Quoted parts lose their quotes and must equal an element's token exactly; bare parts are
        // compared with a tag name.
        var match = StringLiteralRegex.Match(part);
        if (match.Success)
        {
          Parts.Add(new RulePart() { Token = match.Groups[1].Value, Type = RuleType.Literal });
        }
        else
        {
          Parts.Add(new RulePart() { Token = part, Type = RuleType.Tag });
        }
      }

      Length = Parts.Count;
    }

    /// <summary>
    /// Tests whether the rule's parts line up with consecutive nodes starting at index; running off
    /// the end of the list fails.
    /// </summary>
    public bool Match(List<Node> nodes, int index)
    {
      for (var i = 0; i < Parts.Count; i++)
      {
        var part = Parts[i];
        var token = part.Token;
        var type = part.Type;
        if (index + i >= nodes.Count)
        {
          return false;
        }
        var node = nodes[index + i];

        // A Tree is compared by its label whatever the part's type, which is how rules refer to
        // earlier reductions such as NP.
        if (node is Tree)
        {
          var tree = node as Tree;
          if (token != tree.Label)
          {
            return false;
          }
        }
        else if (node is Element)
        {
          var element = node as Element;
          if (type == RuleType.Literal)
          {
            if (token != element.Token)
            {
              return false;
            }
          }
          else if (type == RuleType.Tag)
          {
            // The element's tag is upper-cased before comparing, so tag names in the grammar must
            // be written in upper case.
            if (token != element.Tag.ToString().ToUpperInvariant())
            {
              return false;
            }
          }
        }
      }
      // Reaching here means every part matched; a node that is neither a Tree nor an Element
      // counts as a match for any part.
      return true;
    }
  }

  /// <summary>
  /// A rule paired with the node index where it matched; Reduce applies it at once.
  /// </summary>
  public class Reduction
  {
    public Rule Rule { get; set; }
    public int Index { get; set; }
  }

  public class Reducer
  {
    /// <summary>
    /// Kept sorted by LoadGrammar, and FindReduction relies on that order.
    /// </summary>
    private List<Rule> Rules = new List<Rule>();
    private Tagger Tagger;

    public Reducer(Tagger tagger, Dictionary<string, List<string>> grammar)
    {
      this.Tagger = tagger;
      LoadGrammar(grammar);
    }

    private void LoadGrammar(Dictionary<string, List<string>> grammar)
    {
      foreach (var g in grammar)
      {
        var label = g.Key;
        foreach (var value in g.Value)
        {
          Rules.Add(new Rule(label, value));
        }
      }

      // Higher priority comes first, and among equal priorities longer rules come first. So "NP
      // MEASUREMENT NP MEASUREMENT" is tried before "NP MEASUREMENT" and claims both measurements
      // at once.
      Rules.Sort((x, y) =>
      {
        if (x.Priority != y.Priority)
        {
          return y.Priority.CompareTo(x.Priority);
        }
        return y.Length.CompareTo(x.Length);
      });
    }

    public Sequence Reduce(string line, bool preprocess)
    {
      // The tagger produces the flat node list that the loop then rewrites in place.
      var sequence = Tagger.Parse(line, preprocess);
      while (true)
      {
        var reduction = FindReduction(sequence.Nodes);
        if (reduction == null)
        {
          break;
        }
        ApplyReduction(reduction, sequence.Nodes);
      }
      return sequence;
    }

    private Reduction FindReduction(List<Node> nodes)
    {
      // Rules form the outer loop, so a higher-priority rule wins even when a lower one matches
      // further left; within one rule, the leftmost match wins.
      foreach (var rule in Rules)
      {
        for (var i = 0; i < nodes.Count; i++)
        {
          if (rule.Match(nodes, i))
          {
            return new Reduction() { Rule = rule, Index = i };
          }
        }
      }
      return null;
    }

    private void ApplyReduction(Reduction reduction, List<Node> nodes)
    {
      var index = reduction.Index;
      var rule = reduction.Rule;
      // Takes the rule.Length nodes the match covered and replaces exactly that span with the new
      // Tree, shortening the list by Length minus one.
      var subnodes = ListExtensions.Slice(nodes, index, index + rule.Length);
      var node = new Tree(rule.Label, subnodes);
      nodes.ReplaceRange(index, index + rule.Length, node);
    }
  }


  /// <summary>
  /// Priorities stage the reduction: numbers become NP (910-920) and ranges QR (930), then
  /// measurements and units (800), mixed phrases (700), then modifiers (400-490). Take nodes tagged
  /// NUMBER, then 'to', then NUMBER, then MEASUREMENT. They become NP 'to' NP MEASUREMENT, then QR
  /// MEASUREMENT, then one MP tree.
  /// </summary>
  public class IngredientReducer : Reducer
  {
    /// <summary>
    /// Each key is the label of the Tree its rules build, and a trailing (n) sets the rule's
    /// priority. MO becomes MG at 400, the lowest, so comma, or and and lists of MO are built at
    /// 480 first.
    /// </summary>
    static Dictionary<string, List<string>> grammar = new Dictionary<string, List<string>>()
    {
      ["NP"] = new List<string> {
        "NUMBER (910)",
        "FRACTION (910)",
        "AMOUNT (910)",
        "NUMBER FRACTION (920)",
        "NUMBER '-' FRACTION (920)",
        "NUMBER 'and' FRACTION (920)",
        "NUMBER AMOUNT (920)",
        "AMOUNT AMOUNT (920)",
      },
      ["QR"] = new List<string>{
        "NP 'to' NP (930)",
        "NP '-' NP (930)",
        "NP 'or' NP (930)",
        "NP '-' 'to' NP (930)",
        "NP MG 'or' NP MG (930)",
      },
      ["MP"] = new List<string>
      {
        "NP MEASUREMENT (800)",
        "NP '-' MEASUREMENT (800)",
        "QR MEASUREMENT (800)",
        "NP MEASUREMENT '.' (800)",
        "QR MEASUREMENT '.' (800)",
        "NP MG MEASUREMENT (800)",
        "NP INSTRUCTION MEASUREMENT (800)",
        "NP MEASUREMENT NP MEASUREMENT (800)",
        "NP MEASUREMENT '/' NP MEASUREMENT (800)",
        "NP MEASUREMENT 'or' NP MEASUREMENT (800)",
      },
      ["UP"] = new List<string>
      {
        "NP UNIT (800)",
        "QR UNIT (800)",
        "QR MG UNIT (800)",
        "NP MG UNIT (800)",
        "NP INSTRUCTION UNIT (800)",
        "UNIT 'of' NP (800)",
        "UNIT 'of' QR (800)",
      },
      ["PMP"] = new List<string>
      {
        "'(' MP ')' (800)",
        "'(' MP 'each' ')' (800)",
       "'(' 'about' MP ')' (800)",
      },
      ["PUP"] = new List<string>
      {
        "'(' UP ')' (800)",
        "'(' 'about' UP ')' (800)",
      },
      ["PCT"] = new List<string>
      {
        "NP '%' (800)",
        "NP 'percent' (800)",
      },
      ["TH"] = new List<string>
      {
        "NP 'inch thick' (800)",
        "QR 'inch thick' (800)",
        "NP '-' 'inch diameter' (800)",
        "NP 'in thick' (800)",
        "NP 'inch diameter' (800)",
        "NP 'inch' (800)",
        "NP '-' 'inch' (800)",
        "NP '\"' (800)",
      },
      ["AR"] = new List<string>()
      {
       "NP 'x' NP 'inch' (850)",
       "NP 'by' NP 'inch' (850)",
      },
      ["MUP"] = new List<string>
      {
        "NP PMP (700)",
        "UP PMP (700)",
        "NP PMP UNIT (700)",
        "QR PMP UNIT (700)",
        "QR UNIT PMP (700)",
        "MP UNIT (700)",
        "NP MP UNIT (700)",
        "QR MP UNIT (700)",
        "MP PUP (700)",
        "MP PMP (700)",
        "MP MG UNIT (700)",
      },
      ["MO"] = new List<string>
      {
        "MODIFIER (490)",
        "PCT (490)",
        "TH (490)",
        "AR (490)",
        "ADVERB MODIFIER (490)",
        "ADVERB PCT (490)",
      },
      ["ML"] = new List<string>()
      {
        "MO ',' MO (480)",
        "ML ',' MO (480)",
      },
      ["MOL"] = new List<string>()
      {
        "MO 'or' MO (480)",
        "MO '/' MO (480)",
        "MO 'and' '/' 'or' MO (480)",
        "ML 'or' MO (480)",
        "ML ',' 'or' MO (480)",
      },
      ["MAL"] = new List<string>()
      {
        "MO 'and' MO (480)",
        "MO '&' MO (480)",
        "ML 'and' MO (480)",
        "ML ',' 'and' MO (480)",
        "ML '&' MO (480)",
      },
      ["MG"] = new List<string>
      {
        "MO (400)",
        "ML (460)",
        "MOL (470)",
        "MAL (470)",
        "MO MG (440)",
        "MG MO (440)",
        "'(' MG ')' (450)",
        "'(' 'or' MG ')' (450)",
      }
    };

    /// <summary>
    /// Every instance uses IngredientTagger.Shared as its tagger.
    /// </summary>
    public IngredientReducer() : base(IngredientTagger.Shared, IngredientReducer.grammar)
    {
    }
  }

}
