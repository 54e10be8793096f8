/*
 * Turns one emphasis marker into an opening or closing strong or em tag for HTML output, so a bold
 * or italic span needs a start node and an end node; plain-text rendering drops markers entirely.
 */
namespace Paprika.Shared.Utils
{
    internal class MarkdownEmphasis : MarkdownNode
    {
        private EmphasisType type;

        public MarkdownEmphasis(EmphasisType type)
        {
            this.type = type;
        }

        public string RenderHtml(MarkdownParser parser, bool parseTimers)
        {
            switch (type)
            {
                case EmphasisType.StartBold:
                    return "<strong>";
                case EmphasisType.EndBold:
                    return "</strong>";
                case EmphasisType.StartItalics:
                    return "<em>";
                case EmphasisType.EndItalics:
                    return "</em>";
                // Any other EmphasisType value renders as an empty string, so an unmatched marker
                // leaves no trace in the HTML.
                default:
                    return "";
            }
        }

        public string RenderText(MarkdownParser parser)
        {
            return "";
        }
    }
}
