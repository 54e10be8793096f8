using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Navigation;
using Microsoft.AspNetCore.Builder;
using Paprika.Android;
using Paprika.Android.Billing;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Groceries;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using Xunit;
using Purchase = Android.BillingClient.Api.Purchase;

namespace App.Tests
{
	/// <summary>Starts the sync server stand-in on a free port of this machine for the sync tests.</summary>
	public class SyncServerFixture : IDisposable
	{
		public string Url { get; }
		readonly WebApplication server;

		public SyncServerFixture()
		{
			Url = FreeUrl();
			server = SyncServer.SyncServerApp.Create(new[] { "--urls", Url });
			server.StartAsync().Wait();
		}

		public static string FreeUrl()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
			listener.Stop();
			return url;
		}

		public void Dispose() => server.StopAsync().Wait();
	}

	/// <summary>
	/// Each test is a device with its own data folder; the app's database and settings are process-wide, so a
	/// device switch reopens them. Afterwards the run's data folder is back and the test's purchase is given back.
	/// </summary>
	public class SyncTests : IClassFixture<SyncServerFixture>, IDisposable
	{
		const string Password = "pepper and salt";
		readonly string url;
		readonly string firstDevice = NewFolder();

		public SyncTests(SyncServerFixture server)
		{
			url = server.Url;
			UseDevice(firstDevice, url);
		}

		public void Dispose()
		{
			SyncManager.Shared.ChangeSyncUpdate(SyncUpdate.Manual);
			if (SyncManager.Shared.IsLoggedIn)
				SyncManager.Shared.Logout();
			UseDevice(TestSetup.Home, null);
			PurchaseManager.Shared.ResetTrial().Wait();
		}

		internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(TestSetup.DataFolder, "device-" + Guid.NewGuid().ToString("N"))).FullName;

		static string DataFile(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Sync", name);

		internal static void UseDevice(string folder, string url)
		{
			Environment.SetEnvironmentVariable("HOME", folder);
			Directory.CreateDirectory(Path.Combine(folder, "Documents"));
			var type = typeof(Repository).Assembly.GetType("Paprika.Shared.Database.DatabaseManager");
			var manager = type.GetProperty("Shared").GetValue(null);
			var pool = (ConcurrentStack<Microsoft.Data.Sqlite.SqliteConnection>)type.GetField("Pool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
			while (pool.TryPop(out var connection))
				connection.Dispose();
			type.GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, null);
			Settings.Initialize();
			// What the app seeds when it starts on a data folder.
			foreach (var name in new[] { "ConfigureAisles", "ConfigureList" })
				typeof(GroceryManager).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GroceryManager.Shared, null);
			if (folder != TestSetup.Home)
				Settings.SyncServerUrl = url;
		}

		/// <summary>The test's own purchase: the billing stand-in owns it from now on, and the app stores it.</summary>
		static Paprika.Shared.Models.Purchase Buy()
		{
			BillingClient.RecordPurchase(new Purchase("{\"orderId\": \"GPA.1\", \"productId\": \"full_version\", \"purchaseTime\": 1700000000000, \"purchaseState\": 0, \"purchaseToken\": \"token-1\"}", "signature"));
			PurchaseManager.Shared.Connect(Android.App.Application.Context);
			PurchaseManager.Shared.CheckForPurchases();
			return PurchaseManager.Shared.FindExistingPurchaseInDatabase();
		}

		/// <summary>Signs up and logs in; syncs run only when a test asks.</summary>
		static async Task CreateAccount(string email)
		{
			var json = await ApiClient.Shared.CreateAccountAsync(email, Password, Buy());
			SyncManager.Shared.ChangeSyncUpdate(SyncUpdate.Manual);
			SyncManager.Shared.Login(email, (string)json["token"]);
		}

		static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.com";

		/// <summary>Sync now, as the drawer's sync button does, and wait for it.</summary>
		static async Task Sync()
		{
			await Task.Run(() => SyncManager.Shared.RunSync(true, true));
			await SyncFinished();
		}

		static async Task SyncFinished()
		{
			for (var i = 0; i < 600 && SyncManager.Shared.IsSyncing; i++)
				await Task.Delay(100);
			Assert.False(SyncManager.Shared.IsSyncing);
			Assert.Null(Settings.SyncError);
		}

		static async Task Until(Func<bool> done)
		{
			for (var i = 0; i < 100 && !done(); i++)
				await Task.Delay(100);
			Assert.True(done());
		}

		/// <summary>Signed up and synced; from now on the app syncs at start and on pushes (the sync here uploads nothing, so no push follows).</summary>
		static async Task CreateAccountSyncingAutomatically(string email)
		{
			await CreateAccount(email);
			await Sync();
			SyncManager.Shared.ChangeSyncUpdate(SyncUpdate.Automatic);
			await SyncFinished();
		}

		/// <summary>As on the phone, awaits made on the main thread go on through its queue.</summary>
		class MainThread : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => d(state));
		}

		/// <summary>The app's log (the stand-in writes it to stderr), read while the app writes it.</summary>
		class AppLog : StringWriter
		{
			public override void WriteLine(string value) { lock (this) base.WriteLine(value); }
			public bool Has(string text) { lock (this) return ToString().Contains(text); }
		}

		[Fact]
		public async Task LoginNeedsAPurchase()
		{
			PurchaseManager.Shared.Connect(Android.App.Application.Context);
			PurchaseManager.Shared.CheckForPurchases();
			Assert.False(PurchaseManager.Shared.IsFullVersion);

			var purchase = PurchaseManager.Shared.FindExistingPurchaseInDatabase();
			var error = await Assert.ThrowsAsync<Exception>(() => ApiClient.Shared.LoginAsync(NewEmail(), Password, purchase));
			Assert.Equal("A purchase receipt is required.", error.Message);
		}

		[Fact]
		public void TrialHoldsALimitedNumberOfRecipes()
		{
			for (var i = 1; i < PurchaseManager.TrialRecipeLimit; i++)
				Repository.Recipes.Save(new Recipe { Name = "Recipe " + i });
			Assert.Equal(PurchaseManager.TrialRecipeLimit - 1, Repository.Recipes.GetRecipeCount());
			Assert.True(PurchaseManager.Shared.CheckRecipeLimit());
			Repository.Recipes.Save(new Recipe { Name = "One too many" });
			Assert.False(PurchaseManager.Shared.CheckRecipeLimit());

			Buy();
			Assert.True(PurchaseManager.Shared.CheckRecipeLimit());
		}

		[Fact]
		public async Task DataSyncsBetweenTwoDevices()
		{
			var email = NewEmail();
			await CreateAccount(email);

			// First device: a recipe with a photo, a grocery list with items, a meal and a pantry item.
			var edit = new EditRecipeInfo();
			(edit.Recipe.Name, edit.Recipe.Ingredients, edit.Recipe.Directions) = ("Tomato soup", "4 tomatoes", "Simmer.");
			var photo = edit.AddPhoto(File.ReadAllBytes(DataFile("photo.jpg")));
			edit.SaveRecipe();
			var recipe = edit.Recipe;
			var photoData = PhotoManager.Shared.ReadRecipePhoto(photo);
			var list = new GroceryList { Name = "Party" };
			Repository.GroceryLists.Save(list, true);
			foreach (var item in GroceryManager.Shared.CreateGroceryItems(new() { ("2 lemons", null), ("1 cup sugar", null) }))
			{
				item.ListUid = list.Uid;
				Repository.GroceryItems.Save(item, true);
			}
			var meal = new Meal { Name = recipe.Name, RecipeUid = recipe.Uid, Date = DateTime.Today };
			Repository.Meals.Save(meal, true);
			var rice = new PantryItem { Ingredient = "rice", Quantity = "1 kg", InStock = true };
			Repository.PantryItems.Save(rice, true);
			await Sync();
			SyncManager.Shared.Logout();

			// Second device.
			UseDevice(NewFolder(), url);
			var login = await ApiClient.Shared.LoginAsync(email, Password, Buy());
			SyncManager.Shared.Login(email, (string)login["token"]);
			await Sync();

			var recipe2 = Repository.Recipes.FindByUid(recipe.Uid);
			Assert.Equal("Tomato soup", recipe2.Name);
			Assert.NotNull(PhotoManager.Shared.ReadRecipeThumbnail(recipe2));
			var photo2 = Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid).Single();
			Assert.Equal(photo.Uid, photo2.Uid);
			PhotoManager.Shared.DownloadPhotoIfNeeded(photo2, true);
			await Until(() => Repository.RecipePhotos.FindByUid(photo.Uid).IsDownloaded);
			Assert.Equal(photoData, PhotoManager.Shared.ReadRecipePhoto(photo2));
			Assert.Equal(new[] { "1 cup sugar", "2 lemons" }, Repository.GroceryItems.FetchAll(false).Where(i => i.ListUid == list.Uid).Select(i => i.Name).OrderBy(n => n));
			Assert.Equal(recipe.Uid, Repository.Meals.FindByUid(meal.Uid).RecipeUid);
			Assert.Equal("1 kg", Repository.PantryItems.FindByUid(rice.Uid).Quantity);

			// An edit and a delete on the second device come back to the first.
			var edit2 = new EditRecipeInfo(recipe2);
			edit2.Recipe.Name = "Tomato soup with basil";
			edit2.SaveRecipe();
			Repository.PantryItems.FindByUid(rice.Uid).DeleteEntity();
			await Sync();
			SyncManager.Shared.Logout();

			UseDevice(firstDevice, url);
			login = await ApiClient.Shared.LoginAsync(email, Password, PurchaseManager.Shared.FindExistingPurchaseInDatabase());
			SyncManager.Shared.Login(email, (string)login["token"]);
			await Sync();
			Assert.Equal("Tomato soup with basil", Repository.Recipes.FindByUid(recipe.Uid).Name);
			Assert.Null(Repository.PantryItems.FindByUid(rice.Uid));
		}

		[Fact]
		public async Task WiFiOnlySyncRunsOnWiFi()
		{
			await CreateAccount(NewEmail());
			Assert.Null(Settings.LastSyncedDate);

			SyncManager.Shared.ChangeSyncUpdate(SyncUpdate.Wifi);
			await SyncFinished();
			Assert.NotNull(Settings.LastSyncedDate);
			Assert.Equal(SyncUpdate.Wifi, SyncUpdates.Parse(Settings.SyncUpdate));
			SyncManager.Shared.ChangeSyncUpdate(SyncUpdate.Manual);
		}

		[Fact]
		public async Task WrongPasswordIsRefused()
		{
			var email = NewEmail();
			await CreateAccount(email);
			var error = await Assert.ThrowsAsync<Exception>(() => ApiClient.Shared.LoginAsync(email, "wrong", PurchaseManager.Shared.FindExistingPurchaseInDatabase()));
			Assert.Equal("Invalid email or password.", error.Message);
		}

		[Fact]
		public async Task ChangeEmailAndResetPasswordReachTheServer()
		{
			var email = NewEmail();
			await CreateAccount(email);
			var purchase = PurchaseManager.Shared.FindExistingPurchaseInDatabase();

			var newEmail = NewEmail();
			var json = await ApiClient.Shared.ChangeEmailAsync(email, newEmail, Password);
			SyncManager.Shared.ChangeEmail(newEmail, null, (string)json["token"]);
			Assert.Equal(newEmail, Settings.SyncEmail);
			await Sync();
			await ApiClient.Shared.LoginAsync(newEmail, Password, purchase);

			// The server mails a reset link; the stand-in prints it.
			var console = Console.Out;
			var mail = new StringWriter();
			Console.SetOut(mail);
			try { await ApiClient.Shared.ResetPasswordAsync(newEmail); }
			finally { Console.SetOut(console); }
			var link = Regex.Match(mail.ToString(), @"http\S+/account/reset/\w+").Value;
			using (var http = new HttpClient())
				(await http.PostAsync(link, new StringContent("{\"password\": \"new secret\"}", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
			await ApiClient.Shared.LoginAsync(newEmail, "new secret", purchase);
		}

		// The start-up sync ends before the activity builds the drawer, while its await still waits for the busy main thread.
		[Fact]
		public async Task DrawerShowsTheStartSyncsResult()
		{
			// A first start makes what the app makes on a new device; the sync below uploads it, so the start sync uploads
			// nothing and no push from it runs a further sync.
			Host.Start(typeof(Resource).Assembly);
			Host.Run();
			Host.Stop();
			await CreateAccountSyncingAutomatically(NewEmail());
			var context = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new MainThread());
			Action<SyncManagerActivated> startSyncEnds = m => SpinWait.SpinUntil(() => !SyncManager.Shared.IsSyncing, 5000);
			Messenger.Shared.Subscribe(startSyncEnds);
			try
			{
				var activity = Host.Start(typeof(Resource).Assembly);
				Host.Run();
				var drawer = activity.FindViewById<NavigationView>(Resource.Id.NavigationView).GetHeaderView(0);
				Assert.StartsWith(Localized.LastSynced, drawer.FindViewById<TextView>(Resource.Id.StatusText).Text);
				Assert.Equal(ViewStates.Visible, drawer.FindViewById(Resource.Id.SyncButton).Visibility);
			}
			finally
			{
				Messenger.Shared.Unsubscribe(startSyncEnds);
				Host.Stop();
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}

		// Logged in while the server is down: the refused connect is retried after the backoff's first 5 s.
		[Fact]
		public async Task SocketConnectsWhenTheServerComesUp()
		{
			var log = new AppLog();
			var stderr = Console.Error;
			Console.SetError(log);
			Settings.SyncServerUrl = SyncServerFixture.FreeUrl();
			var server = SyncServer.SyncServerApp.Create(new[] { "--urls", Settings.SyncServerUrl });
			try
			{
				SyncManager.Shared.Login(NewEmail(), "token");
				await Until(() => log.Has("Retrying in 5"));
				await server.StartAsync();
				await Until(() => log.Has("Socket connected"));
			}
			finally
			{
				Console.SetError(stderr);
				SyncManager.Shared.Logout();
				await server.StopAsync();
			}
		}

		// Another device's change reaches, by push, a device that changed its email after its socket subscribed.
		[Fact]
		public async Task PushReachesADeviceThatChangedItsEmail()
		{
			var email = NewEmail();
			await CreateAccountSyncingAutomatically(email);
			var newEmail = NewEmail();
			var json = await ApiClient.Shared.ChangeEmailAsync(email, newEmail, Password);
			SyncManager.Shared.ChangeEmail(newEmail, null, (string)json["token"]);

			// What the other device's sync sends: its new pantry item, then the notify.
			var rice = new PantryItem { Ingredient = "rice" };
			ApiClient.Shared.UpdatePantry(new[] { rice });
			ApiClient.Shared.PostNotify();
			await Until(() => Repository.PantryItems.FindByUid(rice.Uid) != null);
			await SyncFinished();
		}

		[Fact]
		public async Task ParseRecipeReadsThePagesRecipeData()
		{
			var json = await ApiClient.Shared.ParseRecipeAsync("http://127.0.0.1/lentil-soup.html", File.ReadAllText(DataFile("recipe.html")), "");
			Assert.Equal("Red lentil soup", (string)json["name"]);
			Assert.Equal("1 cup red lentils\n1 onion, chopped\n4 cups stock", (string)json["ingredients"]);
			Assert.Equal("Fry the onion.\nAdd lentils and stock and simmer for 20 minutes.", (string)json["directions"]);
		}
	}
}
