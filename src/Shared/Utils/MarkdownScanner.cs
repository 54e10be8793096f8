/*
 * Supplies the cursor shared by both Markdown parsers. Subclasses set text and index, and the
 * helpers read characters relative to index or to an explicit position, returning null outside the
 * text.
 */
using System;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Utils;

class MarkdownScanner {
    protected string text = "";
    protected int index = 0;

    public char? CharAt(int offset, int? index = null) {
        var ind = index ?? this.index;
        ind += offset;
        if (ind >= 0 && ind < text.Length) {
            return text[ind];
        }
        return null;
    }

    public bool IsValid(int? index = null) {
        var ind = index ?? this.index;
        return ind >= 0 && ind < text.Length;
    }

    public int ScanNewlinesAndWhitespace() {
        var ind = index;
        while (IsValid(ind)) {
            var ch = CharAt(0, ind);

            if (ch == null || !Char.IsWhiteSpace(ch.Value)) {
                break;
            }
        
            ind++;
        }

        return ind;
    }

    /// <summary>
    /// Returns the first unescaped match at or after startIndex. It returns null if a line break or
    /// the end of the text comes first, so references and links never span lines.
    /// </summary>
    public int? ScanForClosingCharacter(int startIndex, char character) {
        var ind = startIndex;

        while (IsValid(ind)) {
            var ch = CharAt(0, ind);
            if (ch != null) {
                if (ch == character) {
                    var prev = CharAt(-1, ind);
                    if (prev != '\\') {
                        return ind;
                    } 
                }

                if (ch == '\n') {
                    return null;
                }

                ind++;
            }
        }

        return null;
    }
}
