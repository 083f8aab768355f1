/*
 * Drives the prestige window. On open it sets the FTUE prestige flag and keeps the reset reward
 * label in step with PiggyBank. The button opens the confirmation modal. Once PrestigeService data
 * is wired, it switches the button text and rank colour on PrestigeReady, and a PrestigeEvent
 * closes the window.
 */
using Adic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	public class PrestigeView : MonoBehaviour
	{
		public TextMeshProUGUI Txt_PrestigeButton;
		public TextMeshProUGUI Txt_ResetReward;
		public TextMeshProUGUI Txt_CurrentRank;
		public Button Btn_PrestigeButton;
		public Image Img_Sheet;

		[Inject] private NavigationService navService;
		[Inject] private PrestigeService service;
		[Inject] private GameModel gameModel;

		private Color greenText = AdCommColors.GreenText;
		private Color redText = AdCommColors.RedText;
		private string defaultResetReardText;

		private void Start()
		{
			MonoInjectionExtension.Inject(this);

			gameModel.Flags["FTUE_PrestigeOpened"] = GameModel.FLAG_ON;
			defaultResetReardText = Txt_ResetReward.text;

			this.service.DataWired.Where(w => w).TakeUntilDestroy(this).Subscribe(_ => OnDataWired());

			this.gameModel.PiggyBank.TakeUntilDestroy(this).Subscribe(reward => Txt_ResetReward.text = string.Format(defaultResetReardText, reward));

			Btn_PrestigeButton.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => navService.CreateModal("Prefabs/Modals/PrestigeConfirmModal"));

			// Any PrestigeEvent on the default broker closes this window.
			MessageBroker.Default.Receive<PrestigeEvent>().TakeUntilDestroy(this).Subscribe(_ => navService.CloseWindow());
		}

		private void OnDataWired()
		{
			this.service.PrestigeReady.TakeUntilDestroy(this).Subscribe(PresigeReady);

			Observable.CombineLatest(
				service.CurrentTier.AsObservable(),
				service.PrestigeReady.AsObservable()
			, (n, r) => new Tuple<PrestigeTierModel, bool>(n, r))
			.TakeUntilDestroy(this).Subscribe(tuple =>
			{
				// At rank 1 with prestige not ready, the sheet is shown and the button is
				// disabled. Any other combination hides the sheet and allows the button.
				var state = tuple.Item1.Rank == 1 && !tuple.Item2;
				Img_Sheet.enabled = state;
				Btn_PrestigeButton.interactable = !state;
			});
		}

		private void PresigeReady(bool ready)
		{
			Txt_PrestigeButton.text = LocalizationService.Instance.TranslateToken(ready == false ? "Travel Back" : "Prestige");
			Txt_CurrentRank.color = ready == false ? redText : greenText;
		}
	}
}
