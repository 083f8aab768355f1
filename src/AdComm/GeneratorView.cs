/*
 * Binds one generator's reactive model to its row of UI: icons, owned count, buy quantity,
 * progress bar, lock panels and tutorial targets. Awake injects dependencies and listens to the
 * view model's DataWired stream; a non-null generator runs OnDataWired, which clears both
 * subscription groups and subscribes afresh, while null clears them and disables the view model.
 * completionTimeDisposables holds only the countdown text and progress fill, so those can be
 * dropped on their own when a cycle becomes too short to show, while disposables holds everything
 * else. A prestige event rewires the same generator.
 */
using AdComm;
using AdComm.Extension.Fungus;
using Adic;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AdComm
{
    public class GeneratorView : MonoBehaviour
    {
        #region Inspector Fields
        public GameObject Go_Locked;
        public GameObject Go_Unlocked;
        public GameObject Go_Reward;

        public RectTransform Trn_ParticleTarget;

        public Image Icn_Resource;
        public Image Icn_ResourceSmall;
        public Image Icn_GeneratedResource;

        public TextMeshProUGUI Txt_RewardAmount;
        public LayoutElement TextLayoutElement;

        public HHSlicedFilledImage Img_Progress;
        public HHSlicedFilledImage Img_UnlockProgress;

        public RawImage Img_BarberPole;

        public TextMeshProUGUI Txt_TimeRemaining;
        public TextMeshProUGUI Txt_UnlockRequirements;
        public TextMeshProUGUI Txt_Owned;

        public Sprite ProgressMaskSprite;
        public Sprite BarberPoleMaskSprite;

        public HHButton Btn_Buy;
        public TextMeshProUGUI Txt_BuyQty;
        public float BuyRepeatInterval;
        public HHButton Btn_PriceTag;
        public Image Img_NewBadge;

        public ExperimentActiveBadgeView ExperimentBadge;

        public HHButtonTheme NormalTheme;
        public HHButtonTheme DisabledTheme;
        public HHButtonTheme NormalPriceTheme;
        public HHButtonTheme DisabledPriceTheme;
        #endregion

        [Inject] public GeneratorViewModel ViewModel;
        [Inject] private IconService IconService;
        [Inject] private ResourceParticlePresenter ParticlePresenter;
        #region Fields
        private GeneratorModel generator;
        private CompositeDisposable disposables = new CompositeDisposable();
        private CompositeDisposable completionTimeDisposables = new CompositeDisposable();

        private string localizedBuyButtonText;
        private RectTransform rectTransform;
        #endregion

        #region Spin
        private void Awake()
        {
            this.Inject();

            // The design-time text of Txt_BuyQty is kept as a format pattern; BuyButtonText fills
            // {0} with the quantity and {1} with the resource name.
            localizedBuyButtonText = this.Txt_BuyQty.text;

            this.ViewModel.DataWired.Subscribe(gen =>
            {
                if (gen == null)
                {
                    this.OnDataUnwired();
                }
                else
                {
                    this.OnDataWired(gen);
                }
            });

            // AddTo ties this subscription to the GameObject's lifetime, so it is not cleared on
            // rewiring like the groups below.
            LocalizationService.Instance.LocalizationChangedSecond.Subscribe(this.OnLanguageChanged).AddTo(this.gameObject);

            this.rectTransform = this.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Dispose, unlike the Clear used in OnDataUnwired and OnDataWired, ends both groups for
        /// good; this runs only when the view itself is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            this.ViewModel.Dispose();
            this.disposables.Dispose();
            this.completionTimeDisposables.Dispose();
        }

        private void OnDataUnwired()
        {
            this.disposables.Clear();
            this.completionTimeDisposables.Clear();

            if (this.ViewModel != null)
            {
                this.ViewModel.OnDisable();
            }
        }
        #endregion

        private void OnDataWired(GeneratorModel generator)
        {
            this.generator = generator;

            // The barber pole is shown only by the fast-cycle check further down, so each wiring
            // starts with it hidden.
            this.Img_BarberPole.gameObject.SetActive(false);

            // Clearing first drops handlers from an earlier generator or an earlier prestige
            // rewire, so no handler is attached twice.
            this.disposables.Clear();
            this.completionTimeDisposables.Clear();

            this.Icn_GeneratedResource.sprite = this.IconService.SmallIcon(generator.Generate.Resource);

            // Amb follows whichever source emits first: pointer up, pointer leaving the button, or
            // a focus change, so any one of them ends a held purchase.
            IObservable<Unit> mouseUp = this.Btn_Buy
                .OnPointerUpAsObservable()
                .AsUnitObservable()
                .Amb(this.Btn_Buy.OnPointerExitAsObservable().AsUnitObservable())
                .Amb(Observable.EveryApplicationFocus().AsUnitObservable());

            // Holding the left button buys at once and then every BuyRepeatInterval seconds until
            // release; with an interval of 0.2 and a 0.5 second hold that is buys at 0, 0.2 and
            // 0.4. With nothing purchasable the press starts a price check instead.
            this.Btn_Buy
                .OnPointerDownAsObservable()
                .Where(input => input.button == PointerEventData.InputButton.Left)
                .Subscribe(_ =>
            {
                if (generator.QtyToPurchase.Value > 0)
                {
                    // TakeWhile re-checks the quantity before each repeat; the StartWith tick is
                    // added after it, so the first buy relies on the outer check, and each buy
                    // reads the quantity current at that moment.
                    Observable
                    .Interval(TimeSpan.FromSeconds(this.BuyRepeatInterval))
                    .TakeWhile(_1 => generator.QtyToPurchase.Value > 0)
                    .StartWith(0)
                    .TakeUntil(mouseUp)
                    .Subscribe(_1 =>
                    {
                        this.ViewModel.OnBuy(generator.QtyToPurchase.Value);
                    })
                        .AddTo(this.disposables);
                }
                else
                {
                    this.ViewModel.OnPriceCheck();
                }
            }).AddTo(this.disposables);

            // Clicks during a running price check are ignored.
            this.Btn_PriceTag.onClick.AsObservable().Subscribe(_ =>
            {
                if (!generator.IsPriceChecking.Value)
                {
                    this.ViewModel.OnPriceCheck();
                }
            }).AddTo(this.disposables);

            this.Icn_Resource.sprite = this.IconService.LargeIcon(generator.ResourceType);

            // The small icon is optional; an unassigned Unity object tests false here.
            if (this.Icn_ResourceSmall)
            {
                this.Icn_ResourceSmall.sprite = this.IconService.SmallIcon(generator.ResourceType.Id);
            }

            generator.QtyOwned.SubscribeToText(this.Txt_Owned, FormatExtensions.CurrencyString)
                .AddTo(this.disposables);

            // Shows QtyToPurchase, or MinimumBuyAmount when nothing can be bought: quantities 5
            // and 1 give 5, quantities 0 and 1 give 1.
            Observable.CombineLatest(generator.QtyToPurchase, this.ViewModel.MinimumBuyAmount, (qtyToPurchase, minimumBuyAmount) => qtyToPurchase != 0 ? qtyToPurchase : minimumBuyAmount)
                .SubscribeToText(this.Txt_BuyQty, this.BuyButtonText)
                .AddTo(this.disposables);

            // The buy button looks enabled only while at least one unit can be bought; presses
            // still arrive when it looks disabled and go to the price check.
            generator.QtyToPurchase
                .Subscribe(v =>
                {
                    if (v > 0)
                    {
                        this.Btn_Buy.ApplyButtonEffect(this.NormalTheme);
                    }
                    else
                    {
                        this.Btn_Buy.ApplyButtonEffect(this.DisabledTheme);
                    }
                }).AddTo(this.disposables);

            // A yield of zero or less falls back to the floor of the generator's base
            // Generate.Qty, so 2.7 shows as 2.
            generator.YieldAmount.Select(v => v > 0 ? v : Math.Floor(this.generator.Generate.Qty))
                .Subscribe(x =>
                {
                    // Formatted amounts longer than eight characters switch the layout element on.
                    this.TextLayoutElement.enabled = x.CurrencyString().Length > 8;
                    this.Txt_RewardAmount.text = x.CurrencyString();
                })
                .AddTo(this.disposables);

            if (this.Img_NewBadge != null)
            {
                generator.Unlocked
                        .Subscribe(v =>
                        {
                            // UnlockState is treated as bit flags; the badge shows whenever the
                            // ACTIVE bit is set, whatever other bits are on.
                            this.Img_NewBadge.gameObject.SetActive((v & UnlockState.ACTIVE) == UnlockState.ACTIVE);
                        }).AddTo(this.disposables);
            }

            generator.Unlocked
                .Subscribe(this.OnGeneratorStateChanged)
                .AddTo(this.disposables);

            if (this.Txt_TimeRemaining != null)
            {
                // DistinctUntilChanged on the seconds component skips values within the same
                // second, so 65.3 and 65.1 (both 5 seconds past the minute) rebuild the text only
                // once.
                generator.TimeRemaining
                    .Select(v => TimeSpan.FromSeconds(v))
                    .DistinctUntilChanged(v => v.Seconds)
                    .Select(v => v.ToCountdown())
                    .SubscribeToText(this.Txt_TimeRemaining)
                    .AddTo(this.completionTimeDisposables);
            }

            generator.PercentageCompleted.Subscribe(v => this.Img_Progress.fillAmount = v)
                .AddTo(this.completionTimeDisposables);

            // Once a cycle takes under one second and at least one unit is owned, the countdown
            // group is cleared, the bar pinned full, the time text emptied and the barber pole
            // shown. This handler lives in disposables, so only a rewire brings the countdown
            // back.
            generator.RealCompletionTime
            .CombineLatest(this.generator.QtyOwned, (t, q) => new Tuple<float, double>(t, q))
            .Where(tuple => tuple.Item1 < 1f && tuple.Item2 > 0)
                .Subscribe(_ =>
                {
                    this.completionTimeDisposables.Clear();
                    this.Img_Progress.fillAmount = 1f;
                    if (this.Txt_TimeRemaining != null)
                    {
                        this.Txt_TimeRemaining.text = string.Empty;
                    }
                    this.Img_BarberPole.gameObject.SetActive(true);
                }).AddTo(this.disposables);

            generator.IsPriceChecking
            .Subscribe(x =>
            {
                if (x)
                {
                    Btn_PriceTag.ApplyButtonEffect(DisabledPriceTheme);
                }
                else
                {
                    Btn_PriceTag.ApplyButtonEffect(NormalPriceTheme);
                }
            }).AddTo(this.disposables);

            ExperimentBadge.InitView(generator.ResourceType);

            // Each target is unregistered, renamed after the generator, for example "<name> Price
            // Tag", and registered again, since the same view can be rewired to another generator.
            var tutTarget = Btn_PriceTag.GetComponent<TutorialTarget>();
            if (null != tutTarget)
            {
                tutTarget.Unregister();
                tutTarget.Id = string.Format("{0} Price Tag", generator.Name);
                tutTarget.Register();
            }

            tutTarget = Btn_Buy.GetComponent<TutorialTarget>();
            if (null != tutTarget)
            {
                tutTarget.Unregister();
                tutTarget.Id = string.Format("{0} Buy Button", generator.Name);
                tutTarget.Register();
            }

            tutTarget = this.Go_Reward.GetComponent<TutorialTarget>();
            if (null != tutTarget)
            {
                tutTarget.Unregister();
                tutTarget.Id = string.Format("{0} Generator Reward", generator.Name);
                tutTarget.Register();
            }

            tutTarget = this.GetComponent<TutorialTarget>();
            if (null != tutTarget)
            {
                tutTarget.Unregister();
                tutTarget.Id = string.Format("{0} Generator", generator.Name);
                tutTarget.Register();
            }

            // Take(1) handles one prestige; the rewire it starts clears this subscription and
            // makes a new one, so every later prestige is handled too.
            MessageBroker.Default.Receive<PrestigeEvent>().Take(1).Subscribe(evt =>
            {
                OnDataWired(this.generator);
            }).AddTo(this.disposables);

            // Replaced on each wiring with a per-frame stream of whether this rect lies fully
            // inside the main camera's view; nothing here subscribes to it.
            this.ViewModel.IsVisable = Observable.EveryUpdate().Select(_ => this.rectTransform.IsFullyVisibleFrom(Camera.main));

            this.ViewModel.UnlockProgress
                    .Subscribe(progress =>
                    {
                        this.Img_UnlockProgress.fillAmount = progress;
                    }).AddTo(this.disposables);

            if (ParticlePresenter != null)
            {
                ParticlePresenter.Setup(generator.ResourceType, Trn_ParticleTarget);
            }

            Txt_UnlockRequirements.text = generator.UnlockCondition.Description;
        }

        /// <summary>
        /// Does nothing before the first wiring, since the buy text has nothing to refresh.
        /// </summary>
        private void OnLanguageChanged(LocalizationService localization)
        {
            if (this.generator == null)
            {
                return;
            }

            this.localizedBuyButtonText = Txt_BuyQty.text;
            // Re-sending the current value makes the CombineLatest above re-render the buy button
            // with the newly read pattern.
            this.ViewModel.MinimumBuyAmount.SetValueAndForceNotify(this.ViewModel.MinimumBuyAmount.Value);
        }

        private void OnGeneratorStateChanged(UnlockState state)
        {
            // The HIDDEN bit hides the whole view; the LOCKED bit picks which of the two panels is
            // active, so exactly one of them shows.
            gameObject.SetActive((state & UnlockState.HIDDEN) == 0);

            Go_Locked.SetActive((state & UnlockState.LOCKED) == UnlockState.LOCKED);
            Go_Unlocked.SetActive((state & UnlockState.LOCKED) == 0);

            Txt_UnlockRequirements.text = this.generator.UnlockCondition.Description;
        }

        private string BuyButtonText(double qty)
        {
            // The resource name is taken from ToString(qty), which receives the quantity along
            // with the formatted amount.
            return string.Format(this.localizedBuyButtonText, qty.CurrencyString(), this.ViewModel.Generator.ResourceType.ToString(qty));
        }
    }
}
