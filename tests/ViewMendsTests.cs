/*
 * Starts the full game on a fresh temporary data folder and checks the Game scene's views. Icons,
 * the barber pole, the manual generator's selection and the hacks panel must follow game state,
 * while a view that is destroyed or superseded must stop reading or writing it. Dispose ends the
 * run for that folder after each test, since xUnit disposes every test's instance. Find looks up
 * scene objects by path through Host.PlayerInput, and the helpers resolve the running game's
 * GameModel, so they only work after GameRun.Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The Game scene's views as the host builds them: what they show follows the game, and a view gone or rewired leaves the game alone.</summary>
	public class ViewMendsTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own GUID-named folder.
		/// </summary>
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-viewmends-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		static GameModel Model { get { return GameRun.Resolve<GameModel>(); } }
		static GameObject Find(string path) { return Host.PlayerInput.Find(path); }
		static ExperimentModel Experiment(string id) { return Model.Experiments.First(e => e.Id == id); }

		[Fact]
		public void TheComradeRateShowsTheIconOfTheResourceItsGeneratorProduces()
		{
			GameRun.Start(dataPath);
			var rate = UnityEngine.Object.FindObjectOfType<GeneratorRatePresenter>();
			Assert.Same(GameRun.Resolve<IconService>().SmallIcon(Resources.Get("Comrade")), rate.Icn_Resource.sprite);
		}

		[Fact]
		public void ARowWithoutACountdownShowsTheBarberPoleWhenItsCycleDropsUnderASecond()
		{
			GameRun.Start(dataPath);
			var row = Find("Generators/PrimaryGenerator").GetComponent<GeneratorView>();
			// Clearing the countdown text gives the row no countdown, which is the case under
			// test.
			row.Txt_TimeRemaining = null;
			// The farmer's one-second cycle, sped up.
			Model.GeneratorMap[Resources.Get("Farmer")].AddSpeedMultiplier(3);
			// A multiplier of 3 brings the one-second cycle to about a third of a second, below
			// the one-second threshold. The pole must show at once, with no frames played.
			Assert.True(row.Img_BarberPole.gameObject.activeSelf);
		}

		[Fact]
		public void TheManualGeneratorWiredWhileLandIsSelectedRunsTheLandSurvey()
		{
			GameRun.Start(dataPath);
			var currency = GameRun.Resolve<CurrencyViewModel>();
			currency.Wire(Resources.Get("Land"));
			// The currency change is raised by hand after Wire, so the manual generator wired next
			// sees Land as the selected currency.
			currency.OnCurrencyChanged();
			var manual = GameRun.Resolve<ManualGeneratorViewModel>();
			manual.Wire();
			Assert.Equal("land", manual.CurrentGenerator.Value.Id);
		}

		[Fact]
		public void TheHacksPanelHidesWhenHacksAreDisabled()
		{
			GameRun.Start(dataPath);
			ReplayBroker.Default.Publish(new HacksEvent { Enabled = true });
			GameRun.Play("wait 0.5", "tap Canvas/Btn_Hacks", "wait 0.5");
			var panel = Find("Canvas/Hacks");
			Assert.True(panel.activeInHierarchy);
			ReplayBroker.Default.Publish(new HacksEvent { Enabled = false });
			// The panel must hide right on the publish, with no frames played in between.
			Assert.False(panel.activeInHierarchy);
		}

		[Fact]
		public void ACurrencyTabDestroyedNoLongerFollowsTheLanguage()
		{
			GameRun.Start(dataPath);
			var label = Find("Tabs/Currency1").GetComponent<CurrencyView>().Txt_Qty;
			UnityEngine.Object.Destroy(label.transform.parent.gameObject);
			// Unity's Destroy takes effect at the end of the frame, so the short wait lets the tab
			// actually go before the language is set again.
			GameRun.Play("wait 0.1");
			// This marker text would be overwritten if the destroyed label still followed language
			// changes.
			label.text = "gone";
			LocalizationService.Instance.SetLanguage(LocalizationService.Instance.CurrentLanguage);
			Assert.Equal("gone", label.text);
		}

		[Fact]
		public void ARowDestroyedNoLongerFollowsItsMissionsProgress()
		{
			GameRun.Start(dataPath);
			var row = Find("Generators/PrimaryGenerator").GetComponent<GeneratorView>();
			var progress = row.ViewModel.UnlockProgress;
			var before = progress.Value;
			UnityEngine.Object.Destroy(row.gameObject);
			GameRun.Play("wait 0.1");
			// Changing the farmer count would move the progress if the destroyed row's binding
			// were still live.
			Model.Resources[Resources.Get("Farmer")].Value = 5;
			Assert.Equal(before, progress.Value);
		}

		[Fact]
		public void AnEarlierCostListNoLongerWritesToThePriceTagsAfterAnotherPriceCheck()
		{
			GameRun.Start(dataPath);
			List<CostItemModel> first = null;
			// Keeps the cost list from the first price check, which the second opening of the
			// price tag supersedes.
			GameRun.Resolve<PriceTagPresenter>().OnNewCost.Take(1).Subscribe(costs => first = costs);
			GameRun.Play("tap PrimaryGenerator/Go_Unlocked/Btn_PriceTag", "wait 1");
			var smallRow = Find("SmallPriceTag/Costs/Content").transform.GetChild(0).GetComponent<CostItemView>().Txt_Value;
			GameRun.Play("tap PriceTag/Btn_Close", "wait 1", "tap PrimaryGenerator/Go_Unlocked/Btn_PriceTag", "wait 1");
			var row = Find("PriceTag/Cost0/Txt_Value").GetComponent<TMPro.TextMeshProUGUI>();
			var text = row.text;

			// Writing through the old list must change neither the reopened tag's text and color
			// nor the small tag's row color.
			first[0].Quantity.Value = 12345;
			first[0].Color.Value = Color.cyan;
			Assert.Equal(text, row.text);
			Assert.NotEqual(Color.cyan, row.color);
			Assert.NotEqual(Color.cyan, smallRow.color);
		}

		[Fact]
		public void TheBadgeOfTwoRunningBoostsStaysWhileTheLaterRunsAndTheEarlierEnds()
		{
			// The tractor digs for the farmers, as the propaganda boosts them.
			GameRun.ServeData(dataPath, "\"SingleResource\": \"Potato\"", "\"SingleResource\": \"Farmer\"");
			GameRun.Start(dataPath);
			var runner = GameRun.Resolve<ExperimentRunnerService>();
			var tractor = Experiment("EX003");
			runner.WireExperiment(tractor, 1);
			runner.WireExperiment(Experiment("EX210"), 1);
			var badge = Find("PrimaryGenerator/Go_Unlocked/ExperimentBadge");
			Assert.True(badge.activeSelf);
			// Ending the tractor's run must not hide the badge while EX210 is still running.
			tractor.TimeRemaining.Value = 0;
			Assert.True(badge.activeSelf);
		}

		[Fact]
		public void AResearchRowWiredFollowsItsExperimentBecomingActive()
		{
			GameRun.Start(dataPath);
			var row = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>("Prefabs/Items/ExperimentItemView")).GetComponent<ExperimentItemView>();
			var fertiliser = Experiment("EX001");
			var activated = false;
			// The callback sets activated when the row sees its experiment start. The purchase
			// button is visible until then and hidden afterwards.
			row.WireData(fertiliser, () => activated = true);
			Assert.True(row.Btn_Purchase.gameObject.activeSelf);

			GameRun.Resolve<ExperimentRunnerService>().WireExperiment(fertiliser, 1);
			Assert.True(activated);
			Assert.False(row.Btn_Purchase.gameObject.activeSelf);
		}
	}
}
