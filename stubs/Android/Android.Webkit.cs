// Stand-in for Mono.Android's Android.Webkit: a WebView that fetches pages (file:, http(s): on this machine) and calls its
// clients' callbacks; there is no JavaScript engine, so scripts answer "null" unless the host answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public enum HitTestResult { Unknown = 0, Anchor = 1, Image = 5, SrcAnchor = 7, SrcImageAnchor = 8 }
	public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }
	public interface IWebResourceRequest { Android.Net.Uri Url { get; } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class JavascriptInterfaceAttribute : Attribute { }
	public class ConsoleMessage : Java.Lang.Object { }
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool AllowFileAccess { get; set; } = true;
		public bool BuiltInZoomControls { get; set; }
		public bool DisplayZoomControls { get; set; } = true;
		public bool SafeBrowsingEnabled { get; set; } = true;
		public bool UseWideViewPort { get; set; }
		public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Mobile Safari/537.36";
		public void SetSupportZoom(bool support) { }
	}
	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
	}
	public class WebChromeClient : Java.Lang.Object
	{
		public virtual void OnProgressChanged(WebView view, int newProgress) { }
		public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg) => false;
		public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
	}

	public class WebView : ViewGroup
	{
		static readonly HttpClient http = new HttpClient();
		readonly List<(string url, string html)> history = new List<(string, string)>();
		int index = -1;
		WebViewClient client = new WebViewClient(); WebChromeClient chrome = new WebChromeClient();
		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		public WebSettings Settings { get; } = new WebSettings();
		// Stand-in additions: the page's HTML, and the objects the page script could call (a test can call them itself).
		public string Html => index >= 0 ? history[index].html : null;
		public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();
		public string Url => index >= 0 ? history[index].url : null;
		public string Title => Html == null ? null : Regex.Match(Html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase) is { Success: true } m ? System.Net.WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : Url;
		public int Progress { get; private set; } = 100;
		public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();
		public void SetWebChromeClient(WebChromeClient client) => chrome = client ?? new WebChromeClient();
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;
		// Stand-in addition: the last script the app ran and its result callback (a test can answer it itself).
		public (string Script, IValueCallback Callback) LastScript { get; private set; }
		public void EvaluateJavascript(string script, IValueCallback resultCallback) { Log.Debug("WebView", "script: " + (script.Length > 120 ? script.Substring(0, 120) + "…" : script)); LastScript = (script, resultCallback); if (resultCallback != null && !ScriptsWait) Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null"))); }
		// Stand-in additions for a host that plays the page's part (the start program): with ScriptsWait, a script's callback
		// waits for AnswerScript (the JSON text a renderer gives) instead of getting "null"; TapLink is a tap on a link in the
		// page; LastLoaded is the WebView that loaded a page last.
		public static bool ScriptsWait { get; set; }
		public static WebView LastLoaded { get; private set; }
		public void AnswerScript(string json)
		{
			var callback = LastScript.Callback ?? throw new InvalidOperationException("no page script waits for an answer");
			LastScript = (LastScript.Script, null);
			callback.OnReceiveValue(new Java.Lang.String(json));
		}
		public void TapLink(string url) { if (!client.ShouldOverrideUrlLoading(this, new Request { Url = Android.Net.Uri.Parse(url) })) LoadUrl(url); }
		class Request : IWebResourceRequest { public Android.Net.Uri Url { get; set; } }

		public void LoadUrl(string url) => Load(url, null, true);
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Load(historyUrl ?? baseUrl ?? "about:blank", data ?? "", true);
		public void Reload() { if (index >= 0) Load(history[index].url, null, false); }
		public void StopLoading() { }
		public bool CanGoBack() => index > 0;
		public bool CanGoForward() => index < history.Count - 1;
		public void GoBack() { if (CanGoBack()) { index--; Finish(Url); } }
		public void GoForward() { if (CanGoForward()) { index++; Finish(Url); } }
		public void ClearCache(bool includeDiskFiles) { }
		public void Destroy() { history.Clear(); index = -1; }
		public WebBackForwardList SaveState(Bundle outState) { outState.PutStringArray("webview.history", history.Select(h => h.url).ToArray()); outState.PutInt("webview.index", index); return new WebBackForwardList(); }
		public WebBackForwardList RestoreState(Bundle inState)
		{
			var urls = inState?.GetStringArray("webview.history");
			if (urls == null || urls.Length == 0) return null;
			LoadUrl(urls[Math.Clamp(inState.GetInt("webview.index"), 0, urls.Length - 1)]);
			return new WebBackForwardList();
		}
		public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new Android.Print.PrintDocumentAdapter { Html = () => Html };
		public HitTestResult GetHitTestResult() => LastHit ?? new HitTestResult();
		// Stand-in addition: what the user's finger last pressed on (set by the host before a long press).
		public HitTestResult LastHit { get; set; }

		// Android loads asynchronously: started, progress and finished reach the clients on the main thread.
		void Load(string url, string data, bool addToHistory)
		{
			Post(() =>
			{
				Progress = 0;
				client.OnPageStarted(this, url, null);
				string html = data;
				if (html == null)
				{
					try { html = Fetch(url); }
					catch (Exception e) { Log.Warn("WebView", $"{url}: {e.Message}"); html = $"<html><body>{System.Net.WebUtility.HtmlEncode(e.Message)}</body></html>"; }
				}
				// Loading the page already shown replaces its entry, as the WebView does.
				if (addToHistory && !(index >= 0 && history[index].url == url)) { history.RemoveRange(index + 1, history.Count - index - 1); history.Add((url, html)); index = history.Count - 1; }
				else history[index] = (url, html);
				LastLoaded = this;
				Finish(url);
			});
		}
		void Finish(string url)
		{
			Progress = 100;
			chrome.OnProgressChanged(this, 100);
			client.OnPageFinished(this, url);
		}
		string Fetch(string url)
		{
			var uri = new System.Uri(url);
			if (uri.IsFile) return File.ReadAllText(uri.LocalPath);
			if (uri.Scheme == "about") return "";
			using var request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
			using var response = http.Send(request);
			response.EnsureSuccessStatusCode();
			using var reader = new StreamReader(response.Content.ReadAsStream());
			return reader.ReadToEnd();
		}
		public new class HitTestResult : Java.Lang.Object
		{
			public Android.Webkit.HitTestResult Type { get; set; }
			public string Extra { get; set; }
		}
		public class WebBackForwardList : Java.Lang.Object { }
	}
}
