/*
 * Sets up a web view for recipe ingredients or directions, with a JavaScript bridge and a page
 * client that both report to one ICallback. Page scripts call the bridge methods on
 * RecipeJavascriptInterface, which forward selections, timer taps and image taps.
 * RecipeWebViewClient tracks loading, and when a local file page finishes it sizes the view to the
 * page height, restores the saved selection for the view's type and reports the load. Links are
 * never followed by the view itself; each one goes to the callback. JavascriptResult adapts a C#
 * delegate to the platform value callback for script results.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Webkit;
using Android.OS;
using Paprika.Shared.Utils;
using Paprika.Android.Extensions;

namespace Paprika.Android.Recipes
{
    public class RecipeWebView : WebView
    {

        public interface ICallback
        {
            void SelectedIngredientsChanged(string selected);
            void SelectedDirectionChanged(int selected);
            void TimerClicked(string time, double x, double y);
            void ImageClicked(string uid);
            void WebViewLoaded(RecipeWebView webView);
            void LinkClicked(string link);
        }

        /// <summary>
        /// Every bridge and client event goes through a null-conditional call, so events are
        /// dropped while this is null.
        /// </summary>
        public ICallback Callback { get; set; }
        /// <summary>
        /// Chooses which saved value OnPageFinished restores: SelectedIngredients for ingredients,
        /// SelectedDirection for directions.
        /// </summary>
        public RecipeWebViewType Type { get; set; }
        public string SelectedIngredients { get; set; }
        public string SelectedDirection { get; set; }
        public bool IsLoading { get; set; }

        public RecipeWebView(Context context)
            : base(context)
        {
            Initialize();
        }

        public RecipeWebView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public RecipeWebView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Shared by all three constructors so each one gets the same settings, client and bridge.
        /// </summary>
        void Initialize()
        {
            // That setting is only available from API level 26, so older versions skip it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Settings.SafeBrowsingEnabled = false;
            }

            Settings.JavaScriptEnabled = true;
            Settings.AllowFileAccess = true;
            SetWebViewClient(new RecipeWebViewClient(this));
            // Page scripts reach the bridge methods through a global object registered under this
            // name.
            AddJavascriptInterface(new RecipeJavascriptInterface(this), "Paprika");
        }
    }

    public class RecipeJavascriptInterface : Java.Lang.Object
	{
        RecipeWebView WebView;

        public RecipeJavascriptInterface(RecipeWebView webView)
        {
            WebView = webView;
        }

		/// <summary>
		/// JavascriptInterface exposes the method to page scripts and Export gives it a Java method
		/// with this exact name; bridge calls run on a background thread of the web view, not the
		/// UI thread.
		/// </summary>
		[global::Android.Webkit.JavascriptInterface, Java.Interop.Export]
		public void changeSelectedIngredients(string selected)
		{
            WebView.Callback?.SelectedIngredientsChanged(selected);
 		}

		[global::Android.Webkit.JavascriptInterface, Java.Interop.Export]
		public void changeSelectedDirection(int selected)
		{
            WebView.Callback?.SelectedDirectionChanged(selected);
		}

		[global::Android.Webkit.JavascriptInterface, Java.Interop.Export]
		public void timerClicked(string time, double x, double y)
		{
            WebView.Callback?.TimerClicked(time, x, y);
		}

        [global::Android.Webkit.JavascriptInterface, Java.Interop.Export]
		public void imageClicked(string uid)
		{
            WebView.Callback?.ImageClicked(uid);
		}
	}


	public class JavascriptResult : Java.Lang.Object, IValueCallback
	{
		Action<string> _callback;

		public JavascriptResult(Action<string> callback)
		{
			_callback = callback;
		}

		public void OnReceiveValue(Java.Lang.Object value)
		{
            // The script result arrives as JSON text, so a JavaScript null comes through as the
            // string "null".
            _callback(value.ToString());
		}
	}

    public class RecipeWebViewClient : WebViewClient
    {
        RecipeWebView WebView;

        public RecipeWebViewClient(RecipeWebView webView)
        {
            WebView = webView;
        }

        public override void OnPageStarted(WebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            WebView.IsLoading = true;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            // Cleared before the URL check so loading ends for every page, local or not.
            WebView.IsLoading = false;

            // Only pages loaded from local files get resizing, selection restore and the loaded
            // callback.
            if (!url.StartsWith("file://"))
                return;

            // Get the height of the webview and resize the webview to use it
            WebView.EvaluateJavascript("document.documentElement.scrollHeight", new JavascriptResult((result) =>
            {
                // The result arrives later on the UI thread, so the resize can happen after
                // WebViewLoaded below; a JSON null skips it.
                if (result == "null")
                {
                    return;
                }

                // The page height is converted with DpToPx and applied as a fixed height at full
                // width, so the surrounding scroll view does the scrolling.
                var height = Convert.ToInt32(result);
				height = view.Context.DpToPx(height);
                WebView.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(global::Android.Widget.FrameLayout.LayoutParams.MatchParent, height);
			}));

            if (WebView.Type == RecipeWebViewType.Ingredients && !string.IsNullOrEmpty(WebView.SelectedIngredients))
            {
                // Runs a page function with the stored selection on every finished local load;
                // nothing is restored when the value is empty.
                WebView.EvaluateJavascript("PaprikaReselectIngredients('" + WebView.SelectedIngredients + "')", null);
            }

            if (WebView.Type == RecipeWebViewType.Directions && !string.IsNullOrEmpty(WebView.SelectedDirection))
            {
                WebView.EvaluateJavascript("PaprikaReselectDirection('" + WebView.SelectedDirection + "')", null);
            }

            WebView.Callback?.WebViewLoaded(WebView);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Returning true cancels the navigation in this view; Post delivers the link to the
            // callback later on the UI thread instead of inside this client call.
            view.Post(() => WebView.Callback?.LinkClicked(url));
            return true;
        }
    }
}
