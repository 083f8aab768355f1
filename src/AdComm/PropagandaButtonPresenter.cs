/*
 * Shows the propaganda ad button, whose click opens the propaganda modal, and switches it to a
 * permanent mode once the configured experiment turns active. Until then, a view model bound to a
 * fixed ad drives the countdown, colour, boost text and animator state. Subscriptions for the
 * temporary mode live in adPermanenceDisposable and displayTimerDisposable, which the switch
 * clears; the permanent click handler is bound to the game object instead.
 */
using System;
using System.Linq;
using Adic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace AdComm
{
    public class PropagandaButtonPresenter : MonoBehaviour
    {
        public string PermanentExperimentId = "EX211";

        public Button Btn_WatchAd;
        public TextMeshProUGUI Txt_TimeRemaining;
        public TextMeshProUGUI Txt_Boost;
        public Image Img_TvActive;
        public Image Img_TvInactive;
        public Animator Animator;

        [Inject]
        private GameModel model;
        [Inject]
        protected NavigationService navService;
        [Inject]
        private PropagandaViewModel viewModel;

        private CompositeDisposable adPermanenceDisposable = new CompositeDisposable();
        private CompositeDisposable displayTimerDisposable = new CompositeDisposable();
        private string defualtBoostText;

        private void Start()
        {
            MonoInjectionExtension.Inject(this);

            // The label's authored text is kept as a format string with one placeholder for the
            // boost value.
            defualtBoostText = Txt_Boost.text;

            Btn_WatchAd.OnClickAsObservable().Subscribe(_ => OnWatchAdClicked(false)).AddTo(adPermanenceDisposable);
        
            Animator.SetBool("Inactive", true);

            var permanentExperiment = model.Experiments.FirstOrDefault(e => e.Id == PermanentExperimentId);

            // Without a matching experiment the view model is never set up, and the button keeps
            // opening the non-permanent modal.
            if (permanentExperiment != null)
            {
                if (!permanentExperiment.Active.Value)
                {
                    SetupViewModel();
                }

                // Fires at most once, on the first true value. Its handler clears
                // adPermanenceDisposable, which also drops this subscription and the non-permanent
                // click handler.
                permanentExperiment.Active
                    .Where(a => a)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        OnPermanentExperimetActive(permanentExperiment);
                        // Runs after the clear, so it is not undone by it.
                        viewModel.RemoveAdReward();
                    }).AddTo(adPermanenceDisposable);
            }
        }

        private void SetupViewModel()
        {
            var permanenceAd = model.Ads.First(a => a.Id == "AD008");

            viewModel.Init(permanenceAd, "Root UI", PermanentExperimentId);

            viewModel.DisplayTimer.Where(t => t != null)
                .Subscribe(timer =>
                {
                    // Each new timer replaces the previous one, so only one countdown updates the
                    // text.
                    displayTimerDisposable.Clear();
                    timer.Subscribe(x =>
                    {
                        Txt_TimeRemaining.text = TimeSpan.FromSeconds(x).ToCountdown();
                        // Seconds above zero mean the boost is running: green text, boost label
                        // shown and animator not inactive. At zero the text turns grey and the
                        // label hides.
                        var active = x > 0;
                        Txt_TimeRemaining.color = !active ? AdCommColors.GreyText : AdCommColors.GreenText;
                        Txt_Boost.enabled = active;
                        Animator.SetBool("Inactive", !active);
                    }).AddTo(displayTimerDisposable);
                }).AddTo(adPermanenceDisposable);

            viewModel.CurrentReward.Where(r => r != null).Subscribe(reward =>
            {
                // Looks up the experiment named by the reward and fills the format string with its
                // first reward value.
                Txt_Boost.text = string.Format(defualtBoostText,
                    model.Experiments.Find(e => e.Id == reward.RewardId).Rewards[0].Value);
            }).AddTo(adPermanenceDisposable);
        }

        private void OnPermanentExperimetActive(ExperimentModel experiment)
        {
            adPermanenceDisposable.Clear();
            displayTimerDisposable.Clear();

            Txt_Boost.enabled = true;
            Txt_Boost.text = string.Format(defualtBoostText, experiment.Rewards[0].Value);
            // Bound to the game object, so it outlives the clears above and ends only with the
            // object.
            Btn_WatchAd.OnClickAsObservable().Subscribe(__ => OnWatchAdClicked(true)).AddTo(gameObject);
            Animator.SetTrigger("Permanent");
        }

        private void OnWatchAdClicked(bool permanent)
        {
            var propAd = model.Ads.First(a => a.Id == "AD008");
            navService.CreateModal("Prefabs/Modals/PropagandaModal", propAd, permanent);
        }

        private void OnDestroy()
        {
            adPermanenceDisposable.Dispose();
            displayTimerDisposable.Dispose();
        }
    }
}
