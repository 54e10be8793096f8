/*
 * Defines the node types that the parsers build and that render a parsed tree as HTML or as plain
 * text. Each render call passes the MarkdownParser down the tree. Its TextType chooses per-section
 * formatting: bolded ingredient amounts, timer markup in directions and the class attributes on
 * each paragraph. Paragraphs hold raw text until Finalize runs the inline parser over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;
using Paprika.Shared.Ingredients;
using static Paprika.Shared.Utils.MarkdownParser;

namespace Paprika.Shared.Utils;

interface MarkdownNode {
    string RenderHtml(MarkdownParser parser, bool parseTimers);
    string RenderText(MarkdownParser parser);
}

public enum TextType {
     Ingredients,
    Directions,
    Notes,
    Description,
    Nutrition
}

class MarkdownText : MarkdownNode {
    public string Text;
    public bool CanStartItalics;
    public bool CanStartBold;

    /// <summary>
    /// Any whole line ending in a colon, such as "For the sauce:", is wrapped in strong tags when
    /// rendered, or deleted by RemoveMarkdown.
    /// </summary>
    public static Regex BoldColonHeadersRegex = new Regex(@"^.+:\s*$", RegexOptions.Multiline|RegexOptions.Compiled);
    public static Regex NormalizeNewlinesRegex = new Regex(@"\n\s+", RegexOptions.Compiled);

    private static Regex _boldIngredientAmountsRegex;
    /// <summary>
    /// The regex is built on first use and then cached, so the Localized.to and Localized.or
    /// strings are read only once.
    /// </summary>
    public static Regex BoldIngredientAmountsRegex {
        get {
            if (_boldIngredientAmountsRegex == null) {
                // The lookahead rejects a number followed by a period and a space, so the "1" in
                // "1. Mix" is not taken as an amount.
                var regularNumber = @"\d+(?!\.\s+)([\.,]\d+)?";
                var fraction      = @"(\d+\s*)?[¼½¾⅚⅜⅓⅔⅙⅕⅝⅖⅘⅛⅞⅗]";
                var compoundFraction = @"(\d+\s+)?\d+/\d+";
                var number = @$"({fraction}|{compoundFraction}|{regularNumber})";
                var rangeSeparator = @$"(-|–|to|{Localized.to}|{Localized.or})";
                // Anchored at each line start. In "1 1/2 cups" it bolds "1 1/2" through the
                // compound fraction, and in "2-3 eggs" it bolds "2-3" through the optional range.
                _boldIngredientAmountsRegex = new Regex($@"^({number}(\s*{rangeSeparator}\s*{number})?)", RegexOptions.Compiled|RegexOptions.IgnoreCase|RegexOptions.Multiline);

            }
            return _boldIngredientAmountsRegex;
        }
    }
    

    public MarkdownText(string text, bool canStartItalics = false, bool canStartBold = false) {
        Text = text;
        CanStartItalics = canStartItalics;
        CanStartBold = canStartBold;
    }

    public string RenderHtml(MarkdownParser parser, bool parseTimers) {
        var str = Text;
        // Directions get timer processing only when the caller asks for it, ingredients get amount
        // bolding, and colon headers are bolded for every type.
        if (parser.TextType == TextType.Directions && parseTimers) {
            str = TimeExtractor.Shared.ProcessText(Text);

        } else if (parser.TextType == TextType.Ingredients) {
            str = BoldIngredientAmountsRegex.Replace(str, "<strong>$0</strong>");
        }
        str = BoldColonHeadersRegex.Replace(str, "<strong>$0</strong>");
        return str;
    }

    public string RenderText(MarkdownParser parser) {
        return Text; 
    }
}

class MarkdownLink : MarkdownNode {
    List<MarkdownNode> children;
    string url;

    public MarkdownLink(List<MarkdownNode> children, string url) {
        this.children = children;
        this.url = url;
    }

    public string RenderHtml(MarkdownParser parser, bool parseTimers) {
        // Link text is always rendered with timers turned off.
        var text = String.Join("", children.Select(node => node.RenderHtml(parser, false)));
        if (!url.StartsWith("http")) {
            url = "http://" + url;
        }
        var href = url.Replace("\"", "&quot;");
        return $"<a href=\"{href}\">{text}</a>";
    }

    public string RenderText(MarkdownParser parser) {
        return String.Join("", children.Select(node => node.RenderText(parser)));
    }
}

class MarkdownParagraph : MarkdownNode {
    public string Text = "";
    public int ExtraLineBreaks = 0;
    /// <summary>
    /// Stays empty until Finalize runs, so a paragraph rendered before that has no inline content.
    /// </summary>
    List<MarkdownNode> children = new List<MarkdownNode>();

    public string RenderHtml(MarkdownParser parser, bool parseTimers) {
        var str = String.Join("", children.Select(node => node.RenderHtml(parser, parseTimers)));
        str = str.Replace("\n", "<br/>");
        // Blank content still emits an empty paragraph so the line keeps its place.
        // ExtraLineBreaks then adds one break for each surplus blank line counted by the block
        // parser.
        if (str.IsBlank()) {
            str = "<p></p>";
        } else {
            var textClass = GetLineClass(parser.TextType);
            str = $"<p{textClass}>{str}</p>";
        }

        for (var i = 0; i < ExtraLineBreaks; i++) {
            str += "<br/>";
        }
        return str;
    }

    public string RenderText(MarkdownParser parser) {
        var str = String.Join("", children.Select(node => node.RenderText(parser)));
        // Each paragraph ends with one line break plus one more per extra blank line, mirroring
        // the HTML form.
        str += "\n";
        for (var i = 0; i < ExtraLineBreaks; i++) {
            str += "\n";
        }
        return str;
    }

    public void Finalize() {
        var inlineParser = new MarkdownInlineParser();
        children = inlineParser.Parse(Text);
    }

    public string GetLineClass(TextType textType) {
        switch (textType) {
            case TextType.Ingredients:
                return " class=\"line\" itemprop=\"recipeIngredient\"";
            case TextType.Directions:
                return " class=\"line\"";
            default:
                break;
        }
        return "";
    }
}

class MarkdownDocument : MarkdownNode {
    IEnumerable<MarkdownNode> children;

    public MarkdownDocument(IEnumerable<MarkdownNode> children) {
        this.children = children;
    }

    public string RenderHtml(MarkdownParser parser, bool parseTimers) {
        return String.Join("", children.Select(node => node.RenderHtml(parser, parseTimers)));
    }

    public string RenderText(MarkdownParser parser) {
        return String.Join("", children.Select(node => node.RenderText(parser)));
    }
}
