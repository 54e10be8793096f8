using System;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Utils
{
    internal class MarkdownRecipe : MarkdownNode
    {
        private string name;

        public MarkdownRecipe(string name)
        {
            this.name = name;
        }

        public string RenderHtml(MarkdownParser parser, bool parseTimers)
        {
            string C = name.Trim();

            if (parser.RecipeFileInfo != null)
            {
                string filenameC = parser.FindRecipeFilename(C.UnescapedHtml());
                if (filenameC != null)
                {
                    return "<a href=\"" + filenameC + "\">" + C + "</a>";

                }
                else
                {
                    return "<a href=\"\" onClick=\"alert('" + Localized.RecipeNotFound + "');\">" + C + "</a>";
                }
            }
            else if (parser.IncludeRecipeLinks)
            {
                string escapedC = C.UrlEscaped();
                return "<a href=\"recipe://" + escapedC + "\">" + C + "</a>";
            }
            else
            {
                return C;
            }
        }

        public string RenderText(MarkdownParser parser)
        {
            return name;
        }
    }
}
