/*
 * Views and view model for unlocks and the buy-quantity modifier. UnlockClaimView shows how many
 * unlocks are unlocked but not claimed and claims them all on click. UnlockGalleryItemView shows
 * the view model's current unlock, replaces its per-unlock subscriptions each time that unlock
 * changes, and destroys itself when the unlock stream completes. BuyModifierViewModel steps the
 * model's BuyModifierIndex, wraps it into the range of its modifier array, and publishes the
 * chosen modifier.
 */
using Adic;
using FullInspector;
using Gamelogic.Extensions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;

namespace AdComm
{
    public class UnlockClaimView : MonoBehaviour
    {
        public TextMeshProUGUI Txt_NumUnlocks;
        public Button Btn_ClaimAll;

        [Inject]
        public UnlockService unlockService;
        [Inject]
        private GameModel model;

        void Start()
        {
            this.Inject();

            // All three triggers recount from the model rather than using the value they carry.
            unlockService.UnlockedCount.Subscribe(_ =>
            {
                UpdateView();
            }).AddTo(this);

            MessageBroker.Default.Receive<UnlockService.UnlockEvent>()
                .Subscribe(_ =>
                {
                    UpdateView();
                })
                .AddTo(this.gameObject);

            MessageBroker.Default.Receive<UnlockService.ClaimEvent>()
                .Subscribe(_ =>
                {
                    UpdateView();
                })
                .AddTo(this.gameObject);

            Btn_ClaimAll.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    OnClaimAll();
                })
                .AddTo(this.gameObject);
        }

        private void UpdateView()
        {
            // Only unlocks in the Unlocked state count, and the view hides itself when there are
            // none.
            var count = model.Unlocks.Count(x => x.State == AwardState.Unlocked);

            gameObject.SetActive(count > 0);

            Txt_NumUnlocks.text = count.ToString();
        }

        private void OnClaimAll()
        {
            unlockService.ClaimAllUnlocks();
        }
    }

    /// <summary>
    /// Updates and maintains the view for a standard Unlock item using the tier/name/description/progress style.
    /// </summary>
    public class UnlockGalleryItemView : BaseBehavior
    {
        public Image Ico_Resource;
        public Image Ico_Locked;
        public Image Img_Progress;
        public Button Btn_Claim;
        public GameObject Go_BottomProgress;
        public GameObject Go_BottomUnlocked;
        public TextMeshProUGUI Txt_Name;
        public TextMeshProUGUI Txt_Requirement_1;
        public TextMeshProUGUI Txt_Requirement_2;
        public TextMeshProUGUI Txt_Description;
        public TextMeshProUGUI Txt_Reward;

        [NonSerialized, Inject]
        public UnlockGalleryItemViewModel ViewModel;
        [Inject]
        private IconService iconService;

        private string defaultRequirement2Text;
        private string defaultRequirement1Text = "{0}/{1}";
        private string defaultDescriptionText;

        private CompositeDisposable disposables = new CompositeDisposable(); //Maintains the subscriptions for the current unlock

        protected override void Awake()
        {
            this.Inject();

            // The inspector text is captured as a format template before subscribing, so every
            // later format starts from that template and not from text already overwritten.
            this.defaultRequirement2Text = this.Txt_Requirement_2.text;
            this.defaultDescriptionText = this.Txt_Description.text;

            // The cast selects the Subscribe overload that takes both an onNext handler and a
            // completion handler.
            ViewModel.CurrentUnlock
                .Subscribe((Action<UnlockModel>)OnCurrentUnlock, OnAllUnlocksComplete).AddTo(gameObject);
        }

        private void OnDestroy()
        {
            this.disposables.Dispose();
        }

        private void OnCurrentUnlock(UnlockModel unlock)
        {
            // Clear disposes the previous unlock's button, progress and state subscriptions, so
            // handlers from an earlier unlock stop updating this view.
            disposables.Clear(); //Kill all current disposables

            // Only the first unlock condition is used for the icon, texts and progress.
            this.Ico_Resource.sprite = iconService.SmallIcon(unlock.UnlockConditions[0].ResourceModel.Id);
            this.name = this.Txt_Name.text = unlock.Name;

            this.Txt_Requirement_2.text = string.Format(this.defaultRequirement2Text, unlock.UnlockConditions[0].Threshold.CurrencyString(), unlock.UnlockConditions[0].ResourceModel.Plural);
            this.Txt_Description.text = string.Format(this.defaultDescriptionText, unlock.UnlockConditions[0].Threshold.CurrencyString(), unlock.UnlockConditions[0].ResourceModel.Plural);
            this.Txt_Reward.text = unlock.Reward.Description;
            this.Btn_Claim.onClick.AsObservable()
                .Subscribe(_ =>
                {
                    OnClaim();
                })
                .AddTo(disposables);

            //Reset claim button visually
            Btn_Claim.enabled = true;
            Btn_Claim.image.raycastTarget = true;

            ViewModel.CurrentUnlockProgress.Subscribe(progress =>
            {
                this.Img_Progress.fillAmount = progress;
                // progress is a fraction of the threshold, so 0.25 of 1000 shows 250 over 1000,
                // each value formatted with CurrencyString.
                this.Txt_Requirement_1.text = string.Format(this.defaultRequirement1Text, (progress * unlock.UnlockConditions[0].Threshold).CurrencyString(), unlock.UnlockConditions[0].Threshold.CurrencyString());
            })
            .AddTo(disposables);

            ViewModel.CurrentUnlockState.Subscribe(OnStateChanged)
                .AddTo(disposables);
        }

        private void OnClaim()
        {
            // The button is disabled until the claim resolves, which blocks repeated claims;
            // OnClaimFailed re-enables it.
            Btn_Claim.enabled = false;
            Btn_Claim.image.raycastTarget = false;

            ViewModel.OnClaim(OnClaimFailed);
        }

        private void OnClaimFailed()
        {
            Btn_Claim.image.raycastTarget = true;
            Btn_Claim.enabled = true;
        }

        private void OnStateChanged(AwardState state)
        {
            // Each of the three states shows exactly one of the claim button, the unlocked footer
            // or the progress footer; Ico_Locked is optional.
            this.Btn_Claim.gameObject.SetActive(state == AwardState.Unlocked);
            this.Go_BottomUnlocked.SetActive(state == AwardState.Claimed);
            this.Go_BottomProgress.SetActive(state == AwardState.Locked);
            
            if (this.Ico_Locked != null)
            {
                this.Ico_Locked.gameObject.SetActive(state == AwardState.Locked);
            }
        }

        private void OnAllUnlocksComplete()
        {
            //Kill this view since there are no more unlocks to show
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Manages the buy modifier state, binded to the UI buttons on the Generator Operations panel.
    /// </summary>
    public class BuyModifierViewModel : IDisposable
    {
        [Inject]
        public GameModel model;

        private BuyModifier[] Modifiers;

        public ReactiveProperty<BuyModifier> CurrentModifier = new ReactiveProperty<BuyModifier>();

        private IDisposable disposable = Disposable.Empty;

        public void WireData(BuyModifier[] modifiers)
        {
            // The modifier array must be non-empty, because UpdateModifier takes the index modulo
            // its length.
            Modifiers = modifiers;

            disposable = model.BuyModifierIndex.Subscribe(_ =>
            {
                UpdateModifier();
            });

            this.UpdateModifier();
        }

        public void Dispose()
        {
            disposable.Dispose();
        }

        public void NextModifier()
        {
            // Next and Previous can push the index out of range; UpdateModifier wraps it back.
            model.BuyModifierIndex.Value += 1;
        }

        public void PreviousModifier()
        {
            model.BuyModifierIndex.Value -= 1;
        }

        private void UpdateModifier()
        {
            // Wraps the index into range even when it is negative; with 4 modifiers, -1 becomes
            // ((-1 % 4) + 4) % 4 = 3, and 5 becomes 1.
            model.BuyModifierIndex.Value = ((model.BuyModifierIndex.Value % Modifiers.Length) + Modifiers.Length) % Modifiers.Length;

            CurrentModifier.Value = Modifiers[model.BuyModifierIndex.Value];

            // Every update publishes the current modifier, even when it has not changed.
            ReplayBroker.Default.Publish(new BuyModifierChangedEvent { Modifier = this.CurrentModifier.Value });
        }

        public struct BuyModifierChangedEvent
        {
            public BuyModifier Modifier;
        }
    }

    public class BuyModifier
    {
        public float Qty;
        public bool Hard; //Only one buy modifier should be hard, and should calc dynamically 
    }
}
