/*
 * Modal shown after offline time that reports the time away and the earnings, and offers an ad for
 * a 20% bonus. Wire injects services, closes the modal if a tutorial starts, builds the bonus
 * reward and fills the text templates and portrait. It also points the comrade ad at the reward
 * and sets up the view model. Earn More closes the modal, shows a loading modal and watches the ad
 * once the view model is ready. The result either opens a celebration modal or asks to retry, and
 * retry runs the same flow again.
 */
using Adic;
using AdComm;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm {
public class WelcomeBackModal : ModalBase {

    //inspector
    public TextMeshProUGUI Txt_OfflineTime;
    public TextMeshProUGUI Txt_EarnedComrades;
    public TextMeshProUGUI Txt_BonusComrades;
    public Button Btn_Close;
    public Button Btn_EarnMore;
    public Image Img_Portrait;

    //private
    [Inject]
    private GameModel gameModel;
    [Inject]
    private PropagandaViewModel viewModel;
    [Inject]
    private PrestigeService prestigeService;

    private LoadingModal loadingModal;
    private RewardModel rewardModel;

    public void Wire(TimeSpan offlineTime, double offlineEarnings) {
        this.Inject();

        MessageBroker.Default.Receive<TutorialStartController.TutorialEvent>()
            .Subscribe(_ => CloseModal(Unit.Default))
            .AddTo(gameObject);

        // The bonus is 20% of earnings rounded up: 1234 gives 246.8, which becomes 247.
        rewardModel = new RewardModel { RewardId = "Comrade", Reward = RewardModel.RewardType.Resources, Value = Math.Ceiling(offlineEarnings * 0.2) };

        //fill text
        Txt_OfflineTime.text = string.Format(Txt_OfflineTime.text, (int)offlineTime.TotalHours, offlineTime.Minutes, offlineTime.Seconds);
        Txt_EarnedComrades.text = string.Format(Txt_EarnedComrades.text, NumberFormat.Convert(offlineEarnings));
        // The text shows the unrounded 20% figure, while the reward holds the rounded-up value.
        Txt_BonusComrades.text = string.Format(Txt_BonusComrades.text, NumberFormat.Convert(offlineEarnings * .2));
        // SpriteName is a format string whose {0} becomes "woman" or "man".
        Img_Portrait.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/Career Portraits/" + string.Format(prestigeService.CurrentTier.Value.SpriteName, gameModel.IsFemale.Value ? "woman" : "man"));

        //wire viewModel
        var ad = gameModel.Ads.First(a => a.AdType == AdModel.EAdType.Comrade);
        ad.Rewards = new[] { rewardModel };
        viewModel.Init(ad, "WelcomeBack", string.Empty);

        //wire buttons
        Btn_EarnMore.OnClickAsObservable().Subscribe(_ => WatchAd()).AddTo(gameObject);
        Btn_Close.OnClickAsObservable().Subscribe(CloseModal);
    }

    void WatchAd() {
        CloseModal(Unit.Default);
        loadingModal = navService.CreateModal<LoadingModal>("Prefabs/Modals/LoadingModal");
        // Take(1) means each call watches at most one ad, even if IsReady toggles later.
        viewModel.IsReady.Where(x => x).Take(1).Subscribe(_ => viewModel.WatchAd(OnAdCompleteAd)).AddTo(gameObject);
    }

    private void OnAdCompleteAd(bool success, RewardModel[] rewards) {
        loadingModal.CloseModal(Unit.Default);
        if (success) {
            // Only the first reward is shown in the celebration text.
            var reward = Resources.Get(rewards[0].RewardId).ToString(rewards[0].Value);
            var value = string.Format("{0} {1}", rewards[0].ValueString, reward);
            var text = LocalizationService.Instance.TranslateTokenFormat("propaganda.celebration.awarded", value);

            navService.CreateModal("Prefabs/Modals/PropagandaCelebrationModal", rewards[0], text);
        }
        else {
            var header = LocalizationService.Instance.TranslateToken("Ad.Failed.Header");
            var message = LocalizationService.Instance.TranslateToken("Ad.Failed.Retry");
            var dialog = navService.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal", new QuestionModal.AskModel { Header = header, Question = message });
            dialog.OnClick
                .Where(v => v == QuestionModal.ClickedButton.Yes)
                .Subscribe(_ => WatchAd());
        }
    }
}
}
