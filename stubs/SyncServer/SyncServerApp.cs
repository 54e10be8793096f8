// Stand-in sync server: the routes of the cloud server the app talks to.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace SyncServer;

public static class SyncServerApp
{
	/// <summary>The server with its routes; Run or StartAsync it.</summary>
	public static WebApplication Create(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		if (string.IsNullOrEmpty(builder.Configuration["urls"]))
			builder.WebHost.UseUrls("http://127.0.0.1:5300");
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		var app = builder.Build();
		var store = new Store(builder.Configuration["data"]);
		var sockets = new Sockets();
		app.UseWebSockets();

		// Accounts

		app.MapPost("/api/{version}/account/create", async (HttpRequest request) =>
		{
			var body = await Body(request);
			var email = (string)body["email"];
			var password = (string)body["password"];
			if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrEmpty(password))
				return Error(400, "An email address and a password are required.");
			if (string.IsNullOrEmpty((string)body["purchase"]?["data"]))
				return Error(403, "A purchase receipt is required.");
			var token = store.Create(email, password, body["purchase"]);
			return token == null ? Error(409, "An account with this email address already exists.") : Results.Json(new { token });
		});

		app.MapPost("/api/{version}/account/login", async (HttpRequest request) =>
		{
			var body = await Body(request);
			if (string.IsNullOrEmpty((string)body["purchase"]?["data"]))
				return Error(403, "A purchase receipt is required.");
			var account = store.Login((string)body["email"], (string)body["password"]);
			if (account == null)
				return Error(401, "Invalid email or password.");
			return Results.Json(new { token = store.IssueToken(account, body["purchase"]) });
		});

		app.MapPost("/api/{version}/account/reset_password", async (HttpRequest request) =>
		{
			var email = (string)(await Body(request))["email"];
			var token = store.RequestReset(email);
			if (token == null)
				return Error(404, "No account uses this email address.");
			// In place of the mail with the reset link.
			Console.WriteLine($"Password reset mail to {email}: POST {{\"password\": ...}} to {BaseUrl(request)}/account/reset/{token}");
			return Results.Json(new { });
		});

		app.MapPost("/account/reset/{token}", async (string token, HttpRequest request) =>
		{
			var password = (string)(await Body(request))["password"];
			return !string.IsNullOrEmpty(password) && store.Reset(token, password) ? Results.Json(new { }) : Error(400, "This reset link is not valid.");
		});

		app.MapPost("/api/{version}/account/change_email", async (string version, HttpRequest request) =>
		{
			var body = await Body(request);
			var account = store.Login((string)body["email"], (string)body["password"]);
			if (account == null)
				return Error(401, "Invalid email or password.");
			var newEmail = (string)body["new_email"];
			if (string.IsNullOrWhiteSpace(newEmail) || !newEmail.Contains('@'))
				return Error(400, "The new email address is not valid.");
			if (!store.ChangeEmail(account, newEmail))
				return Error(409, "An account with this email address already exists.");
			// API v1 goes on with email and password; v2 gets a token for the new address.
			return version == "v2" ? Results.Json(new { token = store.IssueToken(account, null) }) : Results.Json(new { });
		});

		// Sync

		var sync = app.MapGroup("/api/{version}/sync").AddEndpointFilter(async (context, next) =>
		{
			var account = store.Authenticate(context.HttpContext.Request.Headers.Authorization.ToString());
			if (account == null)
				return Error(401, "Invalid credentials.");
			context.HttpContext.Items["account"] = account;
			return await next(context);
		});

		sync.MapGet("/status", (HttpRequest request) => Results.Text(store.Status(Current(request)).ToJsonString(), "application/json"));

		sync.MapPost("/notify", async (HttpRequest request) =>
		{
			await sockets.Notify(Current(request));
			return Results.Json(new { });
		});

		sync.MapGet("/{kind}", (string kind, HttpRequest request) =>
		{
			var items = store.List(Current(request), kind, BaseUrl(request));
			return items == null ? Error(404, "Unknown collection.") : Results.Text(items.ToJsonString(), "application/json");
		});

		sync.MapPost("/{kind}", async (string kind, HttpRequest request) =>
		{
			if (!Store.Kinds.Contains(kind))
				return Error(404, "Unknown collection.");
			var items = await Body(request) as JsonArray;
			if (items == null)
				return Error(400, "A list of items is required.");
			foreach (var item in items.ToList())
				store.Put(Current(request), kind, item.AsObject());
			return Results.Json(new { });
		});

		// One recipe or photo, with its image file.
		foreach (var (path, kind) in new[] { ("recipe", "recipes"), ("photo", "photos") })
		{
			sync.MapGet($"/{path}/{{uid}}", (string uid, HttpRequest request) =>
			{
				var item = store.Get(Current(request), kind, uid, BaseUrl(request));
				return item == null ? Error(404, "Not found.") : Results.Text(item.ToJsonString(), "application/json");
			});
			sync.MapPost($"/{path}/{{uid}}", async (string uid, HttpRequest request) =>
			{
				var item = (await Body(request)).AsObject();
				item["uid"] = uid;
				store.Put(Current(request), kind, item);
				return Results.Json(new { });
			});
		}

		app.MapGet("/files/{id}", (string id) =>
		{
			var data = store.ReadFile(id);
			return data == null ? Results.NotFound() : Results.Bytes(data, "image/jpeg");
		});

		// Recipe parsing

		app.MapPost("/api/{version}/parse/recipe", async (HttpRequest request) =>
		{
			var body = await Body(request);
			var recipe = RecipeParser.Parse((string)body["html"], (string)body["url"]);
			return recipe == null ? Error(422, "No recipe was found on this page.") : Results.Text(recipe.ToJsonString(), "application/json");
		});

		// Push socket: a device subscribes with its account's email and gets {"event": "update"} whenever a device of the account
		// posts notify after changing data, the device that made the change included.

		app.Map("/socket", async (HttpContext context) =>
		{
			if (!context.WebSockets.IsWebSocketRequest)
			{
				context.Response.StatusCode = 400;
				return;
			}
			using var socket = await context.WebSockets.AcceptWebSocketAsync();
			var buffer = new byte[4096];
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					using var message = new MemoryStream();
					WebSocketReceiveResult result;
					do
					{
						result = await socket.ReceiveAsync(buffer, context.RequestAborted);
						message.Write(buffer, 0, result.Count);
					} while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
						break;
					}
					try
					{
						var json = JsonNode.Parse(Encoding.UTF8.GetString(message.ToArray()));
						if ((string)json?["event"] == "subscribe")
							sockets.Subscribe(socket, store.Find((string)json["email"]));
					}
					catch (System.Text.Json.JsonException) { }
				}
			}
			catch (Exception e) when (e is WebSocketException || e is OperationCanceledException) { }
			finally
			{
				sockets.Remove(socket);
			}
		});
		return app;
	}

	static IResult Error(int code, string message) => Results.Json(new { error = message }, statusCode: code);
	static async Task<JsonNode> Body(HttpRequest request) => await JsonNode.ParseAsync(request.Body) ?? new JsonObject();
	static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";
	static Account Current(HttpRequest request) => (Account)request.HttpContext.Items["account"];
}
