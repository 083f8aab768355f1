/*
 * Plays whole player jobs on the Game scene through GameRun: scripted taps, waits, slides and
 * typed text. Each test then checks the GameModel, UI texts, the server-side PlayerRecord or saved
 * settings. The static helpers read state back from the running game: Model and Resource go
 * through GameRun.Resolve, Text and Shown read the scene, and Player reads the logged-in player's
 * record on PlayFabServer. Restart quits, which saves, then starts again on the same folder, so a
 * check made after it proves a value was kept. Dispose ends the run and turns off the forced
 * sign-in failure and the paying app store, which some tests switch on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdComm.Host;
using GooglePlayGames;
using Platforms;
using PlayFab.Internal;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>Progress, account and settings jobs, played through the Game scene the host builds on the shipped data.</summary>
	public class ProgressTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-progress-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
			PlayGamesPlatform.FailSignIn(null);
			AppStore.Pays = false;
		}

		static GameModel Model { get { return GameRun.Resolve<GameModel>(); } }
		static UniRx.ReactiveProperty<double> Resource(string id) { return Model.Resources[Resources.Get(id)]; }
		static UniRx.ReactiveProperty<double> Science { get { return Model.Resources[Resources.GetByCurrency("SC")]; } }
		/// <summary>
		/// If the object has no TMP_Text, GetComponent gives null and reading text throws, so a
		/// missing label fails the test rather than reading as empty.
		/// </summary>
		static string Text(string path) { return PlayerInput.Find(path).GetComponent<TMPro.TMP_Text>().text; }
		static T Shown<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }
		/// <summary>
		/// The identity function makes this Update call only a read; the same call elsewhere
		/// changes the record, as with the gold balance.
		/// </summary>
		static PlayerRecord Player() { return PlayFabServer.Update(GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId, p => p); }
		/// <summary>
		/// Each matching event becomes its name plus its body id, in the record's order, so a test
		/// can assert an exact sequence such as medalUnlock ME001 before medalClaim ME001.
		/// </summary>
		static IEnumerable<string> Events(params string[] names) { return Player().Events.Where(e => names.Contains(e.EventName)).Select(e => e.EventName + " " + e.Body["id"]); }

		/// <summary>The player closes the game, which saves, and starts it again on the same device.</summary>
		void Restart(string path = null)
		{
			GameRun.Quit();
			GameRun.Start(path ?? dataPath);
		}

		[Fact]
		public void AMissionsClaimAppliesItsRewardAndTheNextOneFollows()
		{
			GameRun.Start(dataPath);
			var farmers = Model.GeneratorMap[Resources.Get("Farmer")];
			// Ten farmers meet the farmer mission so its Claim button can be tapped; the yield is
			// read before the claim so it can be compared after.
			Resource("Farmer").Value = 10;
			var yield = farmers.YieldAmount.Value;
			GameRun.Play("tap Menu/Btn_Unlocks", "wait 1", "tap Potato/Content/Potato Farmer/Btn_Claim", "wait 1");

			// Its reward: one more potato from each farmer.
			Assert.Equal(2 * yield, farmers.YieldAmount.Value);
			// The tab's counter moves to one of its two missions claimed.
			Assert.Equal("1/2 claimed", Text("Unlocks(Clone)/Potato/Txt_Unlocked"));
			// The farmers' one mission is done: the tab goes on with the communes'.
			Assert.Equal(new[] { "Communal Living" }, PlayerInput.Find("Unlocks(Clone)/Potato/Content").transform.Cast<Transform>().Select(t => t.name));
		}

		[Fact]
		public void AMedalsUnlockReportsItsAchievementItsClaimAddsScienceAndPiggyBankAndThePlayerEventsAreWritten()
		{
			GameRun.Start(dataPath);
			var science = Science.Value;
			// Cleared first, so the 100 checked below can only come from this test's potatoes.
			PlayGamesPlatform.Achievements.Clear();
			Resource("Potato").Value = 100;
			GameRun.Play("wait 1");
			Assert.Equal(100, PlayGamesPlatform.Achievements["ACHIEVEMENT_ID_DONT_OPERATE_HEAVY_MACHINERY"]);

			GameRun.Play("tap Menu/Btn_Medals", "wait 1", "tap Medals(Clone)/List/Content/Potato Pioneer/Btn_Claim", "wait 1");
			Assert.Equal(science + 5, Science.Value);
			// The medal claim adds 5 science and puts 10 into the piggy bank.
			Assert.Equal(10, Model.PiggyBank.Value);
			Assert.Equal("+5", Text("ScienceCelebrationModal(Clone)/Txt_Reward"));

			// The science won pays for the first of the tab's two research items.
			GameRun.Play("tap ScienceCelebrationModal(Clone)/Btn_Click", "tap Menu/Btn_Research", "wait 1",
				"tap Research(Clone)/List/Content/Fertiliser/Btn_Purchase", "wait 1");
			Assert.Equal(new[] { "medalUnlock ME001", "medalClaim ME001", "experimentResearch EX001" }, Events("medalUnlock", "medalClaim", "experimentResearch"));
		}

		[Fact]
		public void PrestigeResetsTheResourcesPutsThePiggyBankIntoScienceAndRaisesTheRankAndTheGoldSkipKeepsTheResources()
		{
			GameRun.Start(dataPath);
			Resource("Potato").Value = 100;
			Resource("Commune").Value = 1;
			// With 100 potatoes and one commune, Claim All takes the medals and fills the piggy
			// bank to 30 before the prestige view is opened.
			GameRun.Play("tap Menu/Btn_Medals", "wait 1", "tap Medals(Clone)/List/Btn_ClaimAll", "wait 1", "tap ScienceCelebrationModal(Clone)/Btn_Click",
				"tap Menu/Btn_Prestige", "wait 1", "tap PrestigeView/Btn_PrestigeButton", "wait 1");
			var science = Science.Value;
			Assert.Equal(30, Model.PiggyBank.Value);

			GameRun.Play("tap PrestigeConfirmModal(Clone)/Go_ButtonPrestige/Btn_PrestigeButton");
			// After the reset there are 10 comrades, no potatoes, one farmer and no communes; the
			// piggy bank's 30 moves into science and the rank goes to 2.
			Assert.Equal(new[] { 10d, 0, 1, 0 }, new[] { "Comrade", "Potato", "Farmer", "Commune" }.Select(r => Resource(r).Value));
			Assert.Equal(science + 30, Science.Value);
			Assert.Equal(0, Model.PiggyBank.Value);
			Assert.Equal(2, Model.PrestigeTier.Value);
			GameRun.Play("wait 3");
			Assert.Equal("2", Text("RankUpCelebrationModal(Clone)/Txt_CurrentRankValue"));

			// Short of rank 3's medals with science in the piggy bank, the window travels back, or skips the reset for the gold experiment's 50 gold.
			GameRun.Play("tap RankUpCelebrationModal(Clone)/Btn_Click", "wait 1", "tap ScienceCelebrationModal(Clone)/Btn_Click", "wait 1");
			// For the second prestige, the piggy bank holds 10, there are 100 potatoes, and the
			// server and the model both hold 100 gold so the two balances agree before the skip is
			// paid.
			Model.PiggyBank.Value = 10;
			Resource("Potato").Value = 100;
			PlayFabServer.Update(Player().PlayFabId, p => p.VirtualCurrency["GO"] = 100);
			Resource("Gold").Value = 100;
			science = Science.Value;
			GameRun.Play("tap Menu/Btn_Prestige", "wait 1", "tap PrestigeView/Btn_PrestigeButton", "wait 1",
				"tap PrestigeConfirmModal(Clone)/Go_ButtonTravelBack/Btn_SkipButton", "wait 3");
			// The skip takes 50 of the 100 gold on both sides and keeps the potatoes, yet still
			// moves the piggy bank's 10 into science, and the rank stays 2.
			Assert.Equal(50, Player().VirtualCurrency["GO"]);
			Assert.Equal(50, Resource("Gold").Value);
			Assert.True(Resource("Potato").Value >= 100);
			Assert.Equal(science + 10, Science.Value);
			Assert.Equal("2", Text("RankUpCelebrationModal(Clone)/Txt_CurrentRankValue"));
		}

		[Fact]
		public void TheCareerViewsGenderToggleIsSaved()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Prestige", "wait 1", "tap CareerView/Tgl_Gender", "wait 1");
			Assert.True(Model.IsFemale.Value);

			// After the restart the flag comes from the save, and the toggle shows it once the
			// view is opened.
			Restart();
			GameRun.Play("tap Menu/Btn_Prestige", "wait 1");
			Assert.True(Model.IsFemale.Value);
			Assert.True(PlayerInput.Find("CareerView/Tgl_Gender").GetComponent<Toggle>().isOn);
		}

		/// <summary>Starts a device on the folder whose sessions reach the given count at its next start.</summary>
		void StartBeforeSession(string path, int session)
		{
			// The total is set to one less than wanted and the restart counts one more start: for
			// session 5 the stored value is 4 and the restart makes it 5.
			GameRun.Start(path);
			Model.Stats["Game.Sessions.Total"].Value = session - 1;
			Restart(path);
		}

		/// <summary>The game runs that long untouched, in frames of a second.</summary>
		static void Idle(float seconds)
		{
			// Each frame advances the clock by one second, so Idle(125) runs about 125 frames.
			for (var end = Time.time + seconds; Time.time < end;) EngineLoop.Frame(1f);
		}

		[Fact]
		public void TheRatePromptOpensTwoMinutesIntoTheFifthSessionRateOpensTheStoreAndNoIsNeverAgain()
		{
			// Session 4 shows no prompt even after 125 s. Session 5 shows nothing at 110 s and
			// shows the prompt by 125 s, once it crosses the two-minute mark.
			StartBeforeSession(dataPath, 4);
			Idle(125);
			Assert.Null(Shown<RateModal>());
			Restart(dataPath);
			Idle(110);
			Assert.Null(Shown<RateModal>());
			Idle(15);
			GameRun.Play("tap RateModal(Clone)/Btn_Rate", "wait 1");
			// Rate opens exactly one store link and no other.
			Assert.Equal(new[] { "market://details?id=com.example.mobile.adventurecommunist.google" }, EngineLoop.OpenedUrls);

			var other = Path.Combine(dataPath, "other-device");
			// A folder inside the first acts as another device starting straight at session 5.
			// Answering No keeps session 6 free of the prompt and opens no link at all.
			StartBeforeSession(other, 5);
			Idle(125);
			GameRun.Play("tap RateModal(Clone)/Btn_No", "wait 1");
			Assert.Null(Shown<RateModal>());
			Restart(other);
			Idle(125);
			Assert.Null(Shown<RateModal>());
			Assert.Empty(EngineLoop.OpenedUrls);
		}

		static string LinkLabel() { return Text("News and Links(Clone)/Btn_LinkAccount/Txt_Action"); }
		/// <summary>
		/// A Google login on the player's record is recognised by GooglePrefix at the start of its
		/// login id.
		/// </summary>
		static bool LinkedToGoogle() { return Player().Logins.Any(l => l.StartsWith(PlayFabServer.GooglePrefix)); }

		/// <summary>A start on a new device (its own id, no local save) whose Google sign-in fails, so it logs in with its device id.</summary>
		void StartOnANewDeviceWithoutGoogle()
		{
			// Deleting the device id and the local prefs makes the next start look like a new
			// device, so it logs in as a new player.
			File.Delete(Path.Combine(dataPath, "device-id"));
			File.Delete(Path.Combine(dataPath, "PlayerPrefs.txt"));
			// The failure is forced only for this start's sign-in and lifted right after, so a
			// later Link tap can sign in to Google.
			PlayGamesPlatform.FailSignIn("declined");
			GameRun.Start(dataPath);
			PlayGamesPlatform.FailSignIn(null);
			GameRun.Play("tap Menu/Btn_News", "wait 1");
		}

		[Fact]
		public void LinkingAndUnlinkingTheGoogleAccount()
		{
			StartOnANewDeviceWithoutGoogle();
			Assert.Equal("Link", LinkLabel());
			Assert.False(LinkedToGoogle());

			// Each tap of the same button toggles: Link adds the Google login to this player and
			// relabels the button Unlink, and the next tap removes it.
			GameRun.Play("tap Btn_LinkAccount", "wait 1");
			Assert.Equal("Unlink", LinkLabel());
			Assert.True(LinkedToGoogle());

			GameRun.Play("tap Btn_LinkAccount", "wait 1");
			Assert.Equal("Link", LinkLabel());
			Assert.False(LinkedToGoogle());
		}

		[Fact]
		public void AGoogleAccountClaimedByAnotherSaveYesLinksItHereNoSwitchesToThatSave()
		{
			GameRun.Start(dataPath);
			// This first player's successful Google sign-in claims the Google account; its id and
			// a recognisable comrade count are kept to spot a switch back to it.
			var first = GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId;
			Resource("Comrade").Value = 777;
			GameRun.Quit();

			StartOnANewDeviceWithoutGoogle();
			// The new device's player tries to link the Google account already claimed by the
			// first save, which opens the switch question.
			GameRun.Play("tap Btn_LinkAccount", "wait 1");
			Assert.Equal(LocalizationService.Instance.TranslateToken("Switch.Account.Header"), Text("QuestionModal(Clone)/Txt_Header"));
			GameRun.Play("tap QuestionModal(Clone)/Btn_No");
			// No switches to the first save: the game reloads, and this waits until it has started
			// with a single scene loaded.
			GameRun.RunUntil(() => GameRun.Started() && SceneManager.sceneCount == 1);
			Assert.Equal(first, GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId);
			Assert.True(Resource("Comrade").Value >= 777);

			StartOnANewDeviceWithoutGoogle();
			// Yes moves the Google login from the first player to this one, so the first player's
			// record no longer has it.
			GameRun.Play("tap Btn_LinkAccount", "wait 1", "tap QuestionModal(Clone)/Btn_Yes", "wait 1");
			Assert.Equal("Unlink", LinkLabel());
			Assert.True(LinkedToGoogle());
			Assert.False(PlayFabServer.Update(first, p => p.Logins.Any(l => l.StartsWith(PlayFabServer.GooglePrefix))));
		}

		[Fact]
		public void AForcedLinkThatFailsClosesItsLoadingModalAndShowsTheLinkError()
		{
			GameRun.Start(dataPath);
			GameRun.Quit();
			StartOnANewDeviceWithoutGoogle();
			GameRun.Play("tap Btn_LinkAccount", "wait 1");
			// The Google sign-in is declined as Yes forces the link.
			PlayGamesPlatform.FailSignIn("declined");
			GameRun.Play("tap QuestionModal(Clone)/Btn_Yes", "wait 1");
			// The loading modal shown for the forced link must close even though the link failed,
			// leaving the link error popup.
			Assert.Null(Shown<LoadingModal>());
			Assert.Equal(LocalizationService.Instance.TranslateToken("Link.Error.Header"), Text("PopupModal(Clone)/Txt_Header"));
		}

		[Fact]
		public void TheHacksPanelSetsAResourceAndItsHardResetWipesBothSavesAndQuits()
		{
			GameRun.Start(dataPath);
			// A hidden button sequence, then a typed code, opens the hacks panel, whose item view
			// sets the comrade count directly.
			GameRun.Play("tap Menu/Btn_News", "wait 1", "tap Hidden/Btn_0", "tap Hidden/Btn_2", "tap Hidden/Btn_1", "tap Hidden/Btn_3",
				"tap Hidden/Btn_0", "tap Hidden/Btn_2", "tap Hidden/Btn_1", "tap Hidden/Btn_3", "type CodeRedemtion/Input motherland", "wait 1",
				"tap Canvas/Btn_Hacks", "wait 1", "type Hacks/Container/HacksItemView(Clone)/Txt_Quantity 1000000", "tap Hacks/Container/HacksItemView(Clone)/Btn_Set");
			Assert.Equal(1000000, Resource("Comrade").Value);

			// After 61 s of running, both the local gameModel key and the player's server data
			// exist, so the hard reset below has both to remove.
			Idle(61);
			var player = GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId;
			Assert.True(PlayerPrefs.HasKey("gameModel"));
			Assert.True(PlayFabServer.Update(player, p => p.UserData.ContainsKey("gameModel")));
			GameRun.Play("tap Hacks/Btn_HardReset", "wait 1", "tap QuestionModal(Clone)/Btn_Yes", "wait 1");
			// The reset quits the game, and by then both copies are gone.
			Assert.True(EngineLoop.HasQuit);
			Assert.False(PlayerPrefs.HasKey("gameModel"));
			Assert.False(PlayFabServer.Update(player, p => p.UserData.ContainsKey("gameModel")));
		}

		[Fact]
		public void AWipeWhoseRemoteResetFailsStillCompletes()
		{
			GameRun.Start(dataPath);
			// The game server no longer knows the logged-in player, so the remote reset fails.
			File.Delete(Path.Combine(dataPath, PlayFabServer.DataFileName));
			var wiped = false;
			// Wipe must call back even when the remote part fails; RunUntil waits for that
			// callback.
			GameRun.Resolve<AdComm.Service.Save.SaveService>().Wipe(() => wiped = true);
			GameRun.RunUntil(() => wiped);
		}

		[Fact]
		public void AMissingLocalizationTokenShowsMarkedAndADownloadedTableReplacesTheTexts()
		{
			var table = Path.Combine(dataPath, "downloaded-english");
			Directory.CreateDirectory(dataPath);
			// The served table is the shipped English table with one token line removed and one
			// plural changed, written as a file in the test's folder.
			File.WriteAllLines(table + ".txt", File.ReadAllLines(Path.Combine(EngineLoop.ResourcesPath, "Data/Localization/English.txt"))
				.Where(l => !l.StartsWith("unlock.UN001.name=")).Select(l => l == "resource.Farmer.plural=Farmers" ? "resource.Farmer.plural=Peasants" : l));
			// TitleData.json is served with its localization resource path swapped for the copy's
			// path.
			GameRun.ServeContent(dataPath, "TitleData.json", "\"resource\": \"Data/Localization/English\"", "\"resource\": \"" + table + "\"");
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Unlocks", "wait 1");

			var item = PlayerInput.Find("Unlocks(Clone)/Potato/Content").transform.GetChild(0).GetComponent<UnlockGalleryItemView>();
			// The missing token shows its key in brackets inside a colour tag, and the description
			// uses the replaced plural.
			Assert.Equal("<color=#FF00B9FF>[unlock.UN001.name]</color>", item.Txt_Name.text);
			Assert.Equal("Own 10 Peasants", item.Txt_Description.text);
		}

		[Fact]
		public void TheVolumeSlidersSetTheMixerAndAreSaved()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Settings", "wait 1", "slide Sld_MusicVolume 0", "slide Sld_MasterVolume 0.5", "wait 1");
			// Slider 0 gives the mixer's -80 dB floor. Slider 0.5 gives 20·log10(0.5²) =
			// 20·log10(0.25) ≈ -12.041 dB, compared to three decimals.
			Assert.Equal(-80f, MixerVolume("MusicVolume"));
			Assert.Equal(20 * Math.Log10(0.25), MixerVolume("MasterVolume"), 3);

			Restart();
			GameRun.Play("tap Menu/Btn_Settings", "wait 1");
			Assert.Equal(-80f, MixerVolume("MusicVolume"));
			// After the restart the master slider shows the saved 0.5, not the decibel value.
			Assert.Equal(0.5f, PlayerInput.Find("Sld_MasterVolume").GetComponent<Slider>().value);
		}

		static float MixerVolume(string channel)
		{
			float value;
			// GetFloat returns false when the mixer exposes no parameter of that name, which fails
			// the test.
			Assert.True(Shown<AudioController>().Mixer.GetFloat(channel, out value));
			return value;
		}

		[Fact]
		public void SessionsAndPurchasesAreCountedAndSaved()
		{
			GameRun.Start(dataPath);
			// The first start counts as session 1.
			Assert.Equal(1, Model.Stats["Game.Sessions.Total"].Value);
			// With the store set to pay, the starter bundle's purchase succeeds.
			AppStore.Pays = true;
			GameRun.Play("tap Menu/Btn_Store", "wait 1",
				"tap Bundles/Content/com.examplepublisher.mobile.adventurecommunist.google.bundle_starter/Btn_Purchase", "wait 2");
			Assert.Equal(1, Model.Stats["Store.Bundle.Purchased"].Value);
			// The purchase counts 499 as money spent and 200 as gold bought.
			Assert.Equal(499, Model.Stats["Store.RealMoney.Spent"].Value);
			Assert.Equal(200, Model.Stats["Store.Gold.Purchased"].Value);
			// The bundle's two rewards, gold and the Tractor, each have their modal.
			Assert.Equal(2, SceneManager.GetActiveScene().GetRootGameObjects().Count(g => g.name == "PurchaseModal(Clone)"));

			Restart();
			// The restart adds a session, and the purchase counters are kept.
			Assert.Equal(2, Model.Stats["Game.Sessions.Total"].Value);
			Assert.Equal(1, Model.Stats["Store.Bundle.Purchased"].Value);
			Assert.Equal(200, Model.Stats["Store.Gold.Purchased"].Value);
		}

		[Fact]
		public void ANavButtonOpensItsWindowInPlaceOfTheOpenOneOrItsModal()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Medals", "wait 1");
			Assert.NotNull(Shown<MedalGalleryPresenter>());
			// Opening research replaces the open medals window, and Reset inside research opens
			// its modal over it.
			GameRun.Play("tap Menu/Btn_Research", "wait 1");
			Assert.Null(Shown<MedalGalleryPresenter>());
			Assert.NotNull(Shown<ExperimentPresenter>());
			GameRun.Play("tap Research(Clone)/Btn_Reset", "wait 1");
			Assert.NotNull(Shown<ExperimentResetModal>());
		}
	}
}
