/*
 * Tests patterns of tokens and tags against a list of elements, relative to a movable cursor,
 * Index. Callers chain Token and Tag to queue rules, then call Next or Prev. These check the
 * queued rules against the elements just after or just before the cursor, and clear the queue
 * whatever the outcome. Search and Collect scan outward from the cursor for elements carrying a
 * given tag, with arguments that say which other elements may be stepped over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients
{
  class ElementMatcher
  {
    private List<Element> Elements;

    /// <summary>
    /// Cursor position that ElementAt, Next, Prev, Search and Collect all work relative to; callers
    /// move it directly.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Pending rules in the order they were chained; each entry is tested against exactly one
    /// element.
    /// </summary>
    private List<(MatchType, List<string>)> Rules = new List<(MatchType, List<string>)>();

    public ElementMatcher(List<Element> elements)
    {
      this.Elements = elements;
      this.Index = 0;
    }

    /// <summary>
    /// Offset i is relative to the cursor, so ElementAt(1) is the next element and ElementAt(-1)
    /// the previous one; positions outside the list give null rather than throwing.
    /// </summary>
    public Element ElementAt(int i)
    {
      if (Index + i < 0)
      {
        return null;
      }
      if (Index + i >= Elements.Count)
      {
        return null;
      }
      return Elements[Index + i];
    }

    public bool IsValid()
    {
      return Index >= 0 && Index < Elements.Count;
    }

    private void Reset()
    {
      this.Rules = new List<(MatchType, List<string>)>();
    }

    /// <summary>
    /// Returns this so rule calls can be chained before Next or Prev.
    /// </summary>
    public ElementMatcher Token(params string[] tokens)
    {
      Rules.Add((MatchType.Token, tokens.ToList()));
      return this;
    }

    public ElementMatcher Tag(params Tag[] tags)
    {
      // Tags are stored as strings so Match can test them with the same list lookups it uses for
      // tokens.
      var strings = tags.Select((Tag o) => o.ToString()).ToList();
      Rules.Add((MatchType.Tag, strings));
      return this;
    }

    private bool Match(bool reverse = false)
    {
      // Going forward, rule k is tested at offset k+1. In reverse, the rule list is walked from
      // its end at offsets -1, -2 and so on. So with Token("a").Token("b").Prev(), the element at
      // Index-1 must be b and the one at Index-2 must be a.
      var direction = reverse ? -1 : 1;
      var rules = !reverse ? Rules : Rules.AsEnumerable().Reverse();
      foreach (var ruleSet in rules)
      {
        var (matchType, tokens) = ruleSet;
        var element = this.ElementAt(direction);
        if (element == null)
        {
          // Running past either end of the list fails the whole pattern.
          Reset();
          return false;
        }

        if (matchType == MatchType.Tag)
        {
          // Check if element is selected
          Tag? selectedTag = element.Selected;
          // A selected tag overrides the element's candidate tags: only the selected one is
          // compared.
          if (selectedTag != null)
          {
            if (!tokens.Contains(((Tag)selectedTag).ToString()))
            {
              Reset();
              return false;
            }
          }
          else
          {
            // Intersect set
            var set = new HashSet<string>(tokens);
            var otherSet = new HashSet<string>(element.Tags.Select((Tag o) => o.ToString()));
            // An unselected element passes if any of its candidate tags is among the rule's tags;
            // an empty rule list therefore never passes.
            if (set.Intersect(otherSet).Count() == 0)
            {
              Reset();
              return false;
            }
          }
        }
        else if (matchType == MatchType.Token)
        {
          if (!tokens.Contains(element.Token))
          {
            Reset();
            return false;
          }
        }
        if (reverse)
        {
          direction -= 1;
          continue;
        }
        direction += 1;
      }

      // Rules are cleared on success too, so every Next or Prev consumes the chain built before
      // it.
      Reset();
      return true;
    }

    public bool Prev()
    {
      return Match(true);
    }

    public bool Next()
    {
      return Match(false);
    }

    private IEnumerable<Element> Slice(Direction direction)
    {
      // The guard gives an empty list when the cursor is at or past the last element, instead of
      // slicing from beyond the end. The cursor's own element is in neither half.
      var after = (Index + 1) < Elements.Count ? ListExtensions.Slice(Elements, Index + 1, Elements.Count) : new List<Element>();
      var before = Elements.Slice(0, Index).Reversed();
      switch (direction)
      {
        case Direction.Forwards:
          return after;
        case Direction.Backwards:
          return before;
        default:
          // Any other direction scans everything after the cursor first, then the part before it.
          return after.Concat(before);
      }
    }

    public bool Search(Tag tag, Direction direction, List<Tag> tags = null, List<string> allowTokens = null, List<string> endSearchTokens = null)
    {
      foreach (var element in Slice(direction))
      {
        // The target test runs before the end and allow tests, so a matching element returns true
        // even if its token is also an end token.
        if (element.Selected != null && (Tag)element.Selected == tag)
        {
          return true;
        }
        if (element.Selected == null && element.HasTag(tag))
        {
          return true;
        }
        if (endSearchTokens != null && endSearchTokens.Contains(element.Token))
        {
          return false;
        }
        if (allowTokens != null && allowTokens.Contains(element.Token))
        {
          continue;
        }
        // An element allowed by neither its token nor its tags stops the search with false, as
        // does reaching the end of the slice.
        if (tags != null && element.HasTags(tags.ToArray()))
        {
          continue;
        }
        return false;
      }

      return false;
    }

    public List<Element> Collect(Tag tag, Direction direction = Direction.Both, List<Tag> allowTags = null, bool allowAll = false)
    {
      var elements = new List<Element>();
      foreach (var element in Slice(direction))
      {
        // An element selected for a different tag is not collected, but it can still be stepped
        // over through allowTags.
        if (element.Selected != null)
        {
          if ((Tag)element.Selected == tag)
          {
            elements.Add(element);
            continue;
          }
        }
        if (element.Selected == null && element.HasTag(tag))
        {
          elements.Add(element);
          continue;
        }
        // Collection stops at the first element that neither carries the tag nor passes allowTags,
        // unless allowAll is set. The result keeps slice order and is empty if the first element
        // fails.
        if (!allowAll && (allowTags == null || !element.HasTags(allowTags.ToArray())))
        {
          break;
        }
      }
      return elements;
    }
  }
}
