/*
 * Checks what the host's scenes provide for player jobs: SDK start-up and the player id on the
 * loading scene, the outcome modals of gold and real-money purchases, labels after the language is
 * set again, and the promo and Kongregate buttons. Tests drive the Game scene through GameRun tap
 * lines. BuyIn builds those lines from the live store views, and Shown finds the one active modal
 * of a type.
 */
using System;
using System.IO;
using System.Linq;
using Platforms;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The components the host's scenes hold for the player's jobs, through the Game scene as the host builds it.</summary>
	public class SceneContentTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-scene-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		/// <summary>The tap line for the buy button of the store's first item in that panel.</summary>
		static string BuyIn(string panel)
		{
			// The item's grandparent must carry the panel's name, matching the panel/Content/item
			// path the tap line is built from; First throws when the panel has no item.
			var item = UnityEngine.Object.FindObjectsOfType<StoreBundleView>().First(v => v.transform.parent.parent.name == panel);
			return "tap " + panel + "/Content/" + item.name + "/Btn_Purchase";
		}

		static T Shown<T>() where T : ModalBase
		{
			// Only active modals count: SingleOrDefault gives null when none is active and throws
			// when two are, so a duplicate modal fails the test.
			return UnityEngine.Object.FindObjectsOfType<T>().SingleOrDefault(m => m.gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheLoadingSceneStartsTheSdksAndShowsThePlayerIdOnlyOnceTheLoginHasFilledItIn()
		{
			// Read before the launch, so only this launch's activation is counted.
			var activations = Facebook.Unity.FB.Activations;
			GameRun.Launch(dataPath);
			GameRun.RunUntil(() => UnityEngine.Object.FindObjectOfType<SceneRootLoading>() != null);
			var loading = UnityEngine.Object.FindObjectOfType<SceneRootLoading>();
			// The id stays hidden until the login fills it in, and then it shows the logged-in
			// PlayFab id.
			Assert.False(loading.Go_PlayFabId.activeInHierarchy);
			Assert.Equal(activations + 1, Facebook.Unity.FB.Activations);
			Assert.Equal(UnityEngine.Object.FindObjectOfType<OneSignalController>().AppId, OneSignal.AppId);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<HockeyAppAndroid>());

			GameRun.RunUntil(() => loading.Go_PlayFabId.activeInHierarchy);
			Assert.Equal(GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId, loading.Txt_PlayFabId.text);
		}

		[Fact]
		public void AStorePurchaseShowsItsOutcomeModal()
		{
			GameRun.Start(dataPath);
			var gold = Resources.GetByCurrency("GO");
			// Gold is set to 100 on the server and in the model, so the gold purchase finds the
			// same balance on each side.
			PlayFabServer.Update(GameRun.Resolve<PlatformAccount>().LastLoginResult.PlayFabId, p => p.VirtualCurrency["GO"] = 100);
			GameRun.Resolve<GameModel>().Resources[gold].Value = 100;

			// The science pack, bought with gold, celebrates the science and half of it, rounded up, goes to the piggy bank.
			GameRun.Play("tap Menu/Btn_Store", "wait 1");
			GameRun.Play(BuyIn("Science"), "wait 1");
			var science = Shown<ScienceCelebrationModal>();
			Assert.NotNull(science);
			Assert.Equal(LocalizationService.Instance.TranslateToken("science.purchased"), science.Txt_Title.text);
			Assert.Null(Shown<LoadingModal>());
			// 13 reaches the piggy bank, and the modal's reset bonus line shows the same number.
			Assert.Equal(13, GameRun.Resolve<GameModel>().PiggyBank.Value);
			Assert.True(science.RewardGo.activeSelf);
			Assert.Equal("+13 next rank", science.Txt_ResetBonus.text);

			// A real-money purchase fails unpaid, with its popup.
			GameRun.Play("tap ScienceCelebrationModal(Clone)/Btn_Click", "wait 1", BuyIn("Gold"), "wait 1");
			var popup = Shown<PopupModal>();
			Assert.NotNull(popup);
			Assert.Equal(LocalizationService.Instance.TranslateToken("purchase.failedcontent.panel.img_background.txt_header"), popup.Txt_Header.text);
			// With the app store not paying, the popup's message is the failure reason
			// PaymentDeclined, and the loading modal is closed.
			Assert.Equal("PaymentDeclined", popup.Txt_Message.text);
			Assert.Null(Shown<LoadingModal>());
		}

		[Fact]
		public void LabelsReadAgainWhenTheLanguageIsSetAgainKeepFollowingTheGame()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			model.Resources[Resources.Get("Potato")].Value = 1e6;
			model.Resources[Resources.Get("Comrade")].Value = 1e6;

			// As the localization download does while the game runs on a fresh install.
			LocalizationService.Instance.SetLanguage(LocalizationService.Instance.CurrentLanguage);
			model.Resources[Resources.GetByCurrency("SC")].Value = 42;
			// Science changes after the language is set again and BuyModifier is tapped twice, so
			// the labels must still follow the model.
			GameRun.Play("tap RootUI/BuyModifier", "wait 1", "tap RootUI/BuyModifier", "wait 1");

			Assert.Equal("42", Host.PlayerInput.Find("Go_Science/Txt_Scientists").GetComponent<TMPro.TMP_Text>().text);
			var buy = Host.PlayerInput.Find("PrimaryGenerator/Go_Unlocked/Btn_Buy/Txt_BuyQty").GetComponent<TMPro.TMP_Text>().text;
			Assert.StartsWith("Buy ", buy);
			// After two taps of the modifier, the buy label must no longer read Buy 1.
			Assert.NotEqual("Buy 1", buy);
		}

		[Fact]
		public void TheSoonestPromoAndTheKongregateButtonsOpenTheirModals()
		{
			GameRun.Start(dataPath);
			var store = GameRun.Resolve<StoreItemService>();
			// Promos arrive after the start, so this waits until at least one limited-time item
			// exists.
			GameRun.RunUntil(() => store.LimitedTimeItems.Count > 0);

			GameRun.Play("tap Canvas/Btn_StorePromo", "wait 1");
			var bundle = Shown<BundleModal>();
			Assert.NotNull(bundle);
			// The promo button must show the item with the least time remaining.
			Assert.Equal(store.LimitedTimeItems.OrderBy(i => i.TimeRemaining.Value).First().CatalogItem.DisplayName, bundle.StoreBundleView.Txt_BundleName.text);

			// A guest is offered the sign-in; the tap is reported as a navigation action.
			var events = ((Kongregate.Analytics)KongregateAPI.GetAPI().Analytics).Events;
			// Counted before the tap, so only this tap's nav_actions event is checked.
			var navigations = events.Count(e => e == "nav_actions");
			GameRun.Play("tap RMBundleModal(Clone)/Btn_Close", "wait 1", "tap Menu/Btn_Kongregate", "wait 1");
			Assert.NotNull(Shown<KongregateModal>());
			Assert.Equal(navigations + 1, events.Count(e => e == "nav_actions"));
		}
	}
}
