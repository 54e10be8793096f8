/*
 * Splits raw text into paragraphs at runs of blank lines, then has each paragraph parse its own
 * inline markup, and wraps the list in a MarkdownDocument. It walks the text through the scanner's
 * shared text and index fields, so Parse resets both first.
 */
using System;
using System.Collections.Generic;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Utils;

class MarkdownBlockParser : MarkdownScanner {
    List<MarkdownParagraph> paragraphs;

    public MarkdownDocument Parse(string text, TextType textType) {
        this.text = text;
        index = 0;

        paragraphs = new List<MarkdownParagraph>();

        // add initial node if none exists
        MarkdownParagraph paragraph = new MarkdownParagraph();
        // Because a first paragraph is created before scanning, text that begins with blank lines
        // yields an empty leading paragraph.
        paragraphs.Add(paragraph);

        while (IsValid()) {
            var ch = CharAt(0);
            if (ch == null) {
                break;
            }

            if (ch.Value.IsNewline()) {
                var whitespaceIndex = ScanNewlinesAndWhitespace();
                var betweenWhitespace = text.SubstringToIndex(index, whitespaceIndex).Replace(" ", "");
                // two subsequent new lines use one paragraph... except in ingredients
                var systemNewlineCount = textType == TextType.Ingredients ? 1 : 2;
                // Spaces are dropped before counting, so "a\n  \nb" in Directions counts two
                // characters and starts a new paragraph with ExtraLineBreaks 0. In Ingredients
                // every line break starts one, and "\n\n" gives ExtraLineBreaks 1.
                if (betweenWhitespace.Length < systemNewlineCount) {
                    paragraph.Text += ch.Value;
                } else {
                    paragraph.ExtraLineBreaks = betweenWhitespace.Length - systemNewlineCount;
                    paragraph = new MarkdownParagraph();
                    paragraphs.Add(paragraph);
                }
                index = whitespaceIndex;
            } else {
                paragraph.Text += ch.Value;
                index++;
            }
        }

        foreach (var para in paragraphs) {
            para.Finalize();
        }

        return new MarkdownDocument(paragraphs);
    }
}
