/*
 * Drives one manual generator button. Holding the left button repeatedly asks the view model to
 * run the current generator, and also to run all generators while run-all is active, until
 * release, pointer exit or a focus change. When the view model switches generator, the reward
 * text, upgrade progress bar, icons and experiment badge are rebound after the old bindings are
 * cleared. Completed runs and autoclicker events spawn pooled floating text that drifts up and
 * fades, and each pointer release plays a reusable burst animation and the generator group's
 * sound.
 */
using System;
using Adic;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// This component controls the full layout of the manual generator component
    /// </summary>
    public class ManualGeneratorView : MonoBehaviour
    {
        // User actions go into the viewmodel
        [Inject]
        public ManualGeneratorViewModel ViewModel;
        [Inject]
        private IconService iconService;

        [Inject]
        private AudioController audioController;

        [Inject]
        private GameModel model;

        public Button Btn_Activate;
        public Image Icn_Activate;
        public Image[] Icn_Resource;
        public TextMeshProUGUI Txt_RewardAmount;
        public Image Img_UpgradeProgress;
        public Image Img_BurstEffect;
        public GameObject YieldParticle;
        public RectTransform Trn_ParticleTarget;

        public float RepeatInterval;
        public float RunAllRepeatInterval;

        public ExperimentActiveBadgeView ExperimentBadge;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Transparent white, the colour the burst image and floating text fade toward.
        /// </summary>
        private Color clear = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// Pool of floating yield labels; each label returns to it when its sideways drift tween
        /// completes.
        /// </summary>
        private PrefabObjectPool<TextMeshProUGUI> yieldParticlePool;

        /// <summary>
        /// Built once in Start with auto-kill off, so every press replays the same tween.
        /// </summary>
        private Sequence burstSequence;


        private void Start()
        {
            this.Inject();

            yieldParticlePool = new PrefabObjectPool<TextMeshProUGUI>(
                YieldParticle, null, null, OnYieldParticleInstantiated);

            burstSequence = DOTween.Sequence();
            // Scales the burst to 2.5x over 0.25s while its colour goes to opaque white in the
            // first 0.125s and back to transparent in the second, then restores scale 1 on
            // completion. Rewind leaves it at its starting state until the first press.
            burstSequence
                .Append(Img_BurstEffect.rectTransform.DOScale(Vector3.one * 2.5f, 0.25f))
                .Insert(0f, Img_BurstEffect.DOColor(Color.white, 0.125f))
                .Insert(0.125f, Img_BurstEffect.DOColor(clear, 0.125f))
                .SetAutoKill(false)
                .OnComplete(() => 
                {
                    Img_BurstEffect.rectTransform.localScale = Vector3.one;
                })
                .Rewind();

            ViewModel.Wire();

            ViewModel.CurrentGenerator.Subscribe(OnCurrentLabourChanged);

            ViewModel.OnGeneratorCompleted.Subscribe(evt =>
            {
                CreateGeneratorParticle(evt.TotalYield.CurrencyString(), evt.IsBonus);
            });


            // Stop signal for a hold: Amb mirrors whichever source emits first, so a hold ends on
            // pointer up, pointer exit or any application focus change. Each hold subscribes its
            // own copy through TakeUntil.
            var mouseUp = 
                Observable.Amb(
                    Observable.Amb(
                        Btn_Activate.OnPointerUpAsObservable().AsUnitObservable(),
                        Btn_Activate.OnPointerExitAsObservable().AsUnitObservable()),
                    Observable.EveryApplicationFocus().AsUnitObservable());

            Btn_Activate.OnPointerDownAsObservable()
                .Where(input => input.button == PointerEventData.InputButton.Left)
                .Subscribe(_ => {
                    // StartWith(0) fires one activation at press time, so with RepeatInterval 0.2
                    // a one-second hold gives the immediate call plus about five ticks.
                    Observable.Interval(TimeSpan.FromSeconds(RepeatInterval))
                        .StartWith(0L)
                        .TakeUntil(mouseUp)
                        .Subscribe(__ =>
                        {
                            ViewModel.OnManualLabourActivated();
                        });

                    // RunAllActive is checked on every tick, so toggling it during a hold takes
                    // effect on the next tick.
                    Observable.Interval(TimeSpan.FromSeconds(RunAllRepeatInterval))
                        .StartWith(0L)
                        .Where(__ => ViewModel.RunAllActive.Value)
                        .TakeUntil(mouseUp)
                        .Subscribe(___ =>
                        {
                            ViewModel.OnRunAllLabourActivated();
                        });
                });

            // Not filtered by button, so any pointer release plays the burst and sound.
            Btn_Activate.OnPointerUpAsObservable()
                .Subscribe(_ => 
                {
                    PlayAnimationAndSfx();
                });

            MessageBroker.Default.Receive<ExperimentRunnerService.AutoclickerCompleteEvent>()
                .Subscribe(evt =>
                {
                    // The event carries only a count, so the total shown is the current
                    // generator's yield times that count: yield 10 and Qty 3 shows "+30".
                    var generatorModel = model.GeneratorMap[ViewModel.CurrentGenerator.Value.ResourceType];
                    var yield = generatorModel.YieldAmount.Value * evt.Qty;

                    CreateGeneratorParticle(yield.CurrencyString(), false);

                    // The trigger is only set from the "Normal" state, so an autoclick does not
                    // replace another animation already playing.
                    if (Btn_Activate.animator.GetCurrentAnimatorStateInfo(0).IsName("Normal"))
                    {
                        Btn_Activate.animator.SetTrigger("AutoClicked");
                    }
                })
                .AddTo(this.gameObject);
        }

        private void OnDestroy()
        {
            ViewModel.Dispose();
            disposables.Dispose();
            // Auto-kill is off, so the burst tween has to be killed here.
            burstSequence.Kill();
        }

        private void PlayAnimationAndSfx()
        {
            PlayAnimation();
            PlaySfx();
        }

        private void PlayAnimation()
        {
            // Rewinding first restarts the burst from scale 1 and transparent, even if a previous
            // press is still animating.
            burstSequence.Rewind(false);
            burstSequence.PlayForward();
        }

        private void PlaySfx()
        {
            audioController.PlayResourceGroupSound(ViewModel.CurrentGenerator.Value.ResourceType.Group);
        }

        private void OnCurrentLabourChanged(GeneratorModel generator)
        {
            // Drops the previous generator's text, progress and upgrade subscriptions so only the
            // new generator drives the view.
            disposables.Clear();

            generator.YieldAmount.SubscribeToText(Txt_RewardAmount, FormatExtensions.CurrencyString)
                .AddTo(disposables);

            // Ratio of this generator's completed-total stat to its total upgrade cost; 50
            // completions against a cost of 100 gives 0.5.
            var progress = Observable.CombineLatest(
                    model.Stats[string.Format("Generator.{0}.Complete.Total", generator.Id)],
                    generator.TotalUpgradeCost,
                    (completedTotal, upgradeCost) => completedTotal / upgradeCost);

            // Fires once when the ratio reaches 1; DistinctUntilChanged suppresses repeats, so it
            // fires again only after the ratio drops below 1 and crosses back.
            progress
                .Select(v => v >= 1)
                .DistinctUntilChanged()
                .Where(v => v)
                .Subscribe(_ =>
                {
                    ViewModel.OnUpgradePurchased(string.Format("Generator.{0}.Complete.Total", generator.Id));

                    var upgradeText = string.Format("<color=green>x{0}</color>", generator.UpgradeMultiplier);
                    // Shows the multiplier in green at size 60, rising 30 units over one second.
                    CreateTextParticle(upgradeText, 60, 30.0f, 1f);
                })
                .AddTo(disposables);

            // Clamped to 1 so the bar stays full past the threshold.
            progress
                .Select(v => (float)Math.Min(v, 1))
                .DistinctUntilChanged()
                .Subscribe(v => Img_UpgradeProgress.fillAmount = v)
                .AddTo(disposables);

            var smallIcon = iconService.SmallIcon(generator.ResourceType.Id);
            for (int i = 0; i < Icn_Resource.Length; i++)
            {
                Icn_Resource[i].sprite = smallIcon;
            }

            Icn_Activate.sprite = iconService.LargeIcon(generator.ResourceType.Id);

            ExperimentBadge.InitView(generator.ResourceType);
        }

        /// <summary>
        /// Bonus yields show the amount in yellow at size 40; normal ones show "+amount" at size
        /// 30. Both rise 20 units.
        /// </summary>
        private void CreateGeneratorParticle(string yieldAmount, bool isBonus) 
        {
            var yieldStr = string.Format("+{0}", yieldAmount);
            var fontSize = 30;
            var endPos = 20f;
            if (isBonus)
            {
                yieldStr = string.Format("+<color=yellow>{0}</color>", yieldAmount);
                fontSize = 40;
                endPos = 20f;
            }

            CreateTextParticle(yieldStr, fontSize, endPos);
        } 

        /// <summary>
        /// Starts the label at the target's anchored position, then moves it in world space
        /// relative to there: up by endPosY with an overshooting ease and sideways by a random
        /// whole number from -5 to 4.
        /// </summary>
        private void CreateTextParticle(string text, int fontSize, float endPosY, float duration = 0.5f)
        {
            var particle = yieldParticlePool.Get();
            particle.text = text;
            particle.fontSize = fontSize;
            particle.color = AdCommColors.GreenText;

            var particleRectTransform = particle.GetComponent<RectTransform>();
            particleRectTransform.anchoredPosition = Trn_ParticleTarget.anchoredPosition;

            particleRectTransform.DOMoveY(endPosY, duration).SetRelative().SetEase(Ease.OutBack);
            particleRectTransform.DOMoveX(UnityEngine.Random.Range(-5, 5), duration).SetRelative().SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    yieldParticlePool.Release(particle);
                });

            // The fade always lasts one second, whatever duration is passed.
            DOTween.To(() => AdCommColors.GreenText, x => particle.color = x, clear, 1.0f).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Runs only for newly created pool labels: parents them under this view at unit scale,
        /// puts them last so they draw over siblings, and copies the target's anchors, pivot,
        /// position and width while keeping their own height.
        /// </summary>
        private void OnYieldParticleInstantiated(TextMeshProUGUI particle)
        {
            particle.transform.SetParent(transform, true);
            particle.transform.SetAsLastSibling();
            particle.transform.localScale = Vector3.one;

            var particleRectTransform = particle.GetComponent<RectTransform>();
            particleRectTransform.anchorMin = Trn_ParticleTarget.anchorMin;
            particleRectTransform.anchorMax = Trn_ParticleTarget.anchorMax;
            particleRectTransform.pivot = Trn_ParticleTarget.pivot;
            particleRectTransform.anchoredPosition = Trn_ParticleTarget.anchoredPosition;
            particleRectTransform.sizeDelta = new Vector2(Trn_ParticleTarget.sizeDelta.x, particleRectTransform.sizeDelta.y);
        }
    }
}
