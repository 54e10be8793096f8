// Stand-in sync server: accounts and their data, in memory and, with a data folder, in state.json and files/ there.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SyncServer;

public class Account
{
	public string Id { get; set; }
	public string Email { get; set; }
	public string Salt { get; set; }
	public string PasswordHash { get; set; }
	public List<string> TokenHashes { get; set; } = new();
	public JsonNode Purchase { get; set; }
	public Dictionary<string, long> Revisions { get; set; } = new();
	/// <summary>Kind → uid → item as the app sent it.</summary>
	public Dictionary<string, Dictionary<string, JsonObject>> Collections { get; set; } = new();
	/// <summary>"kind/uid" → id of the stored image file.</summary>
	public Dictionary<string, string> Files { get; set; } = new();
}

public class State
{
	public List<Account> Accounts { get; set; } = new();
	/// <summary>Hash of a reset token → account id.</summary>
	public Dictionary<string, string> Resets { get; set; } = new();
}

public class Store
{
	/// <summary>The sync status keys the app compares, one per collection.</summary>
	public static readonly string[] Kinds = { "grocerylists", "groceryaisles", "groceries", "groceryingredients", "bookmarks", "categories", "recipes", "mealtypes", "meals", "menus", "menuitems", "pantry", "photos" };

	readonly string folder;
	readonly State state = new();
	readonly Dictionary<string, byte[]> memoryFiles = new();

	public Store(string folder)
	{
		this.folder = folder;
		if (folder == null)
			return;
		Directory.CreateDirectory(Path.Combine(folder, "files"));
		var path = Path.Combine(folder, "state.json");
		if (File.Exists(path))
			state = JsonSerializer.Deserialize<State>(File.ReadAllText(path));
	}

	void Save()
	{
		if (folder != null)
			File.WriteAllText(Path.Combine(folder, "state.json"), JsonSerializer.Serialize(state));
	}

