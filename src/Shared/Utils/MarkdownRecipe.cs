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
            string recipeName = name.Trim();

            // When RecipeFileInfo is set, file links are used and IncludeRecipeLinks is not
            // consulted.
            if (parser.RecipeFileInfo != null)
            {
                // Only the lookup uses the unescaped name; the link text keeps the trimmed name as
                // stored.
                string filename = parser.FindRecipeFilename(recipeName.UnescapedHtml());
                if (filename != null)
                {
                    return "<a href=\"" + filename + "\">" + recipeName + "</a>";

                }
                else
                {
                    // A recipe with no file still renders as a link, whose click shows the
                    // localized not-found alert.
                    return "<a href=\"\" onClick=\"alert('" + Localized.RecipeNotFound + "');\">" + recipeName + "</a>";
                }
            }
            else if (parser.IncludeRecipeLinks)
            {
                string escapedName = recipeName.UrlEscaped();
                return "<a href=\"recipe://" + escapedName + "\">" + recipeName + "</a>";
            }
            else
            {
                return recipeName;
            }
        }

        public string RenderText(MarkdownParser parser)
        {
            return name;
        }
    }
}
