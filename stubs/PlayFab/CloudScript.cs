// PlayFab SDK stand-in: the server's cloud-script functions the game calls, done plainly from the player's data and the title data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.Internal
{
	public static partial class PlayFabServer
	{
		/// <summary>The server-side event written when a purchase is validated.</summary>
		public const string PurchaseEventName = "purchase_validated";

		/// <summary>Cloud-script functions by name: the player and the arguments give the result.</summary>
		public static readonly Dictionary<string, Func<PlayerRecord, JObject, object>> CloudScripts = new Dictionary<string, Func<PlayerRecord, JObject, object>>
		{
			{ "DataConfig", (p, args) => DataConfig() },
			{ "HardReset", HardReset },
			{ "RevokeInventory", (p, args) => { p.Inventory.Clear(); return null; } },
			{ "ValidateEnableHacksCode", ValidateEnableHacksCode },
			{ "OfferwallReward", OfferwallReward },
			{ "LimitedCrateHandlerV4", LimitedCrateHandler },
			{ "LimitedCrateDropV3", LimitedCrateDrop },
		};

		public static ExecuteCloudScriptResult RunCloudScript(PlayerRecord player, ExecuteCloudScriptRequest request)
		{
			var result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName, Logs = new List<LogStatement>() };
			Func<PlayerRecord, JObject, object> function;
			if (request.FunctionName == null || !CloudScripts.TryGetValue(request.FunctionName, out function))
			{
				result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + request.FunctionName, StackTrace = "" };
				return result;
			}
			try
			{
				var args = request.FunctionParameter == null ? new JObject() : JObject.FromObject(request.FunctionParameter);
				var value = function(player, args);
				var token = value as JToken;
				result.FunctionResult = token != null && token.Type != JTokenType.Object && token.Type != JTokenType.Array ? ((JValue) token).Value : value;
			}
			catch (Exception e)
			{
				if (e is PlayFabException && ((PlayFabException) e).Code == PlayFabErrorCode.NotAuthenticated)
					throw;
				result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace };
			}
			return result;
		}

		/// <summary>The title data entry "DataConfig" (MinVersion, GameBalanceKey, DataVersion, LocalizationVersion).</summary>
		static JToken DataConfig()
		{
			string config;
			return TitleData(new[] { "DataConfig" }).TryGetValue("DataConfig", out config) ? JToken.Parse(config) : null;
		}

		/// <summary>Wipes the player's progress and inventory and clears the reset flag; virtual currency stays.</summary>
		static object HardReset(PlayerRecord player, JObject args)
		{
			player.UserData.Clear();
			player.ReadOnlyData.Remove("hardReset");
			player.Inventory.Clear();
			return true;
		}

		/// <summary>True for the code in the title data entry "EnableHacksCode"; the player then keeps hacks on.</summary>
		static object ValidateEnableHacksCode(PlayerRecord player, JObject args)
		{
			string code;
			var valid = TitleData(new[] { "EnableHacksCode" }).TryGetValue("EnableHacksCode", out code) && !string.IsNullOrEmpty(code) && code == (string) args["Code"];
			if (valid)
				player.ReadOnlyData["hacks"] = new UserDataRecord { Value = "true", LastUpdated = DateTime.UtcNow };
			return valid;
		}

		/// <summary>Offerwall credits become the same amount of gold.</summary>
		static object OfferwallReward(PlayerRecord player, JObject args)
		{
			var credits = (int) args["credits"];
			if (credits <= 0)
				throw new ArgumentException("credits must be positive");
			AddCurrency(player, "GO", credits);
			return JObject.FromObject(new { Reward = "VirtualCurrency", RewardId = "GO", Value = credits });
		}

		public static void AddCurrency(PlayerRecord player, string code, int amount)
		{
			int current;
			player.VirtualCurrency.TryGetValue(code, out current);
			player.VirtualCurrency[code] = current + amount;
		}

		/// <summary>
		/// op "add": the crate capsuleId goes into the inventory, with no use count, so the login
		/// step's consuming of items with uses left passes it by; method "open": one use of the crate
		/// instance dropId is spent and its rewards, drawn by weight from the balance data (twice with
		/// adBonus), go into the inventory and are returned.
		/// </summary>
		static object LimitedCrateHandler(PlayerRecord player, JObject args)
		{
			if ((string) args["op"] == "add")
			{
				var crateId = (string) args["capsuleId"];
				Crate(crateId);
				var crate = GrantItem(player, crateId, null);
				crate.ItemClass = "Crate";
				return JObject.FromObject(crate);
			}
			if ((string) args["method"] == "open")
			{
				var item = player.Inventory.Find(i => i.ItemInstanceId == (string) args["dropId"]);
				if (item == null || (item.RemainingUses ?? 1) <= 0)
					throw new ArgumentException("No crate " + args["dropId"] + " in the inventory");
				item.RemainingUses = (item.RemainingUses ?? 1) - 1;
				if (item.RemainingUses == 0)
					player.Inventory.Remove(item);
				var crate = Crate(item.ItemId);
				var draws = (bool?) args["adBonus"] == true ? 2 : 1;
				var granted = new JArray();
				for (int i = 0; i < draws; i++)
					granted.Add(JObject.FromObject(GrantItem(player, Draw(crate), 1)));
				return granted;
			}
			throw new ArgumentException("Unknown crate operation");
		}

		/// <summary>A crate of the given id, granted as a reward.</summary>
		static object LimitedCrateDrop(PlayerRecord player, JObject args)
		{
			var crateId = (string) args["capsuleId"];
			Crate(crateId);
			return new JObject { { "Rewards", new JArray { JObject.FromObject(new { Reward = "Crate", RewardId = crateId, Value = 1 }) } } };
		}

		/// <summary>The crate of the balance data that the DataConfig's GameBalanceKey names.</summary>
		static JObject Crate(string crateId)
		{
			var config = DataConfig();
			var key = config == null ? null : (string) config["GameBalanceKey"];
			string balance;
			if (key == null || !TitleDataText(key, out balance))
				throw new InvalidOperationException("No balance data");
			var crates = JObject.Parse(balance)["Crates"] as JArray;
			var crate = crates == null ? null : crates.OfType<JObject>().FirstOrDefault(c => (string) c["Id"] == crateId);
			if (crate == null)
				throw new ArgumentException("Unknown crate " + crateId);
			return crate;
		}

		static readonly Random draws = new Random();

		static string Draw(JObject crate)
		{
			var rewards = ((JArray) crate["Rewards"]).OfType<JObject>().ToList();
			var total = rewards.Sum(r => (int) r["Weight"]);
			var roll = draws.Next(total);
			foreach (var reward in rewards)
			{
				roll -= (int) reward["Weight"];
				if (roll < 0)
					return (string) reward["ItemId"];
			}
			throw new InvalidOperationException("Crate has no rewards");
		}
	}
}
