/*
 * Drives the capsule-opening window. It shows how many daily drops are left for the current crate
 * and enables the open and watch-ad buttons from the inventory's crate count. It plays the crate's
 * idle, charge and open animations through a three-state machine. Start wires that machine,
 * subscribes to the view model's Crate and Inventory streams, then asks it to switch to the
 * capsule crate. Each new inventory resets the machine to Idle and rebinds the buttons to that
 * inventory. A click moves to Opening, and the view model's reply moves to Opened or shows an
 * error popup whose button returns to Idle.
 */
using System;
using Adic;
using DG.Tweening;
using Gamelogic.Extensions;
using Platforms;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AdComm
{
    public class CapsuleInventoryView : FullInspector.BaseBehavior
    {
        public TextMeshProUGUI Txt_Status;
        public Button Btn_Open;
        public Button Btn_WatchAd;
        public Image Img_CapsuleLeft;
        public Image Img_CapsuleRight;
        public Image Img_Lock;
        public Image Ico_Reward;
        public TextMeshProUGUI Txt_Reward;
        public Animator Ani_Crate;
        public AudioSource Comp_AudioSource;
        public AudioClip OpenSound;
        public AudioClip ShowSound;

        [Inject] private CapsuleInventoryViewModel viewModel;
        [Inject] private IconService iconService;
        [Inject] private PlatformAd ad;
        [Inject] private NavigationService navService;

        private TextMeshProUGUI openButtonText;

        /// <summary>
        /// Holds the watch-ad visibility subscription apart from buttonDisposables; it is disposed
        /// and replaced each time a new inventory arrives.
        /// </summary>
        private IDisposable adReadyDisposable = Disposable.Empty;
        /// <summary>
        /// Holds only the subscriptions tied to the current inventory.
        /// </summary>
        private readonly CompositeDisposable buttonDisposables = new CompositeDisposable();

        private string defaultTitleText;
        private enum uiStates
        {
            Idle,
            Opening,
            Opened
        }
        /// <summary>
        /// Each state's entry action sets the lock icon and fires the matching crate animator
        /// trigger; the action given to AddState runs when CurrentState is set to that state.
        /// </summary>
        private StateMachine<uiStates> uiStateMachine;

        private Window window;

        private void Start()
        {
            this.Inject();
            // Captured before OnCapsuleChanged overwrites the label, because the authored text is
            // reused as the format string: {0} is the crate name, {1} the drops left today and {2}
            // the daily maximum.
            defaultTitleText = Txt_Status.text;
            openButtonText = Btn_Open.GetComponentInChildren<TextMeshProUGUI>();
            window = GetComponent<Window>();
            // Close buttons start disabled; nothing in this class re-enables them: the window's Intro
            // animation does as it ends.
            window.CloseBtns.ForEach(x => x.interactable = false);
            // Tying the composite to the game object disposes whatever inventory subscriptions
            // remain when the view is destroyed.
            buttonDisposables.AddTo(gameObject);
            // Built before the view model subscriptions below, because OnInventoryChanged and the
            // open handlers set its CurrentState.
            uiStateMachine = new StateMachine<uiStates>();
            uiStateMachine.AddState(uiStates.Idle,
                () =>
                {
                    Img_Lock.gameObject.SetActive(true);
                    Ani_Crate.SetTrigger("Idle");
                });
            uiStateMachine.AddState(uiStates.Opening,
                () =>
                {
                    Img_Lock.gameObject.SetActive(false);
                    Ani_Crate.SetTrigger("Charge");
                });
            uiStateMachine.AddState(uiStates.Opened,
                () =>
                {
                    Ani_Crate.SetTrigger("Open");
                    Comp_AudioSource.PlayOneShot(OpenSound);
                });

            viewModel.Crate.Subscribe(OnCapsuleChanged);
            viewModel.Inventory.Subscribe(OnInventoryChanged);

            // Called last, after both handlers are subscribed, so the view reacts to the crate it
            // selects.
            viewModel.ChangeCrate("drop.Capsule");
        }

        private void OnCapsuleChanged(CapsuleModel capsule)
        {
            var data = capsule.BaseData;
            // A maximum of zero or less hides the status line. Example: a maximum of 5 with
            // DailyDropCount 2 shows 3 of 5. The count is read once per Crate emission, so the
            // text refreshes only when Crate emits again.
            if (data.MaximumDailyDrops > 0)
            {
                Txt_Status.gameObject.SetActive(true);
                Txt_Status.text = string.Format(defaultTitleText, data.Name, data.MaximumDailyDrops - capsule.DailyDropCount.Value, data.MaximumDailyDrops);
            }
            else
            {
                Txt_Status.gameObject.SetActive(false);
            }
        }

        private void OnInventoryChanged(CapsuleInventoryViewModel.InventoryContainer inventory)
        {
            // A new inventory starts from the locked idle pose, even if a previous crate was
            // mid-open.
            uiStateMachine.CurrentState = uiStates.Idle;
            // Without this, every inventory change would add another click handler, and one click
            // would open several crates.
            buttonDisposables.Clear();

            // Added to buttonDisposables, so an earlier inventory no longer drives the view.
            inventory.TotalCrates
                .Select(v => v > 0)
                .Subscribe(cratesAvailable =>
                {
                    // With no crates, the open button is disabled, the lock shows and both capsule
                    // halves are greyed.
                    Btn_Open.interactable = cratesAvailable;
                    openButtonText.text = cratesAvailable ? "Open Capsule" : "No capsules ready";

                    Img_Lock.enabled = !cratesAvailable;
                    Img_CapsuleLeft.color = Img_CapsuleRight.color = cratesAvailable ? Color.white : Color.gray;
                }).AddTo(buttonDisposables);

            Btn_Open
                .onClick.AsObservable()
                .Subscribe(_ => OpenNextCrate(inventory, false))
                .AddTo(buttonDisposables);

            Btn_WatchAd
                .onClick.AsObservable()
                .Subscribe(_ => WatchAdAndOpenNextCrate(inventory))
                .AddTo(buttonDisposables);

            // HACK-O-RAMA! - Without disposing the existing subscription before creating a new one I discovered multiple subscriptions
            // constantly piling on top of one another, which had resulted in the video button showing much more often than it should.
            adReadyDisposable.Dispose();
            // The watch-ad button shows only while a rewarded video is ready and at least one
            // crate remains; a change in either stream re-evaluates it.
            adReadyDisposable = ad.VideoReady
                .CombineLatest(inventory.TotalCrates, (adReady, totalCrates) => adReady && totalCrates > 0)
                .Subscribe(Btn_WatchAd.gameObject.SetActive)
                .AddTo(gameObject);
        }

        private void OpenNextCrate(CapsuleInventoryViewModel.InventoryContainer container, bool adBonus)
        {
            // Opening plays the charge animation until the view model's result or error arrives.
            uiStateMachine.CurrentState = uiStates.Opening;
            viewModel.OpenNextCrate(container, adBonus)
                .Subscribe(OnCrateOpened, OnCrateOpenedError)
                .AddTo(gameObject);
        }

        private void OnCrateOpenedError(Exception ex)
        {
            Debug.LogException(ex);
            // The array is handed to the popup modal; its last element puts the state machine back
            // to Idle so the crate can be tried again.
            var data = new object[]
            {
                "Oh no!",
                "There was a problem opening your capsule, please try again in a bit.",
                "Got It",
                new Action(() => { uiStateMachine.CurrentState = uiStates.Idle; })
            };

            navService.CreateModal("Prefabs/Modals/PopupModal", data);
        }

        private void WatchAdAndOpenNextCrate(CapsuleInventoryViewModel.InventoryContainer container)
        {
            // Tell analytics a video has been started.
            MessageBroker.Default.Publish(new PlatformAd.AdStartEvent()
            {
                Type = PlatformAd.AdType.RewardedVideo, Optional = true, Context = container.Inventory[0].ItemId, Origin = GetType().FullName 
            });

            ad.ShowAd()
                .Subscribe(result =>
                {
                    // A skipped or failed ad opens nothing and leaves the view as it was; only a
                    // finished video publishes the reward event and opens a crate with adBonus set
                    // to true.
                    if (result != PlatformAd.ShowResult.Finished) return;

                    MessageBroker.Default.Publish(new PlatformAd.AdRewardEvent() {Type = PlatformAd.AdType.RewardedVideo, Reward = "Capsule Doubled", Context = container.Inventory[0].ItemId, Origin = GetType().FullName});
                    OpenNextCrate(container, true);
                })
                .AddTo(gameObject);
        }

        private void OnCrateOpened(RewardModel reward)
        {
            uiStateMachine.CurrentState = uiStates.Opened;

            Sprite rewardIcon;
            // Resource rewards use their id as the icon key, experiment rewards look up the
            // experiment and use its IconKey, and capsule or any other reward type takes the
            // default branch.
            switch (reward.Reward)
            {
                case RewardModel.RewardType.Resources:
                    rewardIcon = iconService.LargeIcon(reward.RewardId);
                    break;
                case RewardModel.RewardType.Experiment:
                    var experiment = viewModel.Model.Experiments.Find(v => v.Id == reward.RewardId);
                    rewardIcon = iconService.LargeIcon(experiment.IconKey);
                    break;
                case RewardModel.RewardType.Capsule:
                default:
                    rewardIcon = iconService.LargeIcon(string.Empty);
                    break;
            }

            Ico_Reward.gameObject.SetActive(true);
            Ico_Reward.sprite = rewardIcon;

            Txt_Reward.gameObject.SetActive(true);
            // At least 1 is shown, so a reward value of 0 or 0.4 reads as +1, formatted by
            // CurrencyString.
            Txt_Reward.text = string.Format("+{0}", Math.Max(reward.Value, 1d).CurrencyString());
        }
    }
}
