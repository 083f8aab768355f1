// PlayFab SDK stand-in: the game server itself, in process: players, their data, title data and news, kept in files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.Internal
{
	/// <summary>One player as the server keeps it.</summary>
	public partial class PlayerRecord
	{
		public string PlayFabId;
		public DateTime Created;
		public DateTime? LastLogin;
		/// <summary>Login ids ("AndroidDevice:&lt;id&gt;", "Google:&lt;id&gt;") that reach this player.</summary>
		public List<string> Logins = new List<string>();
		public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
		public Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
		public List<ItemInstance> Inventory = new List<ItemInstance>();
		public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
		public List<PlayerEvent> Events = new List<PlayerEvent>();
	}

	public class PlayerEvent
	{
		public string EventName;
		public DateTime Timestamp;
		public Dictionary<string, object> Body;
	}

	/// <summary>
	/// The server's state: players in persistentDataPath/playfab-server.json, loaded on each request
	/// and written after each change; title data and news from the PlayFab folder beside the assemblies.
	/// </summary>
	public static partial class PlayFabServer
	{
		public const string DataFileName = "playfab-server.json";

		class Store
		{
			public Dictionary<string, PlayerRecord> Players = new Dictionary<string, PlayerRecord>();
		}

		static readonly System.Random random = new System.Random();

		/// <summary>The folder of the title data, catalog, store and news files.</summary>
		public static string ContentPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PlayFabServer).Assembly.CodeBase).LocalPath), "PlayFab");

		static string DataFile
		{
			get { return Path.Combine(Application.persistentDataPath, DataFileName); }
		}

		static Store Load()
		{
			return File.Exists(DataFile) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(DataFile)) : new Store();
		}

		static void Save(Store store)
		{
			File.WriteAllText(DataFile, JsonConvert.SerializeObject(store, Formatting.Indented));
		}

		/// <summary>Reads the player, lets the change run, and writes the player back.</summary>
		public static T Update<T>(string playFabId, Func<PlayerRecord, T> change)
		{
			var store = Load();
			PlayerRecord player;
			if (playFabId == null || !store.Players.TryGetValue(playFabId, out player))
				throw new PlayFabException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
			var result = change(player);
			Save(store);
			return result;
		}

		/// <summary>The player reached by the login id, created when missing and allowed.</summary>
		public static LoginResult Login(string loginId, bool create, GetPlayerCombinedInfoRequestParams info)
		{
			var store = Load();
			var player = store.Players.Values.FirstOrDefault(p => p.Logins.Contains(loginId));
			var created = false;
			if (player == null)
			{
				if (!create)
					throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "User not found");
				// A new player starts with each of the title's currencies at its initial deposit (PlayFab/Currencies.json).
				player = new PlayerRecord { PlayFabId = NewId(), Created = DateTime.UtcNow,
					VirtualCurrency = JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(Path.Combine(ContentPath, "Currencies.json"))) };
				player.Logins.Add(loginId);
				store.Players[player.PlayFabId] = player;
				created = true;
			}

			var result = new LoginResult
			{
				PlayFabId = player.PlayFabId,
				SessionTicket = player.PlayFabId + "-" + NewId(),
				NewlyCreated = created,
				LastLoginTime = player.LastLogin,
				InfoResultPayload = Payload(player, info ?? new GetPlayerCombinedInfoRequestParams()),
			};
			player.LastLogin = DateTime.UtcNow;
			Save(store);
			return result;
		}

		static GetPlayerCombinedInfoResultPayload Payload(PlayerRecord player, GetPlayerCombinedInfoRequestParams info)
		{
			var payload = new GetPlayerCombinedInfoResultPayload();
			if (info.GetUserAccountInfo)
			{
				payload.AccountInfo = new UserAccountInfo { PlayFabId = player.PlayFabId, Created = player.Created };
				foreach (var login in player.Logins)
				{
					if (login.StartsWith(AndroidDevicePrefix))
						payload.AccountInfo.AndroidDeviceInfo = new UserAndroidDeviceInfo { AndroidDeviceId = login.Substring(AndroidDevicePrefix.Length) };
					if (login.StartsWith(GooglePrefix))
						payload.AccountInfo.GoogleInfo = new UserGoogleInfo { GoogleId = login.Substring(GooglePrefix.Length) };
				}
			}
			if (info.GetUserData)
				payload.UserData = new Dictionary<string, UserDataRecord>(player.UserData);
			if (info.GetUserReadOnlyData)
				payload.UserReadOnlyData = new Dictionary<string, UserDataRecord>(player.ReadOnlyData);
			if (info.GetUserInventory)
				payload.UserInventory = new List<ItemInstance>(player.Inventory);
			if (info.GetUserVirtualCurrency)
				payload.UserVirtualCurrency = new Dictionary<string, int>(player.VirtualCurrency);
			return payload;
		}

		public const string AndroidDevicePrefix = "AndroidDevice:";
		public const string GooglePrefix = "Google:";

		/// <summary>The Google id a server auth code was issued for ("&lt;google id&gt;/&lt;nonce&gt;").</summary>
		public static string GoogleIdFromAuthCode(string serverAuthCode)
		{
			var slash = string.IsNullOrEmpty(serverAuthCode) ? -1 : serverAuthCode.IndexOf('/');
			if (slash <= 0)
				throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Invalid Google server auth code");
			return serverAuthCode.Substring(0, slash);
		}

		/// <summary>
		/// Links a login id of the given kind to the player. An id held by another player moves only
		/// when forced; a player holds one id of each kind.
		/// </summary>
		public static void Link(string playFabId, string loginId, bool force, PlayFabErrorCode claimedError)
		{
			var store = Load();
			PlayerRecord player;
			if (playFabId == null || !store.Players.TryGetValue(playFabId, out player))
				throw new PlayFabException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
			var owner = store.Players.Values.FirstOrDefault(p => p.Logins.Contains(loginId));
			if (owner == player)
				return;
			if (owner != null)
			{
				if (!force)
					throw new PlayFabException(claimedError, "The identity is already linked to another player");
				owner.Logins.Remove(loginId);
			}
			var prefix = loginId.Substring(0, loginId.IndexOf(':') + 1);
			player.Logins.RemoveAll(l => l.StartsWith(prefix));
			player.Logins.Add(loginId);
			Save(store);
		}

		public static void Unlink(string playFabId, string prefix)
		{
			Update(playFabId, p =>
			{
				if (p.Logins.RemoveAll(l => l.StartsWith(prefix)) == 0)
					throw new PlayFabException(PlayFabErrorCode.AccountNotLinked, "No such identity is linked to this player");
				return 0;
			});
		}

		/// <summary>Title data as the file PlayFab/TitleData.json holds it (see that file).</summary>
		public static Dictionary<string, string> TitleData(IEnumerable<string> keys)
		{
			var file = JObject.Parse(File.ReadAllText(Path.Combine(ContentPath, "TitleData.json")));
			var data = new Dictionary<string, string>();
			foreach (var property in file.Properties())
			{
				if (keys != null && !keys.Contains(property.Name))
					continue;
				if (property.Value.Type == JTokenType.Object && property.Value["resource"] != null)
					data[property.Name] = GzipBase64(ReadResource((string) property.Value["resource"]));
				else if (property.Value.Type == JTokenType.String)
					data[property.Name] = (string) property.Value;
				else if (property.Value.Type != JTokenType.Null)
					data[property.Name] = property.Value.ToString(Formatting.None);
			}
			return data;
		}

		/// <summary>A title data entry as plain text (a resource entry uncompressed).</summary>
		public static bool TitleDataText(string key, out string text)
		{
			var file = JObject.Parse(File.ReadAllText(Path.Combine(ContentPath, "TitleData.json")));
			var value = file[key];
			text = value == null || value.Type == JTokenType.Null ? null
				: value.Type == JTokenType.Object && value["resource"] != null ? ReadResource((string) value["resource"])
				: value.Type == JTokenType.String ? (string) value : value.ToString(Formatting.None);
			return text != null;
		}

		/// <summary>The text of a file in the game's Resources folder (copied beside the assemblies), by its path without extension.</summary>
		static string ReadResource(string path)
		{
			var full = Path.Combine(EngineLoop.ResourcesPath, path);
			var dir = Path.GetDirectoryName(full);
			var match = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Concat(Directory.GetFiles(dir, Path.GetFileName(full))).FirstOrDefault() : null;
			if (match == null)
				throw new PlayFabException(PlayFabErrorCode.UnknownError, "Title data resource not found: " + path);
			return File.ReadAllText(match);
		}

		static string GzipBase64(string text)
		{
			using (var memory = new MemoryStream())
			{
				using (var gzip = new GZipStream(memory, CompressionMode.Compress))
				{
					var bytes = Encoding.UTF8.GetBytes(text);
					gzip.Write(bytes, 0, bytes.Length);
				}
				return Convert.ToBase64String(memory.ToArray());
			}
		}

		/// <summary>The newest news items first, from PlayFab/TitleNews.json.</summary>
		public static List<TitleNewsItem> News(int count)
		{
			var file = Path.Combine(ContentPath, "TitleNews.json");
			var news = File.Exists(file) ? JsonConvert.DeserializeObject<List<TitleNewsItem>>(File.ReadAllText(file)) : new List<TitleNewsItem>();
			return news.OrderByDescending(n => n.Timestamp).Take(count).ToList();
		}

		/// <summary>An item instance of the catalog item, added to the player's inventory.</summary>
		public static ItemInstance GrantItem(PlayerRecord player, string itemId, int? uses)
		{
			var item = new ItemInstance
			{
				ItemId = itemId,
				ItemInstanceId = NewId(),
				PurchaseDate = DateTime.UtcNow,
				RemainingUses = uses,
			};
			player.Inventory.Add(item);
			return item;
		}

		public static string NewId()
		{
			lock (random)
				return random.Next().ToString("X8") + random.Next().ToString("X8");
		}
	}

	/// <summary>A failed request, reported to the caller's error callback.</summary>
	public class PlayFabException : Exception
	{
		public readonly PlayFabErrorCode Code;

		public PlayFabException(PlayFabErrorCode code, string message) : base(message)
		{
			Code = code;
		}
	}
}
