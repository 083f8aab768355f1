/*
 * Science reward celebration with three Setup forms. One adds up RewardModel values and reset
 * bonuses across calls. One shows text supplied by the caller, and one shows a redeemed resource
 * under a translated title. Awake keeps the labels' initial text as format templates, so Setup
 * writes numbers into those templates. The close button is wired half a second after
 * OnModalRegistered.
 */
using System;
using UnityEngine.UI;
using UniRx;
using TMPro;
using UnityEngine;
using Adic;
using AdComm;

namespace AdComm
{
    public class ScienceCelebrationModal : ModalBase
    {
        [Inject]
        private IconService iconService;

        public Image Img_Icon;
        public TextMeshProUGUI Txt_Title, Txt_Reward, Txt_ResetBonus;
        public Button Btn_Click;
        public GameObject RewardGo; // used to hide the reward object if reset bonus is 0

        double rewardValue;
        double resetBonusValue;

        string defaultRewardText, defaultResetBonusText;

        public override void Awake()
        {
            base.Awake();

            this.Inject();
            rewardValue = 0;
            // Captured before any Setup overwrites the labels; numbers appear only if these texts
            // contain {0}.
            defaultRewardText = Txt_Reward.text;
            defaultResetBonusText = Txt_ResetBonus.text;
        }

        public override void OnModalRegistered()
        {
            base.OnModalRegistered();

            Observable.Timer(TimeSpan.FromSeconds(.5f))
                .Subscribe(_ =>
                {
                    Btn_Click.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
                }).AddTo(gameObject);
        }

        public void Setup(RewardModel reward, double resetBonus)
        {
            RewardGo.SetActive(true);

            // Totals grow with each call, so rewards of 400 and then 700 display 1100.
            rewardValue += reward.Value;
            resetBonusValue += resetBonus;

            // The icon follows this call's reward, not the total: 700 picks vc-science2, 1600
            // picks vc-science3, and exactly 500 picks vc-science1.
            var iconKey = (reward.Value > 1500) ? "vc-science3" : ((reward.Value > 500) ? "vc-science2" : "vc-science1"); //This is hardcoded because we don't know precisely what science will be the rewarded science from the PRC (depending on average science throughput).  We would require a vanity engine for science, which might actually be cool
            Img_Icon.sprite = iconService.LargeIcon(iconKey);
            Txt_Reward.text = string.Format(defaultRewardText, rewardValue);
            Txt_ResetBonus.text = string.Format(defaultResetBonusText, resetBonusValue);
        }

        public void Setup(string icon, string title, string displayString, double resetBonus = 0)
        {
            // The reward group is shown only for a positive reset bonus, and displayString is used
            // as given.
            RewardGo.SetActive(resetBonus > 0);

            Txt_Title.text = title;
            Txt_Reward.text = displayString;
            Img_Icon.sprite = iconService.LargeIcon(icon);
            Txt_ResetBonus.text = string.Format(defaultResetBonusText, resetBonus);
        }

        public void Setup(Resources.ResourceModel resource, double value, string title = "redemption.lbl_redeemed")
        {
            RewardGo.SetActive(false);
            Txt_Title.text = LocalizationService.Instance.TranslateToken(title);
            Img_Icon.sprite = iconService.LargeIcon(resource);
            Txt_Reward.text = string.Format(defaultRewardText, value);
        }

        public override void CloseModal(Unit a)
        {
            base.CloseModal(a);
            Btn_Click.interactable = false;
        }
    }
}
