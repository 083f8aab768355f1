/*
 * Runs the shipped game data through full game sessions. Each test starts a run in its own
 * temporary folder, drives it with scripted taps, holds and waits, and checks the model or the
 * text on screen. Helpers find views by their path in the scene and buy boosts through the store's
 * Boost tab. Dispose ends the run for that folder.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The shipped game data at work: the jobs it once stopped, through the Game scene the host builds and the player's input.</summary>
	public class DataTests : IDisposable
	{
		/// <summary>
		/// A fresh folder per test instance keeps one test's save from being loaded by another.
		/// </summary>
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-data-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		/// <summary>
		/// Finds the object by its scene path, as the scripted input does, and reads its
		/// TextMeshPro text.
		/// </summary>
		static string Text(string path) { return Host.PlayerInput.Find(path).GetComponent<TextMeshProUGUI>().text; }

		/// <summary>Buys a boost in the store's Boost panel, as the player does.</summary>
		static void BuyBoost(string experimentId)
		{
			// Each screen gets a second to open so the next tap finds its target; the experiment
			// id names the card under the state container.
			GameRun.Play("tap Menu/Btn_Store", "wait 1", "tap Store(Clone)/Tabs/Tgl_Boost", "wait 1", "tap Boost/Trn_StateContainer/" + experimentId + "/Btn_Purchase");
		}

		[Fact]
		public void HoldingTheBigButtonPastItsFirstUpgradeRaisesTheLevelAndPlayGoesOn()
		{
			GameRun.Start(dataPath);
			var manual = GameRun.Resolve<GameModel>().GeneratorMap[Resources.Get("Potato")];
			// With a rate of 1 the upgrade would loop for ever instead of failing here.
			Assert.True(manual.UpgradeRateIncrease > 1);
			GameRun.Play("hold ManualGenerator/Btn_Activate 25");
			Assert.Equal(1, manual.UpgradeLevel.Value);
			Assert.Equal("2", Text("ManualGenerator/Txt_RewardAmount"));
		}

		[Fact]
		public void AnAutoclickerDigsPotatoes()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			// With no farmers and no potatoes, only the autoclicker can add potatoes, so the count
			// after five seconds is its output alone.
			model.Resources[Resources.Get("Farmer")].Value = 0;
			var potatoes = model.Resources[Resources.Get("Potato")];
			potatoes.Value = 0;
			model.Resources[Resources.Get("Scientist")].Value = 5;
			BuyBoost("EX003");
			GameRun.Play("wait 5");
			Assert.Equal(2, potatoes.Value);
		}

		[Fact]
		public void WithTheRunAllBoostHoldingTheBigButtonWorksTheOtherManualGenerators()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			// The land survey shows at 500 potatoes and unlocks at 50 comrades.
			model.Resources[Resources.Get("Potato")].Value = 500;
			// The short wait lets the survey appear before the comrades that unlock it are set.
			GameRun.Play("wait 0.2");
			model.Resources[Resources.Get("Comrade")].Value = 50;
			model.Resources[Resources.Get("Scientist")].Value = 25;
			BuyBoost("EX007");
			GameRun.Play("wait 1", "tap Store(Clone)/Btn_Close", "wait 1", "hold ManualGenerator/Btn_Activate 2");
			// All 25 scientists go to the boost, and holding the potato button alone then yields
			// land.
			Assert.Equal(0, model.Resources[Resources.Get("Scientist")].Value);
			Assert.True(model.Resources[Resources.Get("Land")].Value > 0);
		}

		[Fact]
		public void AClaimedMissionsRewardIsNotGivenAgainAtTheNextStart()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			model.Resources[Resources.Get("Farmer")].Value = 10;
			GameRun.Play("wait 1");
			// Ten farmers meet the first mission's condition, and the wait lets it unlock before
			// it is claimed.
			var mission = model.Unlocks.Find(u => u.Id == "UN001");
			GameRun.Resolve<UnlockService>().ClaimUnlock(mission);
			var science = model.Resources[Resources.Get("Scientist")].Value;
			var yield = model.GeneratorMap[Resources.Get("Farmer")].YieldAmount.Value;
			// Quitting saves to dataPath, which the next Start loads.
			GameRun.Quit();

			GameRun.Start(dataPath);
			model = GameRun.Resolve<GameModel>();
			Assert.Equal(AwardState.Claimed, model.Unlocks.Find(u => u.Id == "UN001").State);
			// Unchanged science and farmer yield show that the reward was not applied a second
			// time.
			Assert.Equal(science, model.Resources[Resources.Get("Scientist")].Value);
			Assert.Equal(yield, model.GeneratorMap[Resources.Get("Farmer")].YieldAmount.Value);
		}

		[Fact]
		public void ABoughtSpeedExperimentShortensACompletion()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			model.Resources[Resources.Get("Scientist")].Value = 10;
			var farmer = model.GeneratorMap[Resources.Get("Farmer")];
			var before = farmer.RealCompletionTime.Value;
			BuyBoost("EX002");
			GameRun.Play("wait 1");
			Assert.Equal(0, model.Resources[Resources.Get("Scientist")].Value);
			// EX002 halves the farmer's completion time exactly, so 3 seconds would become 1.5.
			Assert.Equal(before / 2, farmer.RealCompletionTime.Value);
		}

		[Fact]
		public void TheStoreShowsTheStarterBundleWithItsPromoCountingDown()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Store", "wait 1");
			const string bundle = "Bundles/Content/com.examplepublisher.mobile.adventurecommunist.google.bundle_starter";
			var first = Text(bundle + "/Txt_TimeRemaining");
			// A fresh promo reads just under 24 hours; two seconds later the text must have moved
			// on.
			Assert.StartsWith("23:59:", first);
			GameRun.Play("wait 2", "tap " + bundle + "/Btn_Info", "wait 1");
			Assert.NotEqual(first, Text(bundle + "/Txt_TimeRemaining"));
			Assert.Equal("Starter Bundle", Text("RMBundleModal(Clone)/StoreBundleView/Txt_BundleName"));
		}

		[Fact]
		public void WithoutTheAppStoresPriceTheBundlesShowTheirCatalogPricesInTheirCurrency()
		{
			GameRun.Start(dataPath);
			// Without the store metadata only the catalog price is left; formatting 9.98 with C2
			// makes the expected text follow the current culture's currency.
			GameRun.Resolve<StoreItemService>().Catalog.First(i => i.ItemId.EndsWith(".bundle_starter")).Metadata = null;
			GameRun.Play("tap Menu/Btn_Store", "wait 1");
			const string bundle = "Bundles/Content/com.examplepublisher.mobile.adventurecommunist.google.bundle_starter";
			Assert.Equal(9.98.ToString("C2"), Text(bundle + "/Txt_OriginalPrice"));
			// A bundle priced in science shows its original price in science too.
			Assert.Equal("30", Text("Bundles/Content/com.examplepublisher.mobile.adventurecommunist.google.crate_science/Txt_OriginalPrice"));
		}
	}
}
