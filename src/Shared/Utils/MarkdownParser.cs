using System;
using System.Collections.Generic;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Utils;

public class MarkdownParser {
    public bool IncludePhotos { get; set; } = true;
    public bool IncludeRecipeLinks { get; set; } = true;
    public string PhotoPrefix { get; set; } = "";

    public TextType TextType { get; set; }

    public List<RecipePhoto> Photos { get; set; }
    public List<Dictionary<string, string>> RecipeFileInfo { get; set; }

    MarkdownBlockParser blockParser = new MarkdownBlockParser();

    public string Parse(string text, TextType textType, bool parseTimers = false) {
        TextType = textType;
#if __IOS__ || __ANDROID__
        text = text.NormalizeLineEndings().EscapedHtml();
#else
        text = text.NormalizeLineEndings();
#endif

        var rootNode = blockParser.Parse(text, textType);
        return rootNode.RenderHtml(this, parseTimers);
    }

    public string RemoveMarkdown(string markdown, TextType textType, bool removeHeadersAndColonLines = false, bool collapseNewlines = false) {
        var rootNode = blockParser.Parse(markdown, textType);
        var stripped = rootNode.RenderText(this);

        if (removeHeadersAndColonLines) {
            stripped = MarkdownText.BoldColonHeadersRegex.Replace(stripped, "");
        }

        if (collapseNewlines) {
            stripped = MarkdownText.NormalizeNewlinesRegex.Replace(stripped, "\n").Trim();
        }

        return stripped;    
    }

    public string FindRecipeFilename(string name) {
        if (RecipeFileInfo != null) {
            foreach (var recipe in RecipeFileInfo) {
                var recipeName = recipe["recipe_name"];
                var filename = recipe["filename"];
                if (String.Compare(recipeName, name, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    return filename;
                }
            }
        }
        return null;
    }

    public RecipePhoto FindPhoto(string name) {
        if (Photos != null) {
            foreach (var photo in Photos) {
                if (String.Compare(name, photo.Name, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    return photo;
                }
            }
        }
        return null;
    }
}
