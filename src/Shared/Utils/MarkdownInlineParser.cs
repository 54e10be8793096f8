/*
 * Turns one paragraph's text into a flat list of inline nodes: plain text, bold and italic
 * markers, links, and recipe or photo references. Parse dispatches on the current character to a
 * handler that appends nodes and advances the shared index. Emphasis and links are matched
 * backwards. An opening marker is first stored as a text node, and a later closer finds it in the
 * list and replaces it, so unmatched markers stay as literal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Utils;

class MarkdownInlineParser : MarkdownScanner {
    List<MarkdownNode> nodes;
    
    public List<MarkdownNode> Parse(string text) {
        this.text = text;
        index = 0;

        nodes = new List<MarkdownNode>();

        while (IsValid()) {
            var ch = CharAt(0);
            if (ch == null) {
                break;
            }

            if (ch == '*' || ch == '_') {
                var nextChar = CharAt(1);
                // A doubled marker such as ** or __ is handled as bold, and a single one as
                // italics.
                if (ch == nextChar) {
                    ParseBold();
                    continue;
                }

                if (ch == '*' || ch == '_') {
                    ParseItalics();
                    continue;
                }
            } else if (ch =='[') {
                ParseOpenBracket();
            } else if (ch == ']') {
                ParseCloseBracket();
            } else {
                ParseText();
            }
        }

        return nodes;
    }

    
    void ParseBold() {
        var str = $"{CharAt(0)!.Value}{CharAt(1)!.Value}";
        var prevChar = CharAt(-1);
        var nextChar = CharAt(2);
        // In "a **b** c" the first pair has a space before it and b after it, so it can only
        // start. The second pair has b before it and a space after it, so it can end, and it turns
        // the earlier ** text node into StartBold.
        var (canStartBold, canEndBold) = CheckWordBoundary(prevChar, nextChar);
        if (canEndBold) {
            var matchingIndex = FindStartingNode(str, true, false);
            if (matchingIndex != null) {
                nodes[matchingIndex.Value] = new  MarkdownEmphasis(EmphasisType.StartBold);
                nodes.Add(new MarkdownEmphasis(EmphasisType.EndBold));
                index += 2;
                return;
            }
        } 

        // With no opening match the marker is kept as literal text, recording whether it could
        // open bold for a later closer.
        nodes.Add(new MarkdownText(str, false, canStartBold));
        index += 2;
    }

    void ParseItalics() {
        var str = $"{CharAt(0)!.Value}";
        var prevChar = CharAt(-1);
        var nextChar = CharAt(1);
        var (canStartItalics, canEndItalics) = CheckWordBoundary(prevChar, nextChar);
        if (canEndItalics) {
            var matchingIndex = FindStartingNode(str, false, true);
            if (matchingIndex != null) {
                nodes[matchingIndex.Value] = new  MarkdownEmphasis(EmphasisType.StartItalics);
                nodes.Add(new MarkdownEmphasis(EmphasisType.EndItalics));
                index++;
                return;
            }
        }
        
        nodes.Add(new MarkdownText(str, canStartItalics, false));
        index++;
    }

    (bool, bool) CheckWordBoundary(char? prevChar, char? nextChar) {
        // An opener needs the start of text, whitespace or punctuation before it and a non-space
        // after it; a closer needs the mirror image. A marker inside a word, as in snake_case, can
        // do neither.
        var canStart = (prevChar == null || Char.IsWhiteSpace(prevChar.Value) || Char.IsPunctuation(prevChar.Value)) && nextChar != null && !Char.IsWhiteSpace(nextChar.Value);
        var canEnd = (nextChar == null || Char.IsWhiteSpace(nextChar.Value) || Char.IsPunctuation(nextChar.Value)) && prevChar != null && !Char.IsWhiteSpace(prevChar.Value);
        return (canStart, canEnd);
    }

    private void ParseOpenBracket() {
        var ch = CharAt(0);
        if (ch == null) {
            return;
        }
        var str = text.SubstringToIndex(index, text.Length);
        if (str.StartsWith("[recipe:")) {
            var maybeCloseIndex = ScanForClosingCharacter(index, ']');
            if (maybeCloseIndex != null) {
                // For "[recipe:Pie]" at index 0 the closing bracket is at 11, so the name runs
                // from 8 up to 11, giving Pie. Escaped brackets inside the name are then
                // unescaped.
                var recipeName = text.SubstringToIndex(index + $"[recipe:".Length, maybeCloseIndex.Value);
                recipeName = recipeName.Replace(@"\]", "]").Replace(@"\[", "[");
                nodes.Add(new MarkdownRecipe(recipeName));
                index = maybeCloseIndex.Value + 1;
                return;
            }
        }
        if (str.StartsWith("[photo:")) {
            var maybeCloseIndex = ScanForClosingCharacter(index, ']');
            if (maybeCloseIndex != null) {
                var photoName = text.SubstringToIndex(index + $"[photo:".Length, maybeCloseIndex.Value);
                photoName = photoName.Replace(@"\]", "]").Replace(@"\[", "[");
                nodes.Add(new MarkdownPhoto(photoName));
                index = maybeCloseIndex.Value + 1;
                return;
            }
        }

        // A bracket that is not a complete reference becomes its own "[" text node, which
        // ParseCloseBracket later looks for when it builds a link.
        nodes.Add(new MarkdownText(ch.Value.ToString()));
        index++;
    }

    private void ParseCloseBracket() {
        var ch = CharAt(0);
        if (ch == null) {
            return;
        }
        var next = CharAt(1);
        // A link is written "[label](url)". The search for ")" starts at the "]" and gives up at a
        // line break, and the URL is the text between "(" and ")".
        if (next == '(') {
            var maybeCloseIndex = ScanForClosingCharacter(index, ')');
            if (maybeCloseIndex != null) {
                var url = text.SubstringToIndex(index + 2, maybeCloseIndex.Value);
                // find matching open bracket and link it
                var lastBracketIndex = FindStartingNode("[");
                if (lastBracketIndex != null) {
                    // The nodes after the last "[" node become the link's children, and the "["
                    // together with those nodes is replaced by the single link.
                    var link = new MarkdownLink(ListExtensions.Slice(nodes, lastBracketIndex.Value + 1, nodes.Count), url);
                    nodes.ReplaceRange(lastBracketIndex.Value, nodes.Count, link);
                    index = maybeCloseIndex.Value + 1;
                    return;
                }
            }
        }

        nodes.Add(new MarkdownText(ch.Value.ToString()));
        index++;
    }

    private void ParseText() {
        var str = "";
        // Stops before any character another handler owns, so each run of plain text becomes one
        // node.
        var endingChars = new char[] {'*', '_', '[',']'};
        while (true) {
            var ch = CharAt(0);
            if (ch == null || endingChars.Contains(ch.Value)) {
                break;
            }
            str += ch;
            index++;
        }
        nodes.Add(new MarkdownText(str));
    }

    /// <summary>
    /// Searches backwards, so the nearest earlier text node with the same marker pairs with the
    /// closer; already matched markers are emphasis nodes and are skipped.
    /// </summary>
    private int? FindStartingNode(string text, bool bold = false, bool italics=false) {
        for (var i = nodes.Count - 1; i >= 0; i--) {
            var node = nodes[i] as MarkdownText;
            if (node != null && node.Text == text) {
                if (bold && node.CanStartBold) {
                    return i;
                } else if (italics && node.CanStartItalics) {
                    return i;
                } else {
                    return i;
                }
            } 
        }
        return null;
    }
}
