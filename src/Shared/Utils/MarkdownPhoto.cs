/*
 * Renders an inline photo reference as an HTML image by asking the parser for a photo with the
 * stored name. Plain-text rendering always omits it.
 */
using System;
using System.Net;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Utils
{
    internal class MarkdownPhoto : MarkdownNode
    {
        private string name;

        public MarkdownPhoto(string name)
        {
            this.name = name;
        }

        public string RenderHtml(MarkdownParser parser, bool parseTimers)
        {
            // The name is trimmed and HTML-unescaped for the lookup, then HTML-encoded again for
            // the alt attribute.
            string name = this.name.Trim().UnescapedHtml();
            RecipePhoto photo = parser.FindPhoto(name);
            // Nothing is emitted when no photo matches or the parser is set to exclude photos.
            if (photo != null && parser.IncludePhotos)
            {
                // The path is the prefix, the recipe uid as a folder, then the file name: prefix
                // "p/", uid "r1" and file "a.jpg" give "p/r1/a.jpg".
                string filename = parser.PhotoPrefix + photo.RecipeUid + "/" + photo.Filename;
                return "<span uid=\"" + photo.Uid + "\" class=\"image-border image-box\"><img src=\"" + filename + "\" alt=\"" + WebUtility.HtmlEncode(name) + "\" class=\"inline-image photoswipe\" /></span>";
            }
            else
            {
                return "";
            }
        }

        public string RenderText(MarkdownParser parser)
        {
            return "";
        }
    }
}