	static string Normalize(string email) => email?.Trim().ToLowerInvariant();
	static string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
	static string HashPassword(string password, string salt) => Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromHexString(salt), 20000, HashAlgorithmName.SHA256, 32));
	static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

	public Account Find(string email) { lock (state) return state.Accounts.FirstOrDefault(a => a.Email == Normalize(email)); }

	// Accounts

	/// <summary>Returns a token, or null when the email is taken.</summary>
	public string Create(string email, string password, JsonNode purchase)
	{
		lock (state)
		{
			if (Find(email) != null)
				return null;
			var account = new Account { Id = Guid.NewGuid().ToString("N"), Email = Normalize(email) };
			SetPassword(account, password);
			state.Accounts.Add(account);
			return IssueToken(account, purchase);
		}
	}

	void SetPassword(Account account, string password)
	{
		account.Salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
		account.PasswordHash = HashPassword(password, account.Salt);
	}

	public Account Login(string email, string password)
	{
		lock (state)
		{
			var account = Find(email);
			if (account == null || password == null)
				return null;
			var hash = Convert.FromHexString(HashPassword(password, account.Salt));
			return CryptographicOperations.FixedTimeEquals(hash, Convert.FromHexString(account.PasswordHash)) ? account : null;
		}
	}

	/// <summary>A new token for the account; a purchase receipt sent with it is kept on the account.</summary>
	public string IssueToken(Account account, JsonNode purchase)
	{
		lock (state)
		{
			var token = NewSecret();
			account.TokenHashes.Add(Sha256(token));
			if (purchase != null)
				account.Purchase = purchase.DeepClone();
			Save();
			return token;
		}
	}

	/// <summary>Bearer token (API v2) or Basic email:password (API v1).</summary>
	public Account Authenticate(string header)
	{
		if (header.StartsWith("Bearer "))
		{
			var hash = Sha256(header.Substring(7).Trim());
			lock (state)
				return state.Accounts.FirstOrDefault(a => a.TokenHashes.Contains(hash));
		}
		if (header.StartsWith("Basic "))
		{
			try
			{
				var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
				return pair.Length == 2 ? Login(pair[0], pair[1]) : null;
			}
			catch (FormatException) { }
		}
		return null;
	}

	public bool ChangeEmail(Account account, string newEmail)
	{
		lock (state)
		{
			var other = Find(newEmail);
			if (other != null && other != account)
				return false;
			account.Email = Normalize(newEmail);
			Save();
			return true;
		}
	}

	/// <summary>Returns the reset token to mail, or null for an unknown email.</summary>
	public string RequestReset(string email)
	{
		lock (state)
		{
			var account = Find(email);
			if (account == null)
				return null;
			var token = NewSecret();
			state.Resets[Sha256(token)] = account.Id;
			Save();
			return token;
		}
	}

	/// <summary>Sets the new password; the account's devices have to log in again.</summary>
	public bool Reset(string token, string password)
	{
		lock (state)
		{
			if (!state.Resets.Remove(Sha256(token), out var id))
				return false;
			var account = state.Accounts.First(a => a.Id == id);
			SetPassword(account, password);
			account.TokenHashes.Clear();
			Save();
			return true;
		}
	}

	// Sync data

	public JsonObject Status(Account account)
	{
		lock (state)
		{
			var status = new JsonObject();
			foreach (var kind in Kinds)
				status[kind] = account.Revisions.GetValueOrDefault(kind);
			return status;
		}
	}

	Dictionary<string, JsonObject> Collection(Account account, string kind)
	{
		if (!account.Collections.TryGetValue(kind, out var items))
			account.Collections[kind] = items = new Dictionary<string, JsonObject>();
		return items;
	}

	/// <summary>Recipes are listed as uid and hash only; GetRecipe gives the whole recipe.</summary>
	public JsonArray List(Account account, string kind, string baseUrl)
	{
		if (!Kinds.Contains(kind))
			return null;
		lock (state)
		{
			var items = Collection(account, kind).Values;
			return kind == "recipes"
				? new JsonArray(items.Select(i => (JsonNode)new JsonObject { ["uid"] = i["uid"]?.DeepClone(), ["hash"] = i["hash"]?.DeepClone() }).ToArray())
				: new JsonArray(items.Select(i => (JsonNode)WithUrl(account, kind, i, baseUrl)).ToArray());
		}
	}

	public JsonObject Get(Account account, string kind, string uid, string baseUrl)
	{
		lock (state)
			return Collection(account, kind).TryGetValue(uid, out var item) ? WithUrl(account, kind, item, baseUrl) : null;
	}

	JsonObject WithUrl(Account account, string kind, JsonObject item, string baseUrl)
	{
		var copy = item.DeepClone().AsObject();
		if (account.Files.TryGetValue(kind + "/" + (string)item["uid"], out var id))
			copy["photo_url"] = $"{baseUrl}/files/{id}";
		return copy;
	}

	/// <summary>
	/// Saves or (with "deleted": true) removes one item. Each call raises the collection's revision by one,
	/// which the app relies on when it counts its own uploads.
	/// </summary>
	public void Put(Account account, string kind, JsonObject item)
	{
		lock (state)
		{
			var uid = (string)item["uid"];
			var key = kind + "/" + uid;
			var data = (string)item["photo_data"];
			item.Remove("photo_data");
			var deleted = item["deleted"] is JsonValue value && value.TryGetValue(out bool flag) && flag;
			if (deleted || (kind == "recipes" && item["photo"] == null))
				DropFile(account, key);
			if (deleted)
				Collection(account, kind).Remove(uid);
			else
				Collection(account, kind)[uid] = item;
			if (!deleted && data != null)
			{
				DropFile(account, key);
				var id = NewSecret();
				account.Files[key] = id;
				WriteFile(id, Convert.FromBase64String(data));
			}
			account.Revisions[kind] = account.Revisions.GetValueOrDefault(kind) + 1;
			Save();
		}
	}

	// Files

	void DropFile(Account account, string key)
	{
		if (!account.Files.Remove(key, out var id))
			return;
		if (folder == null)
			memoryFiles.Remove(id);
		else
			File.Delete(Path.Combine(folder, "files", id));
	}

	void WriteFile(string id, byte[] data)
	{
		if (folder == null)
			memoryFiles[id] = data;
		else
			File.WriteAllBytes(Path.Combine(folder, "files", id), data);
	}

	public byte[] ReadFile(string id)
	{
		lock (state)
		{
			if (folder == null)
				return memoryFiles.GetValueOrDefault(id);
			var path = Path.Combine(folder, "files", Path.GetFileName(id));
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}
	}
}

/// <summary>Open push sockets by the id of the account their email named when they subscribed, so they keep it after a change of email.</summary>
public class Sockets
{
	readonly Dictionary<System.Net.WebSockets.WebSocket, string> subscribers = new();
	readonly SemaphoreSlim sending = new(1);

	public void Subscribe(System.Net.WebSockets.WebSocket socket, Account account)
	{
		lock (subscribers)
			subscribers[socket] = account?.Id;
	}

	public void Remove(System.Net.WebSockets.WebSocket socket)
	{
		lock (subscribers)
			subscribers.Remove(socket);
	}

	public async Task Notify(Account account)
	{
		List<System.Net.WebSockets.WebSocket> targets;
		lock (subscribers)
			targets = subscribers.Where(s => s.Value == account.Id).Select(s => s.Key).ToList();
		var message = Encoding.UTF8.GetBytes("{\"event\": \"update\"}");
		await sending.WaitAsync();
		try
		{
			foreach (var socket in targets)
			{
				try { await socket.SendAsync(message, System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None); }
				catch (System.Net.WebSockets.WebSocketException) { }
			}
		}
		finally
		{
			sending.Release();
		}
	}
}
