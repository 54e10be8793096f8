/*
 * Builds a dialog that shows formatting help in a web view created in code and placed inside the
 * inflated layout's container. The HTML comes from rendering a named template with localized
 * labels, the font size from settings, and a light or dark color pair chosen by the night mode
 * state.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Android.Recipes.Markdown
{
    using Settings = Paprika.Shared.Utils.Settings;
    public class MarkdownHelpFragment : BaseFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_markdown_help, null);
            var container = view.FindViewById<FrameLayout>(Resource.Id.web_view_container);

            var webView = new WebView(Context);
            container.AddView(webView);

            // The stored font size setting is parsed first and then turned into the display size
            // value that the template receives.
            var fontSize = FontSizes.GetDisplaySize(FontSizes.Parse(Settings.FontSize));

            var backgroundColor = "#ffffff";
            var textColor = "#34302e";

            // Night mode switches to a dark grey background with white text; otherwise the page is
            // white with dark text.
            if (Context.IsNightMode())
            {
                backgroundColor = "#424242";
                textColor = "#ffffff";
            }

            var templateData = new Dictionary<string, object>
            {
                { "bold", Localized.Bold },
                { "italic", Localized.Italic },
                { "bold_and_italic", Localized.bold_and_italic },
                { "recipe_link_note", Localized.recipe_link_note },
                { "photo_link_note", Localized.photo_link_note },
                { "recipe_name", Localized.RecipeName },
                { "font_size", fontSize },
                { "background_color", backgroundColor },
                { "text_color", textColor },
            };

            var result = Html.RenderTemplate("markdown-help.html", templateData);
            // With a null base URL the page is loaded from the rendered string alone and has no
            // location to resolve relative references against.
            webView.LoadDataWithBaseURL(null, result, "text/html", "utf-8", null);

            // No buttons are added, so the dialog closes only through the usual dismiss actions
            // such as back.
            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.markdown_instructions)
                .SetView(view)
                .Create();
        }
    }
}
