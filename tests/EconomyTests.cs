using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Adic;
using AdComm.Command;
using Assets.SimpleAndroidNotifications;
using Platforms;
using PlayFab.Internal;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The game's economy on the Game scene the host builds, with the shipped data: time away, buying, unlocks, research, capsules and ads.</summary>
	public class EconomyTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-economy-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		static ReactiveProperty<double> Amount(string resource) { return GameRun.Resolve<GameModel>().Resources[Resources.Get(resource)]; }

		static T Shown<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

		static GameObject Find(string path) { return Host.PlayerInput.Find(path); }

		/// <summary>The player's tap, as the host carries it out, with no frame after it.</summary>
		static void Tap(string path) { new Host.PlayerInput().Do("tap " + path); }

		static GeneratorModel Manual(string resource)
		{
			return GameRun.Resolve<GameModel>().Generators.First(g => g.GeneratorType == GeneratorData.Type.Manual && g.Generate.Resource == Resources.Get(resource));
		}

		/// <summary>Reads or sets the player's balance of a currency on the game server.</summary>
		static int ServerBalance(string currency, int? set = null)
		{
			return PlayFabServer.Update(GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId, p =>
			{
				if (set != null) p.VirtualCurrency[currency] = set.Value;
				int balance;
				return p.VirtualCurrency.TryGetValue(currency, out balance) ? balance : 0;
			});
		}

		/// <summary>The app goes to the background and comes back after that much time away, as OfflineTimeService measures it (no sleep).</summary>
		static void Background(TimeSpan away)
		{
			EngineLoop.Focus(false);
			EngineLoop.Pause(true);
			var offline = GameRun.Resolve<OfflineTimeService>();
			var pauseTime = typeof(OfflineTimeService).GetField("pauseTime", BindingFlags.NonPublic | BindingFlags.Instance);
			pauseTime.SetValue(offline, (DateTime)pauseTime.GetValue(offline) - away);
			EngineLoop.Pause(false);
			EngineLoop.Focus(true);
		}

		[Fact]
		public void ASaveFromAnHourAgoWelcomesBackWithTheTimeAwayAndTheEarningsAndEarnMoreAddsAFifth()
		{
			GameRun.Start(dataPath);
			// The industries that an hour's potatoes and comrades unlock are unlocked now, so that their celebration does not come first on the return.
			Amount("Potato").Value = 500;
			Amount("Comrade").Value = 50;
			GameRun.Play("wait 1", "tap IndustryCelebrationModal(Clone)/Btn_Click", "wait 1");
			// The save's time is the load time plus the time played: a load an hour earlier dates it an hour back.
			GameRun.Resolve<GameModel>().LoadTime -= TimeSpan.FromHours(1);
			GameRun.Quit();

			GameRun.Start(dataPath);
			GameRun.RunUntil(() => Shown<WelcomeBackModal>() != null);
			var modal = Shown<WelcomeBackModal>();
			Assert.Matches(@"^You were away for (1:00|0:59):\d\d$", modal.Txt_OfflineTime.text);
			// A recruiter recruits a comrade every 5 s: 720 in an hour.
			var earned = double.Parse(modal.Txt_EarnedComrades.text.Replace("Your comrades earned ", ""));
			Assert.InRange(earned, 715, 725);

			var comrades = Amount("Comrade");
			var before = comrades.Value;
			GameRun.Play("tap WelcomeBackModal(Clone)/Btn_EarnMore", "wait 1");
			Assert.NotNull(Shown<PropagandaCelebrationModal>());
			// The bonus is a fifth of the earnings, rounded up; the recruiter may add one more meanwhile.
			Assert.InRange(comrades.Value - before, Math.Ceiling(earned * 0.2), Math.Ceiling(earned * 0.2) + 1);
		}

		[Fact]
		public void AShortPauseAddsItsTimeToTheGeneratorsAndOneOverFifteenMinutesRebootsIntoLoading()
		{
			GameRun.Start(dataPath);
			var potatoes = Amount("Potato");
			var before = potatoes.Value;
			// A farmer grows a potato a second.
			Background(TimeSpan.FromMinutes(5));
			Assert.InRange(potatoes.Value - before, 300, 301);

			var root = Shown<GameRoot>();
			Background(TimeSpan.FromMinutes(16));
			EngineLoop.Frame(0.1f);
			Assert.True(root == null);
			GameRun.RunUntil(() => Shown<SceneRootLoading>() != null);
			GameRun.RunUntil(() => GameRun.Started() && SceneManager.sceneCount == 1);
		}

		[Fact]
		public void ARebootRequestedDuringASaveResetsTheDataServiceOnceTheSaveEnds()
		{
			GameRun.Start(dataPath);
			var external = DataService.Instance.ExternalData;
			GameRun.Resolve<AdComm.Service.Save.SaveService>().Save(null);
			GameRun.Resolve<ICommandDispatcher>().Dispatch<RebootCommand>();
			GameRun.RunUntil(() => Shown<SceneRootLoading>() != null);
			GameRun.RunUntil(() => GameRun.Started() && SceneManager.sceneCount == 1);
			Assert.NotSame(external, DataService.Instance.ExternalData);
		}

		[Fact]
		public void BuyingTakesTheCostOrShowsThePriceCheckWithItsColoursAndTheModifierBuysTenOrTwentyFivePercent()
		{
			GameRun.Start(dataPath);
			var farmers = GameRun.Resolve<GameModel>().GeneratorMap[Resources.Get("Farmer")];
			// A farmer costs a comrade and 10 potatoes.
			Amount("Potato").Value = 100;
			Amount("Comrade").Value = 10;
			Tap("PrimaryGenerator/Go_Unlocked/Btn_Buy");
			Assert.Equal(2, farmers.QtyOwned.Value);
			Assert.Equal(90, Amount("Potato").Value);
			Assert.Equal(9, Amount("Comrade").Value);

			// Too few potatoes: the buy button opens the price tag, red where the cost is over the balance, gold from a quarter of it.
			Amount("Potato").Value = 5;
			Amount("Comrade").Value = 2;
			GameRun.Play("tap PrimaryGenerator/Go_Unlocked/Btn_Buy", "wait 0.5");
			Assert.Equal(2, farmers.QtyOwned.Value);
			Assert.Equal(AdCommColors.GoldText, Find("PriceTag/Cost0/Txt_Value").GetComponent<TMPro.TextMeshProUGUI>().color);
			Assert.Equal(AdCommColors.RedText, Find("PriceTag/Cost1/Txt_Value").GetComponent<TMPro.TextMeshProUGUI>().color);
			Assert.False(Find("PriceTag/Btn_Buy").GetComponent<UnityEngine.UI.Button>().interactable);
			// Enough for 100: green, and the modifier's 10% buys 10 and 25% buys 25, through the price tag's Buy.
			Amount("Potato").Value = 1000;
			Amount("Comrade").Value = 100;
			Assert.Equal(AdCommColors.GreenText, Find("PriceTag/Cost1/Txt_Value").GetComponent<TMPro.TextMeshProUGUI>().color);
			Tap("BuyModifier");
			Assert.Equal("10%", Find("BuyModifier/Txt_Value").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("Buy 10 Farmers", Find("PriceTag/Btn_Buy/Txt_Buy").GetComponent<TMPro.TextMeshProUGUI>().text);
			Tap("BuyModifier");
			Assert.Equal(25, farmers.QtyToPurchase.Value);
			Tap("PriceTag/Btn_Buy");
			Assert.Equal(27, farmers.QtyOwned.Value);
			Assert.Equal(750, Amount("Potato").Value);
			Assert.Equal(75, Amount("Comrade").Value);
		}

		[Fact]
		public void AGeneratorShowsAndUnlocksAtItsThresholdsAndAManualOneIsCelebrated()
		{
			GameRun.Start(dataPath);
			var commune = GameRun.Resolve<GameModel>().GeneratorMap[Resources.Get("Commune")];
			var unlocks = 0;
			ReplayBroker.Default.Receive<GeneratorRunnerService.GeneratorUnlockEvent>().Where(e => e.Generator == commune).Subscribe(_ => unlocks++);
			// A commune shows at 10 potatoes and unlocks at 100.
			Assert.Equal(UnlockState.Hidden, commune.Unlocked.Value);
			Amount("Potato").Value = 10;
			GameRun.Play("wait 0.2");
			Assert.Equal(UnlockState.Visible, commune.Unlocked.Value);
			Assert.True(Find("Generators/Content/GeneratorView(Clone)/Go_Locked").activeSelf);
			Amount("Potato").Value = 100;
			GameRun.Play("wait 0.2");
			Assert.True(commune.Unlocked.Value.Has(UnlockState.Unlocked));
			// Its row is in view: it is New no more.
			Assert.False(commune.Unlocked.Value.Has(UnlockState.New));
			Assert.Equal(1, unlocks);
			Assert.Null(Shown<IndustryCelebrationModal>());

			// The land survey, worked by hand, shows at 500 potatoes and unlocks at 50 comrades, with its celebration.
			var survey = Manual("Land");
			Amount("Potato").Value = 500;
			GameRun.Play("wait 0.2");
			Assert.Equal(UnlockState.Visible, survey.Unlocked.Value);
			Amount("Comrade").Value = 50;
			GameRun.Play("wait 1");
			Assert.True(survey.Unlocked.Value.Has(UnlockState.Unlocked));
			Assert.NotNull(Shown<IndustryCelebrationModal>());
		}

		[Fact]
		public void ATapOnTheBigButtonYieldsAndCountsTheCompletion()
		{
			GameRun.Start(dataPath);
			var field = Manual("Potato");
			var completions = GameRun.Resolve<GameModel>().Stats["Generator." + field.Id + ".Complete.Total"];
			var potatoes = Amount("Potato");
			// Farmers grow potatoes meanwhile: the big button's completions are told apart.
			var completed = new System.Collections.Generic.List<GeneratorRunnerService.GeneratorCompleteEvent>();
			var farmed = 0.0;
			var before = potatoes.Value;
			using (MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorCompleteEvent>().Subscribe(e => { if (e.Generator == field) completed.Add(e); else if (e.Generator.Generate.Resource == field.Generate.Resource) farmed += e.TotalYield; }))
				GameRun.Play("tap ManualGenerator/Btn_Activate", "wait 1");
			var tap = Assert.Single(completed);
			Assert.True(tap.TotalYield >= field.YieldAmount.Value);
			Assert.Equal(before + farmed + tap.TotalYield, potatoes.Value);
			Assert.Equal(tap.TotalYield, completions.Value);
		}

		[Fact]
		public void ResearchInGoldGoesThroughTheStoreAndTheResetRefundsTheScienceOfActiveExperiments()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			var plan = model.Experiments.First(e => e.Id == "EX002");
			// Researched with science in the store's boost panel.
			Amount("Scientist").Value = plan.Cost;
			GameRun.Play("tap Menu/Btn_Store", "wait 1", "tap Boost/Trn_StateContainer/EX002/Btn_Purchase", "wait 0.5", "tap Store(Clone)/Btn_Close", "wait 1");
			Assert.True(plan.Active.Value);
			Assert.Equal(0, Amount("Scientist").Value);

			// The reset (EX157) is priced in gold on the game server, which sells it at 10.
			ServerBalance("GO", 15);
			Amount("Gold").Value = 15;
			// Opened as the Research window's Reset button opens it (NavButton), with that window closed.
			GameRun.Resolve<NavigationService>().CreateModal("Prefabs/Modals/ExperimentResetModal");
			GameRun.Play("wait 1", "tap ExperimentResetModal(Clone)/ExperimentItemView/Btn_Purchase", "wait 1");
			Assert.Equal(5, ServerBalance("GO"));
			Assert.Equal(5, Amount("Gold").Value);
			// The experiment researched in gold is started as one researched in science.
			Assert.Equal(1, model.Experiments.First(e => e.Id == "EX157").ActiveCount);
			Assert.False(plan.Active.Value);
			Assert.Equal(plan.Cost, Amount("Scientist").Value);
			// The refund's celebration is shown: the LoadingModal that the purchase opened closed as it ended.
			Assert.Equal("+" + plan.Cost, Find("ScienceCelebrationModal(Clone)/Txt_Reward").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.DoesNotContain(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.name == "LoadingModal(Clone)");
		}

		[Fact]
		public void OpeningACapsuleCreditsItsRewardAndLowersTheCountAndAnAdOpensItWithTwoDraws()
		{
			GameRun.Start(dataPath);
			// Two crates, granted as the game grants a crate reward.
			var dispatcher = GameRun.Resolve<ICommandDispatcher>();
			dispatcher.Dispatch<GrantCapsuleCommand>("drop.Capsule");
			dispatcher.Dispatch<GrantCapsuleCommand>("drop.Capsule");
			GameRun.Play("wait 0.5", "tap Menu/Btn_Capsules", "wait 1");
			var science = Amount("Scientist");
			var badge = Find("Menu/Btn_Capsules/Badge/Txt_Badge").GetComponent<TMPro.TextMeshProUGUI>();
			Assert.Equal("2", badge.text);
			Assert.True(Find("Capsules Mobile(Clone)/Btn_Open").GetComponent<UnityEngine.UI.Button>().interactable);

			// A crate holds 10 science.
			GameRun.Play("tap Capsules Mobile(Clone)/Btn_Open", "wait 1");
			Assert.Equal(10, science.Value);
			Assert.Equal("+10", Find("Capsules Mobile(Clone)/Txt_Reward").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("1", badge.text);
			GameRun.Play("tap Capsules Mobile(Clone)/Btn_WatchAd", "wait 1");
			Assert.Equal(30, science.Value);
			Assert.Equal("+20", Find("Capsules Mobile(Clone)/Txt_Reward").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.False(Find("Capsules Mobile(Clone)/Btn_Open").GetComponent<UnityEngine.UI.Button>().interactable);
			Assert.Equal("0", badge.text);
		}

		[Fact]
		public void APropagandaAdStartsTheBoostWithItsTimeCountsTheViewAndCelebratesUntilTheLimitAndPauseSchedulesItsEnd()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			var ad = model.Ads.First(a => a.Id == "AD008");
			var boost = model.Experiments.First(e => e.Id == ad.Rewards[0].RewardId);
			// The tutorial shows the TV's buttons.
			model.Flags["FTUE_TVButtonsActive"] = 1;
			GameRun.Play("wait 0.2", "tap TvButtons/Btn_Propaganda", "wait 1", "tap PropagandaModal(Clone)/Btn_WatchAd", "wait 1");
			Assert.True(boost.Active.Value);
			Assert.InRange(boost.TimeRemaining.Value, boost.Lifetime - 2, boost.Lifetime);
			Assert.Equal(1, ad.CurrentViews.Value);
			Assert.NotNull(Shown<PropagandaCelebrationModal>());

			for (var view = 2; view <= ad.ViewLimit; view++)
				GameRun.Play("tap PropagandaCelebrationModal(Clone)/Go_Success/Btn_Continue", "wait 1", "tap PropagandaModal(Clone)/Btn_WatchAd", "wait 1");
			Assert.Equal(ad.ViewLimit, ad.CurrentViews.Value);
			var time = boost.TimeRemaining.Value;
			GameRun.Play("tap PropagandaCelebrationModal(Clone)/Go_Success/Btn_Continue", "wait 1", "tap PropagandaModal(Clone)/Btn_WatchAd", "wait 1");
			Assert.Equal(ad.ViewLimit, ad.CurrentViews.Value);
			Assert.Null(Shown<PropagandaCelebrationModal>());
			Assert.True(boost.TimeRemaining.Value < time);

			// Going to the background schedules the notification for when the boost ends; coming back cancels it.
			EngineLoop.Pause(true);
			var notification = Assert.Single(NotificationManager.Scheduled);
			Assert.Equal(boost.Id.GetHashCode(), notification.Id);
			Assert.Equal(TimeSpan.FromSeconds(boost.TimeRemaining.Value), notification.Delay);
			EngineLoop.Pause(false);
			Assert.Empty(NotificationManager.Scheduled);
		}

		[Fact]
		public void OfferwallCreditsReachThePlayerAsTheServersReward()
		{
			GameRun.Start(dataPath);
			var gold = Amount("Gold");
			// The tutorial shows the TV's buttons; the offerwall's is shown while the offerwall is ready.
			GameRun.Resolve<GameModel>().Flags["FTUE_TVButtonsActive"] = 1;
			GameRun.Play("wait 0.2", "tap TvButtons/Btn_Offerwall");
			// The offerwall network credits the player 50.
			IronSource.Agent.GrantOfferwallCredits(50);
			GameRun.Play("wait 1");
			// The game server turns credits into as much gold.
			Assert.Equal(50, ServerBalance("GO"));
			Assert.Equal(50, gold.Value);
		}
	}
}
