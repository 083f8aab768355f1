/*
 * Runs a modal where the player watches ads for rewards. Init takes an AdModel in args[0] and a
 * permanent flag in args[1]. In the permanent case the modal only shows a fixed state. Otherwise
 * it binds a countdown, the remaining views and the next reward to the texts and enables ad
 * watching. A watch shows a loading modal until the view model is ready. On completion it opens a
 * celebration modal with the first reward, or it asks whether to retry.
 */
using Adic;
using UniRx;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AdComm
{
	public class PropagandaModal : ModalBase
	{
		public List<Button> Btn_Close = new List<Button>();
		public TextMeshProUGUI Txt_Header;
		public TextMeshProUGUI Txt_TimeRemaining;
		public TextMeshProUGUI Txt_Copy;
		public TextMeshProUGUI Txt_Permanent;
		public TextMeshProUGUI Txt_ButtonCopy;
		public TextMeshProUGUI Txt_AdsRemaining;
		public Image Img_Active;
		public Button Btn_WatchAd;
		public AdWatchProgressView ProgressView;

		[Inject] private GameModel gameModel;
		[Inject] private PropagandaViewModel viewModel;

		private string defaultAdsText = string.Empty;
		private string defaultTimeText = string.Empty;
		private string defaultDescriptionText = string.Empty;
		/// <summary>
		/// Holds only the current timer's subscription, so a new timer replaces the old one instead
		/// of both writing the text.
		/// </summary>
		private CompositeDisposable displayTimerDisposable = new CompositeDisposable();
		private LoadingModal loadingModal;

		private const string FULL_ADS_REMAINING = "Full.Ads.Remaining";
		private const string SOME_ADS_REMAINING = "Some.Ads.Remaining";
		private const string NO_ADS_REMAINING = "No.Ads.Remaining";

		private void Start()
		{
			this.Inject();

			Btn_Close.ForEach(x => x.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject));
		}

		public override void Init(params object[] args)
		{
			base.Init(args);

			// args needs at least two entries, and args[1] must be a boxed bool, or this cast
			// throws.
			var isPermanent = (bool)args[1];
			if (isPermanent)
			{
				Txt_AdsRemaining.gameObject.SetActive(false);
				Txt_TimeRemaining.gameObject.SetActive(false);
				Txt_ButtonCopy.enabled = false;
				Txt_Copy.gameObject.SetActive(false);
				Txt_Permanent.gameObject.SetActive(true);
				Btn_WatchAd.interactable = false;
				Img_Active.enabled = true;
				ProgressView.SetPermenentValues();
			}
			else
			{
				defaultAdsText = Txt_AdsRemaining.text;
				defaultTimeText = Txt_TimeRemaining.text;
				defaultDescriptionText = Txt_Copy.text;

				var adModel = args[0] as AdModel;
				// Anything but an AdModel in args[0] leaves the modal unbound: no text updates,
				// and the watch button does nothing.
				if (adModel != null)
				{
					ProgressView.Init(adModel);

					viewModel.Init(adModel, "AdHoc", string.Empty);
					viewModel.DisplayTimer
						.Where(t => t != null)
						.Subscribe(timer =>
						{
							displayTimerDisposable.Clear();
							timer
							.Select(x => TimeSpan.FromSeconds(x))
							.Subscribe(x =>
							{
								Txt_TimeRemaining.text = string.Format(defaultTimeText, x.ToCountdown());
							})
							.AddTo(displayTimerDisposable);
						})
						.AddTo(gameObject);

					adModel.CurrentViews.Subscribe(x =>
					{
						var message = LocalizationService.Instance.TranslateToken(FULL_ADS_REMAINING);
						// With ViewLimit 5: 0 views shows the full message and 5 left, 3 views
						// shows the some message and 2 left, and 5 views shows the none message, 0
						// left and a disabled button. The countdown appears only once a view is
						// used.
						if (x >= adModel.ViewLimit)
						{
							message = LocalizationService.Instance.TranslateToken(NO_ADS_REMAINING);
						}
						else if (x > 0)
						{
							message = LocalizationService.Instance.TranslateToken(SOME_ADS_REMAINING);
						}

						Txt_TimeRemaining.gameObject.SetActive(x > 0);
						Btn_WatchAd.interactable = x < adModel.ViewLimit;

						Txt_ButtonCopy.text = message;
						Txt_AdsRemaining.text = string.Format(defaultAdsText, adModel.ViewLimit - x);
					}).AddTo(gameObject);

					viewModel.NextReward.Subscribe(reward =>
					{
						if (reward != null)
						{
							var experiment = gameModel.Experiments.Find((ExperimentModel e) => e.Id == reward.RewardId);
							// Lifetime is divided by 3600 to give hours, e.g. 7200 becomes 2. A reward
							// that is no experiment has no boost to describe: it shows its description.
							Txt_Copy.text = experiment == null ? reward.Description : string.Format(defaultDescriptionText, experiment.Rewards[0].Value, (float)experiment.Lifetime / 3600);
						}
						else
						{
							Txt_Copy.text = LocalizationService.Instance.TranslateToken("propaganda.maxboost.description");
						}
					}).AddTo(gameObject);

					Btn_WatchAd.OnClickAsObservable()
						.Subscribe(_ => OnWatchAdClicked()).AddTo(gameObject);
				}
			}
		}

		private void OnWatchAdClicked()
		{
			loadingModal = navService.CreateModal<LoadingModal>("Prefabs/Modals/LoadingModal");
			// A click waits, with the loading modal open, until IsReady is true. Take(1) keeps one
			// click to one ad.
			viewModel.IsReady.Where(x => x).Take(1).Subscribe(_ =>
			{
				viewModel.WatchAd(OnAdCompleteAd);
			}).AddTo(gameObject);
		}

		private void OnAdCompleteAd(bool success, RewardModel[] rewards)
		{
			// The loading modal for this attempt is closed in both outcomes.
			loadingModal.CloseModal(Unit.Default);
			if (success)
			{
				navService.CreateModal("Prefabs/Modals/PropagandaCelebrationModal", rewards[0]);
			}
			else
			{
				var questionModal = navService.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal", new QuestionModal.AskModel()
				{
					Header = LocalizationService.Instance.TranslateToken("Ad.Failed.Header"),
					Question = LocalizationService.Instance.TranslateToken("Ad.Failed.Copy")
				});

				// Only a Yes answer reaches OnUserAnswer, which opens a new loading modal and
				// watches again with this same callback.
				questionModal.OnClick.Where(v => v == QuestionModal.ClickedButton.Yes).Subscribe(OnUserAnswer);
			}
		}

		private void OnUserAnswer(QuestionModal.ClickedButton answer)
		{
			if (answer == QuestionModal.ClickedButton.No)
			{
				CloseModal(Unit.Default);
			}
			else
			{
				loadingModal = navService.CreateModal<LoadingModal>("Prefabs/Modals/LoadingModal");
				viewModel.WatchAd(OnAdCompleteAd);
			}
		}

		private void OnDestroy()
		{
			// Timer subscriptions are not tied to the gameObject, so they are disposed here.
			displayTimerDisposable.Dispose();
		}
	}
}
