/*
 * Matches a chain of rules against a list of parse nodes starting at a movable Index, and offers
 * helpers to read, replace and remove nodes around that position. Callers add rules with Label,
 * Token, Tag or Class, call Matches, then read the matched nodes with NodeAt. Every Matches call
 * clears the rules, so each attempt must rebuild its chain. Nodes is the caller's own list, so
 * ReplaceNode and Pop change it for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;
namespace Paprika.Shared.Ingredients;
public class NodeMatcher
{
    public List<Node> Nodes { get; }
    /// <summary>
    /// Each rule checks one node, and its Targets are alternatives: any one of them is enough.
    /// </summary>
    private List<(NodeMatchType Type, List<string> Targets)> Rules;
    public int Index { get; set; } = 0;
    public NodeMatcher(List<Node> nodes)
    {
        Nodes = nodes;
        Rules = new List<(NodeMatchType, List<string>)>();
    }
    public NodeMatcher Label(params string[] labels)
    {
        Rules.Add((NodeMatchType.Label, labels.ToList()));
        return this;
    }
    public NodeMatcher Token(params string[] tokens)
    {
        Rules.Add((NodeMatchType.Token, tokens.ToList()));
        return this;
    }
    public NodeMatcher Tag(params Tag[] tags)
    {
        Rules.Add((NodeMatchType.Tag, tags.Select(o => o.ToString()).ToList()));
        return this;
    }
    public NodeMatcher Class(params Type[] classes)
    {
        // Types are stored by simple name, so Matches needs the node's exact runtime type name; a
        // subclass doesn't match its base.
        Rules.Add((NodeMatchType.Class, classes.Select(o => o.Name).ToList()));
        return this;
    }
    public bool IsValid()
    {
        return Index >= 0 && Index < Nodes.Count;
    }
    public void ReplaceNode(Node node)
    {
        Nodes[Index] = node;
    }
    /// <summary>
    /// The offset is relative to Index; outside the list this returns null instead of throwing.
    /// </summary>
    public Node NodeAt(int i)
    {
        if (Index + i < 0) return null;
        if (Index + i >= Nodes.Count) return null;
        return Nodes[Index + i];
    }
    /// <summary>
    /// Removes count nodes starting at Index, or ending at Index when reverse is set: with Index 5,
    /// count 2 and reverse, nodes 4 and 5 go.
    /// </summary>
    public List<Node> Pop(int count = 1, bool reverse = false)
    {
        var start = reverse ? Index - count + 1 : Index;
        var end = reverse ? Index + 1 : Index + count;
        var result = ListExtensions.Slice(Nodes, start, end);
        Nodes.RemoveRange(start, count);
        return result;
    }
    public void Reset()
    {
        Rules = new List<(NodeMatchType, List<string>)>();
    }
    /// <summary>
    /// Rule k is tested at Index + k. With reverse, the rules run last to first at Index, Index - 1
    /// and so on, so the last rule sits on Index. A missing node or a failed rule returns false,
    /// and an empty rule list returns true.
    /// </summary>
    public bool Matches(bool reverse = false)
    {
        var count = 0;
        var rules = !reverse ? Rules : Rules.AsEnumerable().Reverse();
        foreach (var (type, targets) in rules)
        {
            var node = NodeAt(count);
            if (node == null)
            {
                Reset();
                return false;
            }
            if (type == NodeMatchType.Class)
            {
                var isValid = false;
                foreach (var target in targets)
                {
                    if (node.GetType().Name == target)
                    {
                        isValid = true;
                        break;
                    }
                }
                if (!isValid)
                {
                    Reset();
                    return false;
                }
            }
            else if (type == NodeMatchType.Label)
            {
                if (node is not Tree tree)
                {
                    Reset();
                    return false;
                }
                if (!targets.Contains(tree.Label))
                {
                    Reset();
                    return false;
                }
            }
            else if (type == NodeMatchType.Tag)
            {
                if (node is not Element element)
                {
                    Reset();
                    return false;
                }
                if (!targets.Contains(element.Tag.ToString()))
                {
                    Reset();
                    return false;
                }
            }
            else if (type == NodeMatchType.Token)
            {
                if (node is not Element element)
                {
                    Reset();
                    return false;
                }
                if (!targets.Contains(element.Token))
                {
                    Reset();
                    return false;
                }
            }

            if (reverse) count--;
            else count++;
        }
        Reset();
        return true;
    }
}
