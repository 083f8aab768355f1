/*
 * Exercises store purchases after a device-id login. Each test logs in afresh and then buys
 * catalog items, either through the game's virtual-currency purchase command or straight through
 * the Android store. It checks the callbacks, the store's start, success and fail streams, and the
 * server-side balance and inventory. LogIn must run first, because the helpers read the login
 * result's player id and use the store that LogIn builds. The last test instead runs the whole
 * game against served content and checks that a limited-time bundle leaves the catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using Adic;
using Adic.Container;
using AdComm;
using AdComm.Command;
using Platforms;
using Platforms.Store;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The store after a device-id login: purchases through the game's command and its Android store.</summary>
	public class StoreTests
	{
		PlatformAccount account;
		PlatformStore store;
		/// <summary>
		/// Every event the store publishes lands in these lists through the subscriptions LogIn
		/// makes. They are never cleared, and each test sees only its own purchases because xUnit
		/// creates a new instance for every test.
		/// </summary>
		readonly List<PurchaseEvent> started = new List<PurchaseEvent>(), succeeded = new List<PurchaseEvent>(), failed = new List<PurchaseEvent>();

		void LogIn()
		{
			// Each login resets the engine onto its own GUID-named temporary folder.
			var dir = Path.Combine(Path.GetTempPath(), "adcomm-store-test-" + Guid.NewGuid().ToString("N"));
			EngineLoop.Reset(dir);
			account = new PlatformAccount(new PlayFabWrapper(), new IPlatformAccountExtension[] { new AndroidDeviceIdPlatformAccount() });
			store = new PlatformStore(account, PlatformType.Android, new IPlatformStoreExtension[] { new AndroidStore() });
			// The subscriptions are made before login so that the lists catch every purchase
			// event.
			store.OnPurchaseStart.Subscribe(started.Add);
			store.OnPurchaseSuccess.Subscribe(succeeded.Add);
			store.OnPurchaseFail.Subscribe(failed.Add);
			var ready = 0;
			// Ready is counted, not awaited. The loop pumps up to 20 frames and stops as soon as
			// Ready fires, and the assert then demands exactly one Ready within that window.
			store.Ready.Subscribe(_ => ready++);
			account.Login(null, null);
			for (var i = 0; i < 20 && ready == 0; i++)
				EngineLoop.Frame();
			Assert.Equal(1, ready);
		}

		void SetBalance(string currency, int amount)
		{
			// Sets the balance directly on the server-side record of the player from the last
			// login.
			PlayFabServer.Update(account.LastLoginResult.PlayFabId, p => p.VirtualCurrency[currency] = amount);
		}

		int Balance(string currency)
		{
			// The same Update call serves as a read here: the lambda returns the balance, and
			// Update hands that int back.
			return PlayFabServer.Update(account.LastLoginResult.PlayFabId, p => p.VirtualCurrency[currency]);
		}

		/// <summary>Runs the game's purchase command for the item and counts its callbacks over the next frames.</summary>
		void PurchaseWithCommand(CatalogStoreItem item, string currency, out int ok, out int fail)
		{
			// A fresh container for each call binds this session's store and PlayFab wrapper as
			// instances and binds GameModel as a singleton, so the resolved command works against
			// the logged-in account.
			var container = new InjectionContainer();
			container.Bind<GameModel>().ToSingleton();
			container.Bind<IPlatformStore>().To<IPlatformStore>(store);
			container.Bind<PlayFabWrapper>().To<PlayFabWrapper>(account.PlayFab);
			var command = container.Resolve<PlayFabVirtualCurrencyPurchaseCommand>();
			int okCount = 0, failCount = 0;
			// The casts pick the Action<PurchaseEvent> overload for the lambdas. The counts go
			// into locals because lambdas can't capture out parameters, and they are copied out
			// only after five frames.
			command.Execute(item.ItemId, currency, (Action<PurchaseEvent>)(_ => okCount++), (Action<PurchaseEvent>)(_ => failCount++));
			for (var i = 0; i < 5; i++)
				EngineLoop.Frame();
			ok = okCount;
			fail = failCount;
		}

		CatalogStoreItem ItemPricedIn(string currency)
		{
			// Takes the first catalog item priced in this currency and no other, so the price the
			// tests read is unambiguous. First throws if no such item exists.
			return store.CatalogStore.First(i => i.StoreItem.VirtualCurrencyPrices.ContainsKey(currency) && i.StoreItem.VirtualCurrencyPrices.Count == 1);
		}

		[Fact]
		public void VirtualCurrencyPurchaseWithEnoughCurrencySucceedsOnceAndTakesThePrice()
		{
			LogIn();
			var item = ItemPricedIn("GO");
			var price = (int)item.StoreItem.VirtualCurrencyPrices["GO"];
			// The balance is price + 7, so exactly one successful purchase leaves 7. For example,
			// a price of 20 starts the balance at 27 and ends it at 7.
			SetBalance("GO", price + 7);

			int ok, fail;
			PurchaseWithCommand(item, "GO", out ok, out fail);

			Assert.Equal(1, ok);
			Assert.Equal(0, fail);
			Assert.Same(item, succeeded.Single().Item);
			Assert.Equal(7, Balance("GO"));
			Assert.Contains(item.ItemId, PlayFabServer.Update(account.LastLoginResult.PlayFabId, p => p.Inventory.Select(i => i.ItemId).ToList()));
		}

		[Fact]
		public void VirtualCurrencyPurchaseWithoutEnoughCurrencyFailsOnceWithAnError()
		{
			LogIn();
			var item = ItemPricedIn("GO");
			var price = (int)item.StoreItem.VirtualCurrencyPrices["GO"];
			// The balance is one short of the price, so the purchase must fail and leave the
			// balance at price - 1.
			SetBalance("GO", price - 1);

			int ok, fail;
			PurchaseWithCommand(item, "GO", out ok, out fail);

			Assert.Equal(0, ok);
			Assert.Equal(1, fail);
			Assert.Empty(succeeded);
			Assert.NotNull(failed.Single().Error);
			Assert.Equal(price - 1, Balance("GO"));
		}

		[Fact]
		public void RealMoneyPurchaseFailsUnpaidThroughTheAndroidStore()
		{
			LogIn();
			var item = ItemPricedIn("RM");
			Assert.NotNull(item.Metadata);
			int ok = 0, fail = 0;

			// Buys directly through the store, not through the command. The test expects the
			// Android store to decline the payment with PaymentDeclined.
			store.Purchase(item, "RM", _ => ok++, _ => fail++);
			for (var i = 0; i < 5; i++)
				EngineLoop.Frame();

			Assert.Equal(0, ok);
			Assert.Equal(1, fail);
			Assert.Single(started);
			Assert.Empty(succeeded);
			var ev = failed.Single();
			Assert.Same(item, ev.Item);
			Assert.Equal("RM", ev.CurrencyCode);
			Assert.Equal("PaymentDeclined", ev.Error.ErrorMessage);
		}

		[Fact]
		public void ALimitedTimeBundleBoughtWithGoldLeavesTheCatalogAndItsSavedPromoIsMarkedBought()
		{
			var dataPath = Path.Combine(Path.GetTempPath(), "adcomm-store-test-" + Guid.NewGuid().ToString("N"));
			try
			{
				// The served Store.json has the bundle's real-money price text replaced with a
				// gold price of 20, so the 100 gold set below can buy it.
				GameRun.ServeContent(dataPath, "Store.json", "bundle_starter\", \"VirtualCurrencyPrices\": {\"RM\": 499}", "bundle_starter\", \"VirtualCurrencyPrices\": {\"GO\": 20}");
				GameRun.Start(dataPath);
				PlayFabServer.Update(GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId, p => p.VirtualCurrency["GO"] = 100);
				var service = GameRun.Resolve<StoreItemService>();
				var bundle = service.LimitedTimeItems.Single(i => i.ItemId.EndsWith(".bundle_starter"));
				var science = service.Catalog.First(i => i.ItemId.EndsWith(".science_small"));

				// Both purchases are issued before a single wait. The check then shows the bundle
				// leaving the catalog while the ordinary gold item bought alongside it stays.
				service.PlatformStore.Purchase(bundle, "GO", null, null);
				service.PlatformStore.Purchase(science, "GO", null, null);
				GameRun.Play("wait 1");

				Assert.DoesNotContain(bundle, service.Catalog);
				Assert.Contains(science, service.Catalog);
				Assert.True(GameRun.Resolve<GameModel>().StorePromos.Single(p => p.Id == bundle.ItemId).Purchased);
			}
			finally
			{
				// Ends the game run for this data path even when an assert fails.
				GameRun.End(dataPath);
			}
		}
	}
}
