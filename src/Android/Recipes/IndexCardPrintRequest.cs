/*
 * Prints recipe HTML through a WebView whose page signals when it has finished rendering. The page
 * calls renderComplete on the object registered as "paprika", which moves to the main thread
 * through Dispatcher.Main and calls RenderComplete. Unless the task was cancelled, that hides the
 * progress dialog and starts the print job. Page size and margins come from the recipe options.
 */
using System;
using Android.Content;
using Android.Print;
using Android.Webkit;
using Paprika.Android.Utils;
using Paprika.Shared.Utils;

namespace Paprika.Android.Recipes
{
  public class IndexCardPrintRequest : PrintRequest
  {
    private PrintTask Task;
    private RecipeHtmlOptions Options;

    public IndexCardPrintRequest(Context context, PrintTask task, string html, string documentName, RecipeHtmlOptions options) : base(context, html, documentName)
    {
      Task = task;
      Options = options;
    }

    public void RenderComplete()
    {
      // A cancelled task gets neither the dialog dismissal nor a print job.
      if (!Task.IsCancelled)
      {
        (Task.ParentFragment as PrintRecipeFragment)?.HideProgressDialog();
        BeginPrintJob();
      }
    }

    protected override void ConfigureWebView()
    {
      WebView.Settings.JavaScriptEnabled = true;
      // The page can reach this interface only because JavaScript is enabled on the line above.
      WebView.AddJavascriptInterface(new IndexCardPrintJavascriptInterface(this), "paprika");
    }

    protected override PrintAttributes CreatePrintAttributes()
    {
      var builder = new PrintAttributes.Builder();
      if (Options.PageType == PageType.IndexCards)
      {
        // A card size that matches neither case leaves the media size unset.
        switch (Options.CardSize)
        {
          case CardSize.Card3x5:
            builder.SetMediaSize(global::Android.Print.PrintAttributes.MediaSize.NaIndex3x5.AsLandscape());
            break;
          case CardSize.Card4x6:
            builder.SetMediaSize(global::Android.Print.PrintAttributes.MediaSize.NaIndex4x6.AsLandscape());
            break;
        }
        builder.SetMinMargins(global::Android.Print.PrintAttributes.Margins.NoMargins);
      }
      else
      {
        if (Options.Orientation == Orientation.Portrait)
        {
          builder.SetMediaSize(global::Android.Print.PrintAttributes.MediaSize.UnknownPortrait);
        }
        else { 
          builder.SetMediaSize(global::Android.Print.PrintAttributes.MediaSize.UnknownLandscape);
        }
        // Android margins are in thousandths of an inch, so 0.5 becomes 500. The cast truncates,
        // so 0.2505 becomes 250.
        int mils = (int)(new decimal(1000) * Options.PageMargins);
        builder.SetMinMargins(new global::Android.Print.PrintAttributes.Margins(mils, mils, mils, mils));
      }
      return builder.Build();
    }
  }

  public class IndexCardPrintJavascriptInterface : Java.Lang.Object
  {
    private IndexCardPrintRequest Request;

    public IndexCardPrintJavascriptInterface(IndexCardPrintRequest request)
    {
      Request = request;
    }

    [Java.Interop.Export]
    [JavascriptInterface]
    public void renderComplete()
    {
      // WebView calls this method off the main thread, so the work is posted to the main thread.
      Dispatcher.Main(() =>
      {
        Request.RenderComplete();
      });
    }
  }
}
