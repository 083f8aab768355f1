/*
 * Rank-up celebration: Init takes the new rank number, loads its icon and translated message, and
 * lets the button close the modal after half a second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using Adic;
using AdComm;

namespace AdComm
{
    public class RankUpCelebrationModal : ModalBase
    {
        [Inject]
        private IconService iconService;

        public Image Img_Icon;
        public Button Btn_Click;
        public TextMeshProUGUI Txt_Message, Txt_CurrentRankValue;

        public override void Init(params object[] args)
        {
            base.Init(args);

            // args[0] must be a boxed int; any other type throws InvalidCastException.
            var currentRank = (int)args[0];
            // Rank 4, for example, loads "Sprites/Rank Icons/icon-rank-4" and translates token
            // "rank4".
            var iconSprite = UnityEngine.Resources.Load<Sprite>("Sprites/Rank Icons/" + string.Format("icon-rank-{0}", currentRank));

            Txt_Message.text = LocalizationService.Instance.TranslateToken(string.Format("rank{0}", currentRank));
            Txt_CurrentRankValue.text = currentRank.ToString();
            Img_Icon.sprite = iconSprite;

            Observable.Timer(TimeSpan.FromSeconds(.5f))
                .Subscribe(_ =>
                {
                    Btn_Click.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
                }).AddTo(gameObject);
        }

        public override void CloseModal(Unit a)
        {
            base.CloseModal(a);
            // Disabled once the outro starts, so further taps cannot close the modal again.
            Btn_Click.interactable = false;
        }
    }
}
