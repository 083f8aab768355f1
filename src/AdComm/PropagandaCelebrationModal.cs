/*
 * Celebration modal that plays a Success animation, shows a description and closes on Continue.
 */
using System;
using UnityEngine.UI;
using UniRx;
using TMPro;
using UnityEngine;
using AdComm;

namespace AdComm
{
    public class PropagandaCelebrationModal : ModalBase
    {
        public GameObject Go_Loading, Go_Success;
        public Button Btn_Continue;
        public TextMeshProUGUI Txt_Description;

        public void Start()
        {
            this.Inject();//needed for dependency injection
        }

        public override void Init(params object[] args)
        {
            base.Init(args);

            var descriptionText = string.Empty;
            // With two or more arguments, the second one's text is shown. Otherwise args[0] must
            // be a RewardModel; any other type leaves reward null and throws on Description.
            if (args.Length > 1)
                descriptionText = args[1].ToString();
            else
            {
                var reward = args[0] as RewardModel;
                descriptionText = reward.Description;
            }

            Setup(descriptionText);
        }

        void Setup(string descriptionText)
        {
            Animator.SetTrigger("Success");
            Txt_Description.text = descriptionText;

            // Continue is hooked up only half a second after setup, so earlier taps do nothing;
            // both subscriptions end with the GameObject.
            Observable.Timer(TimeSpan.FromSeconds(.5f))
                .Subscribe(_ =>
                {
                    Btn_Continue.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
                }).AddTo(gameObject);
        }
    }
}
