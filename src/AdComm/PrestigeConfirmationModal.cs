/*
 * Asks the player to confirm a prestige, or a travel back when the player's medals don't yet earn
 * a higher rank. Start() wires the gold-skip experiment and the close buttons. Once
 * PrestigeService reports its data as wired, OnDataWired() fills the rank, scientist, gold and
 * surge sections and wires the two prestige buttons. A paid skip first researches the experiment,
 * and its ResearchComplete signal starts Prestige(true). A plain prestige calls Prestige(false)
 * directly. Both paths spin a camera vortex until the service calls back, then close the modal.
 */
using Adic;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
  public class PrestigeConfirmationModal : ModalBase
  {
    public GameObject Go_TitlePrestige;
    public GameObject Go_TitleTravelBack;
    public GameObject Go_ButtonPrestige;
    public GameObject Go_ButtonTravelBack;

    // Rank
    public TextMeshProUGUI Txt_ResetReward;
    public Image Img_Rank;
    public TextMeshProUGUI Txt_Rank;
    public GameObject Go_CurrentRank;
    public GameObject Go_NewRank;

    // Payout body
    public TextMeshProUGUI Txt_Scientists;
    public GameObject Go_OnHandBonus;
    public GameObject Go_OnHand;
    public TextMeshProUGUI Txt_Gold;

    // Surge body
    public GameObject Go_Surge;
    public TextMeshProUGUI Txt_SurgeTitle;
    public TextMeshProUGUI Txt_SurgeDescription;

    public TextMeshProUGUI Txt_MedalsDescription;
    public TextMeshProUGUI Txt_ExperimentsDescription;

    public GameObject Go_RankUpArrow;
    public GameObject Go_ScienceUpArrow;

    public string ExperimentId;
    public Image Img_ExperimentIcon;
    public TextMeshProUGUI Txt_ExperimentPrice;

    public Button Btn_SkipButton;
    public Button Btn_PrestigeButton;
    public List<Button> Btn_Close;

    [Inject] private GameModel gameModel;
    [Inject] private PrestigeService prestigeService;
    [Inject] private ExperimentItemViewModel experimentItemViewModel;
    [Inject] private IconService iconService;
    [Inject] private MedalService medalService;

    private UnityStandardAssets.ImageEffects.Vortex vortex;
    private string defaultResetReward;
    private int highestRank;

    private void Start()
    {
      MonoInjectionExtension.Inject(this);

      // The label's original text is kept as the format string, so every PiggyBank change can
      // refill it.
      defaultResetReward = Txt_ResetReward.text;

      var experiment = gameModel.Experiments.FirstOrDefault(exp => exp.Id == ExperimentId);
      experimentItemViewModel.WireData(experiment);
      // Completing this research is what starts a gold-paid prestige; OnClickPrestige only starts
      // the research.
      experimentItemViewModel.ResearchComplete.Subscribe(_ => Prestige(true)).AddTo(this);
      Txt_ExperimentPrice.text = experiment.Cost.CurrencyString();
      Img_ExperimentIcon.sprite = iconService.SmallIcon(experiment.IconKey);

      Btn_Close.ForEach(x => x.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(CloseModal));

      this.prestigeService.DataWired.Where(w => w).TakeUntilDestroy(this).Subscribe(_ => OnDataWired());

      gameModel.PiggyBank.SubscribeToText(Txt_ResetReward, b => string.Format(defaultResetReward, b)).AddTo(this);
    }

    private void OnDataWired()
    {
      var ready = prestigeService.PrestigeReady.Value;
      var medals = medalService.ClaimedCount.Value;
      highestRank = prestigeService.GetHighestRankFromMedals(medals);
      // When prestige is ready the player moves to the highest rank the claimed medals allow.
      // Otherwise the current tier's rank is shown.
      var rank = ready ? highestRank : prestigeService.CurrentTier.Value.Rank;

      // The label's text is the format string and is replaced by the result.
      Txt_Rank.text = string.Format(Txt_Rank.text, rank);
      Txt_Rank.color = ready ? AdCommColors.GreenText : AdCommColors.RedText;
      // For rank 3 this loads "Sprites/Rank Icons/icon-rank-3".
      Img_Rank.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/Rank Icons/" + string.Format("icon-rank-{0}", rank));
      Go_RankUpArrow.SetActive(ready);
      Go_CurrentRank.SetActive(!ready);
      Go_NewRank.SetActive(ready);

      var onHand = gameModel.Resources[Resources.GetByCurrency("SC")].Value;
      var hasBonus = gameModel.PiggyBank.Value > 0;
      // Shows scientists on hand plus the reset reward, e.g. 40 on hand and 10 in PiggyBank show
      // "50", in green with the arrow because the bonus is above zero.
      Txt_Scientists.text = string.Format("{0}", onHand + gameModel.PiggyBank.Value);
      Txt_Scientists.color = hasBonus ? AdCommColors.GreenText : AdCommColors.BlueText;
      Go_ScienceUpArrow.SetActive(hasBonus);
      Go_OnHand.SetActive(!hasBonus);
      Go_OnHandBonus.SetActive(hasBonus);
      Txt_Gold.text = gameModel.Resources[Resources.GetByCurrency("GO")].Value.ToString();

      if (ready)
      {
        // The surge section describes the experiment tied to the tier being reached, using its
        // first reward value.
        var tierModel = prestigeService.GetTierModelByRank(highestRank);
        var experiment = gameModel.Experiments.FirstOrDefault(v => v.Id == tierModel.ExperimentId);
        Txt_SurgeTitle.text = experiment.Name;
        var surgeText = LocalizationService.Instance.TranslateToken("surge.experiment.description");
        Txt_SurgeDescription.text = string.Format(surgeText, experiment.Rewards[0].Value); // Assume one reward, aka a per time buff
      }
      else
      {
        Go_Surge.SetActive(false);
      }

      Txt_MedalsDescription.text = string.Format(Txt_MedalsDescription.text, medals);
      Txt_ExperimentsDescription.text = string.Format(Txt_ExperimentsDescription.text, prestigeService.GetActiveExperimentCount());

      Go_TitlePrestige.SetActive(ready);
      Go_TitleTravelBack.SetActive(!ready);

      Go_ButtonPrestige.SetActive(ready);
      Go_ButtonTravelBack.SetActive(!ready);

      Btn_PrestigeButton.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => OnClickPrestige(false));
      Btn_SkipButton.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => OnClickPrestige(true));
    }

    private void OnClickPrestige(bool withGold)
    {
      // The checks run in order. A gold skip the player can't afford leads to the gold store. With
      // no reset reward and prestige not ready, the player is sent to the science store. When
      // prestige is ready, it goes ahead even with an empty PiggyBank.
      if (withGold && experimentItemViewModel.Experiment.CanAfford.Value == false)
      {
        ShouldBuyGold();
      }
      else if (gameModel.PiggyBank.Value == 0 && prestigeService.PrestigeReady.Value == false)
      {
        ShouldBuyScience();
      }
      else
      {
        if (withGold)
        {
          // Prestige(true) follows from the ResearchComplete subscription made in Start.
          experimentItemViewModel.Research();
          return;
        }

        Prestige(withGold);
      }
    }

    private void ShouldBuyGold()
    {
      // Prompt ok to goto store
      var buyGold = LocalizationService.Instance.TranslateToken("Can't.Afford.Header");
      var prompt = LocalizationService.Instance.TranslateToken("Can't.Afford.Copy");
      navService.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal",
      new QuestionModal.AskModel
      {
        Header = buyGold,
        Question = prompt
      }).OnClick
      .Where(v => v == QuestionModal.ClickedButton.Yes)
      .Subscribe(_ =>
      {
        // The store's ready signal is subscribed before the window is created so that its first
        // emission is caught. The signal then opens the Gold panel and closes this modal.
        navService.WindowReady.Take(1).Subscribe(x =>
        {
          var presenter = x.GetComponent<ShopPresenter>();
          presenter.ShowPanel("Gold");
          CloseModal(UniRx.Unit.Default);
        }).AddTo(this);

        navService.CreateWindow(UnityEngine.Resources.Load<GameObject>("Prefabs/Store/Store"));
      });
    }

    private void ShouldBuyScience()
    {
      // Prompt ok to goto store if science is zero
      var buyScience = LocalizationService.Instance.TranslateToken("No.Reset.Bonus.Header");
      var prompt = LocalizationService.Instance.TranslateToken("No.Reset.Bonus.Copy");
      navService.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal",
       new QuestionModal.AskModel
       {
         Header = buyScience,
         Question = prompt
       }).OnClick
       .Where(v => v == QuestionModal.ClickedButton.Yes)
       .Subscribe(_ =>
       {
         // This follows the same order as the gold prompt, but opens the Science panel.
         navService.WindowReady.Take(1).Subscribe(x =>
         {
           var presenter = x.GetComponent<ShopPresenter>();
           presenter.ShowPanel("Science");
           CloseModal(UniRx.Unit.Default);
         }).AddTo(this);

         navService.CreateWindow(UnityEngine.Resources.Load<GameObject>("Prefabs/Store/Store"));
       }).AddTo(this);
    }

    private void Prestige(bool withGold)
    {
      // Disabling the button stops a second tap from starting another prestige while this one
      // runs.
      Btn_PrestigeButton.interactable = false;

      // The service calls OnPrestigeComplete when it finishes, passing the amount redeemed.
      prestigeService.OnConfirmPrestige(OnPrestigeComplete, highestRank, withGold);

      vortex = Camera.main.GetComponent<UnityStandardAssets.ImageEffects.Vortex>();
      // The vortex is enabled when the tween starts and spins the angle up to 1000 over one
      // second.
      DOTween.To(() => vortex.angle, x => vortex.angle = x, 1000, 1).OnStart(() =>
      {
        vortex.enabled = true;
      });
    }

    private void OnPrestigeComplete(double redeemed)
    {
      // After a one-second delay the angle winds back to 0 over one second. The vortex is then
      // turned off and the modal closes, with a celebration first if anything was redeemed.
      DOTween.To(() => vortex.angle, x => vortex.angle = x, 0, 1)
      .SetDelay(1)
      .OnComplete(() =>
      {
        if (redeemed > 0)
        {
          navService.CreateModal<ScienceCelebrationModal>("Prefabs/Modals/ScienceCelebrationModal")
            .Setup(Resources.GetByCurrency("SC"), redeemed, "redemption.lbl_redeemed");
        }
        vortex.enabled = false;
        CloseModal(UniRx.Unit.Default);
      });
    }
  }
}
