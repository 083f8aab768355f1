/*
 * Plays whole game sessions in per-test temporary folders and checks popups, the medal gallery,
 * toast and purchase modals, the store promo button, propaganda and number badges. Model and
 * Resource resolve the current run's model on each call. Shown returns the one active component of
 * a type and throws if two are active, so it also checks that a modal was not opened twice.
 */
using System;
using System.IO;
using System.Linq;
using AdComm.Host;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The views' jobs that a fault stopped: popups, medal gallery, toasts, store and propaganda, through the game as the host runs it.</summary>
	public class ModalMendsTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-modals-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		static GameModel Model { get { return GameRun.Resolve<GameModel>(); } }
		static ReactiveProperty<double> Resource(string id) { return Model.Resources[Resources.Get(id)]; }
		/// <summary>
		/// Reads through TMP_Text, which covers both UI and world-space TextMeshPro text.
		/// </summary>
		static string Text(string path) { return PlayerInput.Find(path).GetComponent<TMPro.TMP_Text>().text; }

		static T Shown<T>() where T : Component
		{
			return UnityEngine.Object.FindObjectsOfType<T>().SingleOrDefault(m => m.gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheExperimentsHelpPopupClosesWithItsCloseButton()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Store", "wait 1", "tap Store(Clone)/Tabs/Tgl_Boost", "wait 1", "tap Boost/Btn_Help", "wait 1");
			Assert.Equal("Experiments", Shown<PopupModal>().Txt_Header.text);
			GameRun.Play("tap PopupModal(Clone)/Btn_Close", "wait 1");
			Assert.Null(Shown<PopupModal>());
		}

		[Fact]
		public void TheMedalGalleryCountsOnlyTheShownGroupsUnlocksAndClaims()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Medals", "wait 1");
			// The gallery opens on the Potato tab, whose claim-all button the test watches.
			var claimAll = Shown<ResourceGroupMedalPresenter>().Btn_ClaimAll;
			// The Land medal unlocks while the Potato tab is shown: nothing there can be claimed.
			Resource("Land").Value = 100;
			GameRun.Play("wait 1");
			Assert.False(claimAll.interactable);
			// A Potato medal unlocks, and the Land one is claimed: the Potato one still can be.
			Resource("Potato").Value = 100;
			GameRun.Play("wait 1");
			Assert.True(claimAll.interactable);
			// ME003 is the Land medal; claiming it leaves the unclaimed Potato medal, so the
			// button stays on.
			GameRun.Resolve<MedalService>().ClaimMedal(Model.Medals.First(m => m.Id == "ME003"));
			GameRun.Play("wait 1");
			Assert.True(claimAll.interactable);
		}

		[Fact]
		public void AToastModalOpenedAgainForAnotherToastListsAndClaimsOnlyThatToastsItems()
		{
			GameRun.Start(dataPath);
			Resource("Potato").Value = 100;
			GameRun.Play("wait 1");
			Resource("Farmer").Value = 10;
			// Tapping a toast twice opens the modal and then opens it again for the next toast.
			GameRun.Play("wait 1", "tap Toasts/ToastView(Clone)/Btn_OnClick", "wait 1", "tap Toasts/ToastView(Clone)/Btn_OnClick", "wait 1");
			var modal = Shown<ToastCtaModal>();
			Assert.Equal(1, modal.ItemContent.childCount);
			// One item row gives the modal's layout a minimum height of 220.
			Assert.Equal(220f, modal.LayoutElement.minHeight);

			// The first toast's medals: another unlock is not listed here and the claim leaves them.
			Resource("Land").Value = 100;
			GameRun.Play("wait 1");
			Assert.Equal(1, modal.ItemContent.childCount);
			GameRun.Play("tap ToastCtaModal(Clone)/Btn_OnClick", "wait 1");
			// Only ME002, the toast's medal, is claimed, and every other medal stays Unlocked.
			Assert.All(Model.Medals.Where(m => m.Id != "ME002"), m => Assert.Equal(AwardState.Unlocked, m.State));
		}

		[Fact]
		public void APurchaseOutcomeThatNoPurchaseStartPrecededShowsItsModal()
		{
			GameRun.Start(dataPath);
			var store = GameRun.Resolve<StoreItemService>();
			// As a purchase restored at start reports: no purchase start, so no loading modal.
			store.PurchaseProcessFailed.OnNext(Unit.Default);
			GameRun.Play("wait 1");
			Assert.Equal(LocalizationService.Instance.TranslateToken("general.failure"), Shown<PopupModal>().Txt_Message.text);
			GameRun.Play("tap PopupModal(Clone)/Btn_Close", "wait 1");
			store.PurchaseProcessSucceeded.OnNext(new PurchaseSuccessfulData { Item = GameRun.Resolve<DataService>().Store.First(i => i.ItemId.EndsWith(".gold_small")) });
			GameRun.Play("wait 1");
			// A success pushed the same way shows the purchase modal for the gold item.
			Assert.NotNull(Shown<PurchaseModal>());
		}

		[Fact]
		public void ThePromoButtonCountsDownOnlyThePromoThatEndsSoonest()
		{
			// The gold pile becomes an hour's promo once a medal is claimed, after the day's starter bundle.
			GameRun.ServeData(dataPath, "\"Value\": 50 } ], \"PromoData\": null, \"CustomData\": \"\", \"Tags\": [], \"Triggers\": []",
				"\"Value\": 50 } ], \"PromoData\": { \"StartDate\": \"2018-01-01T00:00:00Z\", \"EndDate\": \"2100-01-01T00:00:00Z\", \"Duration\": 1 }, \"CustomData\": \"\", \"Tags\": [], "
				+ "\"Triggers\": [ { \"Type\": \"MedalCount\", \"Operator\": \">=\", \"Value\": \"1\" } ]");
			GameRun.Start(dataPath);
			GameRun.Play("wait 1");
			Assert.StartsWith("23:59:", Text("Canvas/Btn_StorePromo/Txt_TimeRemaining"));
			Resource("Potato").Value = 100;
			GameRun.Play("wait 1", "tap MedalClaim/Btn_ClaimAll", "wait 1");
			// Twelve steps of 0.1 second: the button must keep showing the hour promo, which ends
			// before the day-long starter bundle.
			for (var frame = 0; frame < 12; frame++)
			{
				GameRun.Play("wait 0.1");
				Assert.StartsWith("00:59:", Text("Canvas/Btn_StorePromo/Txt_TimeRemaining"));
			}
		}

		[Fact]
		public void APropagandaRewardThatIsNoExperimentIsDescribedInTheModal()
		{
			GameRun.ServeData(dataPath, "\"Rewards\": [ { \"Reward\": \"Experiment\", \"RewardId\": \"EX210\", \"Value\": 1 }, {",
				"\"Rewards\": [ { \"Reward\": \"Resources\", \"RewardId\": \"Comrade\", \"Value\": 10 }, {");
			GameRun.Start(dataPath);
			GameRun.Play("wait 1", "tap Btn_Propaganda", "wait 1");
			Assert.Equal(Resources.Get("Comrade").RewardDescription, Shown<PropagandaModal>().Txt_Copy.text);
		}

		[Fact]
		public void ABadgeWithoutATextShowsItsImageWhenItsCountRises()
		{
			GameRun.Start(dataPath);
			var go = new GameObject("Badge");
			// Kept inactive while its image and hide flag are set, so the view starts with both.
			go.SetActive(false);
			var badge = go.AddComponent<NumberBadgeView>();
			badge.Img_Badge = go.AddComponent<Image>();
			badge.HideWhenZero = new BoolReactiveProperty(true);
			go.SetActive(true);
			GameRun.Play("wait 1");
			// With a count of 0 and HideWhenZero on, the image is off.
			Assert.False(badge.Img_Badge.enabled);
			badge.Value.Value = 3;
			// Raising the count shows the image at once, with no frame in between.
			Assert.True(badge.Img_Badge.enabled);
		}
	}
}
