/*
 * Sends JSON requests to the sync server and returns the parsed JSON reply. Account and
 * recipe-parsing calls are async and go to fixed v2 paths, while the sync calls build
 * "{Version}/sync/{kind}" paths and block on SendAsync through Send. Every path is joined to the
 * server's /api/ address, and the credentials stored by SetCredentials pick the Authorization
 * header. One shared instance holds the HttpClient and the credentials, so no Authorization header
 * is sent until SetCredentials has been called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Network
{
	/// <summary>
	/// Client of the sync server's HTTP API. API v1 signs requests with email and password, v2 with
	/// a token. The sync calls are synchronous since SyncService runs them on a worker thread.
	/// Every request carries the collection as the models' ToDictionary; photo bytes travel as Base64.
	/// </summary>
	public class ApiClient
	{
		/// <summary>
		/// Lazy in its default mode builds the single instance once, even when it is first used
		/// from several threads at once.
		/// </summary>
		private static readonly Lazy<ApiClient> _Shared = new Lazy<ApiClient>(() => new ApiClient());

		public static ApiClient Shared => _Shared.Value;

		/// <summary>
		/// One HttpClient serves every request; a request taking more than 120 seconds is cancelled
		/// and the await throws.
		/// </summary>
		private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
		private string email;
		private string secret;

		public ApiVersion Version { get; private set; } = ApiVersion.v2;

		// Credentials

		public void SetCredentials(string email, string passwordOrToken, ApiVersion version)
		{
			this.email = email;
			secret = passwordOrToken;
			Version = version;
		}

		public void ClearCredentials()
		{
			email = null;
			secret = null;
			Version = ApiVersion.v2;
		}

		public void SetUserAgent()
		{
			// The old value is removed first because TryAddWithoutValidation would add a second
			// User-Agent value rather than replace it.
			client.DefaultRequestHeaders.Remove("User-Agent");
			client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", SystemInfo.GetUserAgent());
		}

		// Account

		public Task<JObject> LoginAsync(string email, string password, Purchase purchase)
		{
			// Login, create and reset always use v2 paths, whatever Version holds; change_email
			// below follows Version.
			return PostAsync<JObject>("v2/account/login", new { email, password, purchase = PurchaseReceipt(purchase) });
		}

		public Task<JObject> CreateAccountAsync(string email, string password, Purchase purchase)
		{
			return PostAsync<JObject>("v2/account/create", new { email, password, purchase = PurchaseReceipt(purchase) });
		}

		public Task<JObject> ResetPasswordAsync(string email)
		{
			return PostAsync<JObject>("v2/account/reset_password", new { email });
		}

		public Task<JObject> ChangeEmailAsync(string email, string newEmail, string password)
		{
			return PostAsync<JObject>($"{Version}/account/change_email", new { email, new_email = newEmail, password });
		}

		public Task<JObject> ParseRecipeAsync(string url, string html, string css)
		{
			return PostAsync<JObject>("v2/parse/recipe", new { url, html, css });
		}

		object PurchaseReceipt(Purchase purchase)
		{
			// A null purchase still sends a purchase key, which serializes as JSON null.
			return purchase == null ? null : new { product_id = purchase.ProductId, data = purchase.Data, signature = purchase.Signature };
		}

		// Sync

		public JObject GetSyncStatus() => Get<JObject>("status");
		public void PostNotify() => Send<JToken>(HttpMethod.Post, $"{Version}/sync/notify", null);

		public JArray GetGroceryLists() => Get<JArray>("grocerylists");
		public void UpdateGroceryLists(IEnumerable<GroceryList> items) => Update("grocerylists", items);
		public JArray GetGroceryAisles() => Get<JArray>("groceryaisles");
		public void UpdateGroceryAisles(IEnumerable<GroceryAisle> items) => Update("groceryaisles", items);
		public JArray GetGroceryItems() => Get<JArray>("groceries");
		public void UpdateGroceryItems(IEnumerable<GroceryItem> items) => Update("groceries", items);
		public JArray GetGroceryIngredients() => Get<JArray>("groceryingredients");
		public void UpdateGroceryIngredients(IEnumerable<GroceryIngredient> items) => Update("groceryingredients", items);
		public JArray GetBookmarks() => Get<JArray>("bookmarks");
		public void UpdateBookmarks(IEnumerable<Bookmark> items) => Update("bookmarks", items);
		public JArray GetCategories() => Get<JArray>("categories");
		public void UpdateCategories(IEnumerable<RecipeCategory> items) => Update("categories", items);
		public JArray GetMealTypes() => Get<JArray>("mealtypes");
		public void UpdateMealTypes(IEnumerable<MealType> items) => Update("mealtypes", items);
		public JArray GetMeals() => Get<JArray>("meals");
		public void UpdateMeals(IEnumerable<Meal> items) => Update("meals", items);
		public JArray GetMenus() => Get<JArray>("menus");
		public void UpdateMenus(IEnumerable<Menu> items) => Update("menus", items);
		public JArray GetMenuItems() => Get<JArray>("menuitems");
		public void UpdateMenuItems(IEnumerable<MenuItem> items) => Update("menuitems", items);
		public JArray GetPantry() => Get<JArray>("pantry");
		public void UpdatePantry(IEnumerable<PantryItem> items) => Update("pantry", items);

		/// <summary>
		/// Items with uid and hash only; GetRecipe fetches the whole recipe.
		/// </summary>
		public JArray GetRecipes() => Get<JArray>("recipes");
		public JObject GetRecipe(string uid) => Get<JObject>("recipe/" + uid);

		public void UpdateRecipe(Recipe recipe)
		{
			var dict = recipe.ToDictionary();
			// Deleted recipes are sent without a thumbnail, and photo_data is added only when a
			// thumbnail was actually read.
			var data = recipe.Status != SyncEntityStatus.Deleted ? PhotoManager.Shared.ReadRecipeThumbnail(recipe) : null;
			if (data != null)
				dict["photo_data"] = Convert.ToBase64String(data);
			Send<JToken>(HttpMethod.Post, $"{Version}/sync/recipe/{recipe.Uid}", dict);
		}

		public JArray GetPhotos() => Get<JArray>("photos");

		public void UpdatePhoto(RecipePhoto photo, bool uploadImageData)
		{
			var dict = photo.ToDictionary();
			// With uploadImageData false, only the photo's fields are uploaded and never its
			// bytes.
			var data = uploadImageData ? PhotoManager.Shared.ReadRecipePhoto(photo) : null;
			if (data != null)
				dict["photo_data"] = Convert.ToBase64String(data);
			Send<JToken>(HttpMethod.Post, $"{Version}/sync/photo/{photo.Uid}", dict);
		}

		public Task<JObject> GetPhotoAsync(string uid, CancellationToken token)
		{
			return SendAsync<JObject>(HttpMethod.Get, $"{Version}/sync/photo/{uid}", null, token);
		}

		// Requests

		T Get<T>(string kind) where T : JToken => Send<T>(HttpMethod.Get, $"{Version}/sync/{kind}", null);

		void Update<T>(string kind, IEnumerable<T> items) where T : SyncEntity
		{
			// The items are turned into a list of dictionaries and sent as one JSON array.
			Send<JToken>(HttpMethod.Post, $"{Version}/sync/{kind}", items.Select(i => i.ToDictionary()).ToList());
		}

		T Send<T>(HttpMethod method, string path, object body) where T : JToken
		{
			// Blocks the calling thread until the reply arrives; GetAwaiter().GetResult() rethrows
			// the original exception rather than an AggregateException.
			return SendAsync<T>(method, path, body, CancellationToken.None).GetAwaiter().GetResult();
		}

		Task<T> PostAsync<T>(string path, object body) where T : JToken => SendAsync<T>(HttpMethod.Post, path, body, CancellationToken.None);

		async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken token) where T : JToken
		{
			// Server.Default is rebuilt from the setting on every request, so a changed server URL
			// applies to the next call. For example, the path "v2/sync/meals" is appended after
			// the URL's "/api/".
			using var request = new HttpRequestMessage(method, Server.Default.Api + path);
			if (secret != null)
			{
				// v2 sends the secret as a bearer token; any other version sends Basic with the
				// Base64 of "email:secret".
				request.Headers.Authorization = Version == ApiVersion.v2
					? new AuthenticationHeaderValue("Bearer", secret)
					: new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":" + secret)));
			}
			if (body != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

			using var response = await client.SendAsync(request, token);
			// The body is read before the status check so that an error reply's message can be
			// used.
			var text = await response.Content.ReadAsStringAsync();
			// Dates stay the strings the server sent; the callers parse them with Date.FromPosix.
			var json = string.IsNullOrWhiteSpace(text) ? null : JToken.ReadFrom(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
			// A failed status throws with the server's "error" field when it is present, and
			// otherwise with text such as "Server error 500 Internal Server Error".
			if (!response.IsSuccessStatusCode)
				throw new Exception((string)json?["error"] ?? $"Server error {(int)response.StatusCode} {response.ReasonPhrase}");
			// An empty or blank body gives null; a body of a different JSON kind than T makes the
			// cast throw InvalidCastException.
			return (T)json;
		}
	}
}
