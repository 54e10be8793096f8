using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;
using Paprika.Android;
using Paprika.Android.Billing;
using Paprika.Android.Browser;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Utils;
using Xunit;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	/// <summary>The sync server stand-in (it parses recipe pages) and a web server for the pages in Data/Browser.</summary>
	public class BrowserFixture : IDisposable
	{
		public string ServerUrl { get; } = FreeUrl();
		public string PagesUrl { get; } = FreeUrl();
		readonly WebApplication server, pages;

		public BrowserFixture()
		{
			server = SyncServer.SyncServerApp.Create(new[] { "--urls", ServerUrl });
			pages = WebApplication.Create(new[] { "--urls", PagesUrl });
			pages.UseFileServer(new FileServerOptions { FileProvider = new PhysicalFileProvider(Pages()) });
			server.StartAsync().Wait();
			pages.StartAsync().Wait();
		}

		static string Pages([CallerFilePath] string source = null) => Path.Combine(Path.GetDirectoryName(source), "Data", "Browser");

		static string FreeUrl()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return $"http://127.0.0.1:{port}";
		}

		public void Dispose()
		{
			server.StopAsync().Wait();
			pages.StopAsync().Wait();
		}
	}

	// The browser as the user drives it: a shared link opens it, bookmarks, clipping by hand, Download through the
	// server's parse into the recipe form, and the trial limit.
	public class BrowserScreenTests : IClassFixture<BrowserFixture>, IDisposable
	{
		readonly BrowserFixture web;
		readonly string tag = Guid.NewGuid().ToString("N");
		readonly FragmentActivity activity;
		readonly SynchronizationContext context = SynchronizationContext.Current;
		readonly string syncServerUrl = Settings.SyncServerUrl;

		public BrowserScreenTests(BrowserFixture web)
		{
			this.web = web;
			Settings.SyncServerUrl = web.ServerUrl;
			// As on the phone, awaits in the screens go on on the main thread.
			SynchronizationContext.SetSynchronizationContext(new MainThread());
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		public void Dispose()
		{
			try { Repository.Recipes.FetchAll(false).Where(r => r.Name?.Contains(tag) == true).ToList().ForEach(r => r.DeleteEntity()); }
			finally { Host.Stop(); SynchronizationContext.SetSynchronizationContext(context); Settings.SyncServerUrl = syncServerUrl; }
		}

		class MainThread : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => new Handler(Looper.MainLooper).Post(() => d(state));
		}

		static void Until(Func<bool> done)
		{
			for (var i = 0; i < 100 && !done(); i++)
				Host.Run(100);
		}

		// Another app shares the page's link: the browser opens on it.
		BrowserFragment Open(string page)
		{
			var intent = new Intent(Host.Application, activity.GetType()) { Action = Intent.ActionSend };
			Host.Application.StartActivity(intent.SetType("text/plain").PutExtra(Intent.ExtraText, web.PagesUrl + "/" + page));
			Host.Run();
			var browser = (BrowserFragment)activity.SupportFragmentManager.FindFragmentByTag("Browser");
			Assert.Equal(web.PagesUrl + "/" + page, browser.webView.Url);
			return browser;
		}

		static void Tap(Fragment screen, int id)
		{
			screen.View.FindViewById(id).PerformClick();
			Host.Run();
		}

		static void Menu(Fragment screen, int toolbarId, int itemId)
		{
			var toolbar = screen.View.FindViewById<Toolbar>(toolbarId);
			toolbar.PerformMenuItemClick(toolbar.Menu.FindItem(itemId));
			Host.Run();
		}

		BookmarksFragment Bookmarks(BrowserFragment browser)
		{
			Tap(browser, Resource.Id.bookmarksButton);
			return (BookmarksFragment)activity.SupportFragmentManager.FindFragmentByTag("bookmarks_dialog");
		}

		static RecyclerView List(Fragment screen) => screen.View.FindViewById<RecyclerView>(Resource.Id.recyclerView);

		// "Add" keeps the page shown; the bookmark is listed, a tap opens it in the browser, and it can be deleted.
		[Fact]
		public void BookmarkIsAddedListedOpenedAndDeleted()
		{
			var browser = Open("recipe.html?" + tag);
			var bookmarks = Bookmarks(browser);
			Menu(bookmarks, Resource.Id.toolbar, Resource.Id.add);
			var bookmark = Repository.Bookmarks.Fetch(new BookmarksQuery()).Single(b => b.Url.EndsWith(tag));
			Assert.Equal("Lemon Bars", bookmark.Title);
			var row = List(bookmarks).ChildCount - 1;
			Assert.Equal("Lemon Bars", List(bookmarks).GetChildAt(row).FindViewById<TextView>(Resource.Id.name).Text);
			bookmarks.Dismiss();

			var address = browser.View.FindViewById<EditText>(Resource.Id.addressEditText);
			address.Text = web.PagesUrl + "/plain.html";
			address.OnEditorAction(ImeAction.Go);
			Host.Run();
			Assert.EndsWith("plain.html", browser.webView.Url);
			bookmarks = Bookmarks(browser);
			List(bookmarks).GetChildAt(row).PerformClick();
			Host.Run();
			Assert.Equal(bookmark.Url, browser.webView.Url);

			bookmarks = Bookmarks(browser);
			List(bookmarks).GetChildAt(row).PerformLongClick();
			Menu(bookmarks, Resource.Id.actionbar, Resource.Id.delete);
			Dialog.Open.OfType<AlertDialog>().Last().GetButton(-1).PerformClick();
			Until(() => !Repository.Bookmarks.Fetch(new BookmarksQuery()).Any(b => b.Url.EndsWith(tag)));
			Assert.DoesNotContain(Repository.Bookmarks.Fetch(new BookmarksQuery()), b => b.Url.EndsWith(tag));
		}

		// With no selection in the page, the field buttons fill empty fields from the clipboard; Save stores the recipe.
		[Fact]
		public void ClippedFieldsAreSavedAsARecipe()
		{
			var browser = Open("plain.html");
			var clipboard = (ClipboardManager)activity.GetSystemService(Context.ClipboardService);
			clipboard.Text = "  Clipped " + tag;
			Tap(browser, Resource.Id.copyNameButton);
			clipboard.Text = "1 egg";
			Tap(browser, Resource.Id.copyIngredientsButton);
			Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("editRecipe"));
			var button = browser.View.FindViewById<Button>(Resource.Id.downloadSaveButton);
			Assert.Equal(Localized.Save, button.Text);

			Tap(browser, Resource.Id.downloadSaveButton);
			var recipe = Repository.Recipes.FetchAll(false).Single(r => r.Name == "Clipped " + tag);
			Assert.Equal("1 egg", recipe.Ingredients);
			Assert.Equal(web.PagesUrl + "/plain.html", recipe.SourceUrl);
			Assert.Equal(Localized.Download, button.Text);
		}

		// Download; the stand-in has no script engine, so the test answers the page script (PaprikaGetHtmlAndStyles) with
		// the page's HTML, as the script would.
		static void Download(BrowserFragment browser)
		{
			browser.View.FindViewById(Resource.Id.downloadSaveButton).PerformClick();
			Assert.Contains("PaprikaGetHtmlAndStyles", browser.webView.LastScript.Script);
			var page = System.Text.Json.JsonSerializer.Serialize(new { styles = "", html = browser.webView.Html });
			browser.webView.LastScript.Callback.OnReceiveValue(new Java.Lang.String(page));
		}

		// Download sends the page to the server, whose parse fills the recipe form; the form's Save stores it.
		[Fact]
		public void DownloadedRecipeOpensInTheFormAndIsSaved()
		{
			var browser = Open("recipe.html");
			Download(browser);
			Until(() => activity.SupportFragmentManager.FindFragmentByTag("editRecipe") != null);
			var form = activity.SupportFragmentManager.FindFragmentByTag("editRecipe");
			var name = form.View.FindViewById<EditText>(Resource.Id.name);
			Assert.Equal("Lemon Bars", name.Text);
			Assert.Equal("1 cup butter\n2 cups flour\n4 lemons", form.View.FindViewById<EditText>(Resource.Id.ingredients).Text);

			name.Text = "Lemon Bars " + tag;
			Menu(form, Resource.Id.toolbar, Resource.Id.saveButton);
			var recipe = Repository.Recipes.FetchAll(false).Single(r => r.Name == "Lemon Bars " + tag);
			Assert.Equal(web.PagesUrl + "/recipe.html", recipe.SourceUrl);
			Assert.Equal("16 bars", recipe.Servings);
		}

		// A page without recipe data: the server finds nothing and the browser says the page could not be processed.
		[Fact]
		public void PageWithoutRecipeShowsAnError()
		{
			var browser = Open("plain.html");
			Download(browser);
			Func<bool> error = () => Dialog.Open.OfType<AlertDialog>().Any(d => d.IsShowing && d.Title == Localized.ErrorProcessingRecipe);
			Until(error);
			Assert.True(error());
			Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("editRecipe"));
		}

		// At the trial limit, Download opens the purchase screen instead.
		[Fact]
		public void DownloadAtTheTrialLimitOpensThePurchaseScreen()
		{
			while (Repository.Recipes.GetRecipeCount() < PurchaseManager.TrialRecipeLimit)
				Repository.Recipes.Save(new Paprika.Shared.Models.Recipe { Name = "Limit " + tag });
			var browser = Open("recipe.html");
			Tap(browser, Resource.Id.downloadSaveButton);
			Assert.NotNull(activity.SupportFragmentManager.FindFragmentByTag("purchase"));
			Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("editRecipe"));
		}
	}
}
