/*
 * Connects game state to the Kongregate analytics API. PostConstruct creates one instance of each
 * type assignable to IKongregateAnalyticExtension in this namespace, then waits for the first
 * game-started event. OnGameStarted fetches the API, registers CommonProperties as the callback
 * for shared event properties, and calls WireData on each extension. The extensions then report
 * through SendEvent and the purchase and Adjust methods, and all their subscriptions go into
 * Disposables. If no API instance exists at game start, nothing is wired.
 */
using UniRx;
using Platforms;
using System.Collections.Generic;
using System;
using PlayFab.Json;
using System.Linq;
using System.Globalization;
using Adic;

namespace AdComm.Analytic.Kongregate
{
	public class KongregateAnalyticService: IAnalyticService, IDisposable
	{
		[Inject]
		public GameModel Model;

		[Inject]
		public PlatformAd Ad;

		[Inject]
		public IPlatformStore Store;

		[Inject]
		public PlayFabWrapper PlayFab;

		[Inject]
		public DataService Data;
		
		[Inject]
		public PrestigeService Prestige;

		[Inject(InjectionIdentifiers.Constants.DataVersion)]
		string dataVersion;

		global::Kongregate.IAnalytics api;

		IKongregateAnalyticExtension[] extensions;

		double firstDataVersion = -1;
		double currentDataVersion = -1;

		Resources.ResourceModel hardCurrency, softCurrencyScientist, softCurrencyComrade;

		public CompositeDisposable Disposables = new CompositeDisposable();

		string playerSegments = string.Empty;

		[Inject]
		void PostConstruct()
		{
			var types = Adic.Util.TypeUtils.GetAssignableTypes(typeof(IKongregateAnalyticExtension), GetType().Namespace, true);			

			extensions = new IKongregateAnalyticExtension[types.Length];

			for(var i = 0; i < types.Length; ++i)
			{
				// Extensions are built with Activator rather than the container, so each needs a
				// parameterless constructor. They reach their dependencies through this service's
				// public fields.
				extensions[i] = (IKongregateAnalyticExtension)Activator.CreateInstance(types[i]);
			}

			// Take(1) wires the extensions only once, even if another start event arrives.
			ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Take(1).Subscribe(OnGameStarted).AddTo(Disposables);
		}

		public void Dispose()
		{
			// Clears the callback registered in OnGameStarted before disposing the subscriptions.
			if(api != null)
				api.SetCommonPropsCallback(null);

			Disposables.Dispose();
		}

		void OnGameStarted(GameController.GameStartedEvent evt)
		{
			var instance = KongregateAPI.GetAPI();

			if(instance == null)
				return;
			
			api = instance.Analytics;

			playerSegments = string.Join(",", Data.ExternalData.PlayerSegments.ToArray());

			api.SetCommonPropsCallback(CommonProperties);

			for(var i = 0; i < extensions.Length; ++i)
			{
				extensions[i].WireData(this);
			}
		}

		Dictionary<string, object> CommonProperties()
		{
			// Values are filled lazily on each call until valid. A missing "FirstPlay.DataVersion"
			// stat yields a new property worth 0, so it is read again on the next call. The
			// injected version string is converted only while the cached value is not positive.
			// Resource models are looked up once and kept.
			firstDataVersion = (firstDataVersion > 0)? firstDataVersion : Model.Stats.TryGetValue<string, UniRx.ReactiveProperty<double>>("FirstPlay.DataVersion", new UniRx.ReactiveProperty<double>()).Value;
			currentDataVersion = (currentDataVersion <= 0)? Convert.ToDouble(dataVersion) : currentDataVersion;
			hardCurrency = hardCurrency ?? Resources.GetByCurrency("GO");
			softCurrencyScientist = softCurrencyScientist ?? Resources.Get("Scientist");
			softCurrencyComrade = softCurrencyComrade ?? Resources.Get("Comrade");

			var level = Prestige.CurrentTier.Value.Rank;
	
			// Each balance is clamped to int.MaxValue before the cast, so a balance of 5e12 is
			// sent as 2147483647 instead of overflowing.
			return new Dictionary<string, object> 
			{  
				{ "hard_currency_balance", (int)Math.Min(int.MaxValue, Model.Resources[hardCurrency].Value) },
				{ "soft_currency_scientist_balance", (int)Math.Min(int.MaxValue, Model.Resources[softCurrencyScientist].Value) },
				{ "soft_currency_comrade_balance", (int)Math.Min(int.MaxValue, Model.Resources[softCurrencyComrade].Value) },
				{ "filter_type", null },
				{ "server_version", currentDataVersion.ToString(CultureInfo.InvariantCulture) },
				{ "first_server_version", firstDataVersion.ToString(CultureInfo.InvariantCulture) },
				{ "legacy_user", false },
				{ "player_segments", playerSegments },
				{ "player_level", level }
			};
		}

		double GeneratorTotalEarnedStat(Resources.ResourceModel resource)
		{
			var key = $"Generator.{resource}.Earned.Total";
			
			UniRx.ReactiveProperty<double> prop;

			// Builds the key from the resource's string form and returns 0 when the stat does not
			// exist.
			return (Model.Stats.TryGetValue(key, out prop))? prop.Value : 0;
		}

		public void SendEvent(string eventName, Dictionary<string, object> details)
		{
			// Uses the api set in OnGameStarted. Extensions are wired only after it is set, so
			// their calls come later.
			api.AddEvent(eventName, details);
		}

		public void SendAdjustEvent(string adjustKey)
		{
			api.AddEvent($"adjust.{adjustKey}", (string)null);
		}

		public void SendPurchaseStartEvent(string productId, int qty, string type)
		{
			var info = new Dictionary<string, object> 
			{  
				{ "type", type }
			};

			api.StartPurchase(productId, qty, info);
		}

		/// <summary>
		/// The status is always "SUCCESS" and the soft currency change is always 0. Only the hard
		/// currency amount and item type vary.
		/// </summary>
		public void SendPurchaseFinishEvent(string transactionId, int hardCurrencyChange, string type, string signatue = null)
		{
			var success = "SUCCESS";
			
			var info = new Dictionary<string, object> 
			{  
				{ "type", type },
				{ "hard_currency_change", hardCurrencyChange },
				{ "soft_currency_change", 0 }
			};

			api.FinishPurchase(success, transactionId, info, signatue);
		}

		public void SendPurchaseFinishEvent(string transactionId, string failReason)
		{
			var fail = "RECEIPT_FAIL";
			
			var info = new Dictionary<string, object> { {"fail_reason", failReason } };

			api.FinishPurchase(fail, transactionId, info);
		}

		public string GetAdjustToken(string adjustMapKey)
		{
			// A key missing from the Adjust token map yields an empty string, which callers test
			// with IsNullOrEmpty.
			return ((Dictionary<string, object>)KongregateAPI.Settings.AdjustEventTokenMap).TryGetValue<string, object>(adjustMapKey, string.Empty).ToString();
		}
	}
}
