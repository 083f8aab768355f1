/*
 * Renders one medal and keeps it in step with its state. WireMedal can be called again for another
 * medal: it clears the earlier subscriptions, sets images and text, tracks unlock progress while
 * locked, shows the next claim's reward and listens for this medal's unlock event. A claim blocks
 * the button until the medal service reports back. The presenter then refreshes the state and runs
 * the success callback, or reopens the button so the player can retry.
 */
using System;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// This Component controls how medals are drawn.
    /// Medals can have multiple levels.
    /// The behaviour changes slightly on that.
    /// </summary>
    public class MedalPresenter : MonoBehaviour
    {
        [Inject]
        private IConditionService condition;

        [Inject]
        private MedalService service;

        [Inject]
        private System.Collections.Generic.List<MedalRewardModel> medalRewardModels;

        public Image Img_MedalTop;
        public Image Img_MedalBottom;
        public Image Img_MedalResource;
        public Image Img_Bottom;
        public Image Img_Progress;
        public Image Img_Highlight;
        public GameObject Go_Lock;
        public GameObject Go_Unlocked;
        public GameObject Go_Progress;
        public GameObject Go_Bottom;
        public TextMeshProUGUI Txt_Name;
        public TextMeshProUGUI Txt_Requirement;
        public TextMeshProUGUI Txt_Reward;
        public Button Btn_Claim;

        /// <summary>
        /// Replaced on each WireMedal call and invoked only after a successful claim.
        /// </summary>
        private System.Action OnClaimSuccess;

        private CompositeDisposable dataWiredDisposables = new CompositeDisposable();

        public void WireMedal(MedalModel medal, System.Action onClaimStart, System.Action onClaimSuccess)
        {
            // Injects lazily on the first wiring; later calls find the dependencies already set.
            if (condition == null)
            {
                this.Inject();
            }

            //Stop all observers subscriptions from initial setData
            dataWiredDisposables.Clear();

            //Capture the refernce to the onSuccess callback
            OnClaimSuccess = onClaimSuccess;

            // A missing sprite hides that layer instead of showing an empty image.
            if (medal.TopSprite)
            {
                Img_MedalTop.sprite = medal.TopSprite;
            }
            else
            {
                Img_MedalTop.enabled = false;
            }

            if (medal.BottomSprite)
            {
                Img_MedalBottom.sprite = medal.BottomSprite;
            }
            else
            {
                Img_MedalBottom.enabled = false;
            }

            if (medal.ResourceSprite)
            {
                Img_MedalResource.sprite = medal.ResourceSprite;
            }
            else
            {
                Img_MedalResource.enabled = false;
            }

            Txt_Name.text = medal.Name;
            // Only the first unlock condition's description is shown.
            Txt_Requirement.text = medal.UnlockConditions[0].Description;

            if (medal.State == AwardState.Locked)
            {
                // Progress is tracked only for medals that are locked when wired.
                condition.MonitorConditionsProgress(medal.UnlockConditions).Subscribe(progress =>
                {
                    Img_Progress.fillAmount = progress;
                }).AddTo(dataWiredDisposables);
            }

            // ClaimedCount indexes the reward list, so the text shows the reward for the next
            // claim. The Where skips counts past the end: with 5 rewards, a count of 5 leaves the
            // previous text in place.
            service.ClaimedCount.Where(c => c < medalRewardModels.Count)
                                .Subscribe(x =>
                {
                    Txt_Reward.text = medalRewardModels[x].Reward.ToString();
                }).AddTo(dataWiredDisposables);

            Btn_Claim.OnClickAsObservable().Subscribe(_ => {
                onClaimStart.Invoke();
                OnClaim(medal);
            }).AddTo(dataWiredDisposables);

            // Applies the current state at once, then again whenever an unlock event names this
            // exact medal instance.
            OnStateChanged(medal.State);
            //Subscribe to unlock event on MessageBroker
            MessageBroker.Default.Receive<MedalService.UnlockEvent>()
                .Where(evt => evt.Medal == medal)
                .Select(evt => evt.Medal.State)
                .Subscribe(OnStateChanged)
                .AddTo(dataWiredDisposables);
        }

        /// <summary>
        /// Locked tints the layers dark and shows the lock and progress. Unlocked shows the
        /// clickable claim button and reward and hides the requirement and bottom image. Claimed
        /// shows the highlight and hides the bottom group.
        /// </summary>
        public void OnStateChanged(AwardState state)
        {
            var unlockedStateColor = state != AwardState.Locked
                                        ? Color.white : new Color(0.21176471f, 0.2f, 0.2f);
            Img_MedalTop.color = unlockedStateColor;
            Img_MedalBottom.color = unlockedStateColor;
            Img_MedalResource.color = unlockedStateColor;
            Go_Lock.SetActive(state == AwardState.Locked);
            Go_Progress.SetActive(state == AwardState.Locked);
            Btn_Claim.gameObject.SetActive(state == AwardState.Unlocked);
            Btn_Claim.enabled = state == AwardState.Unlocked;
            Btn_Claim.image.raycastTarget = state == AwardState.Unlocked;
            Img_Bottom.enabled = state != AwardState.Unlocked;
            Txt_Requirement.gameObject.SetActive(state != AwardState.Unlocked);
            Img_Highlight.gameObject.SetActive(state == AwardState.Claimed);
            Go_Bottom.SetActive(state != AwardState.Claimed);
            Txt_Reward.transform.parent.gameObject.SetActive(state == AwardState.Unlocked);
        }

        private void OnClaim(MedalModel medal)
        {
            // Turning off input before calling the service stops a second claim while one is
            // pending.
            Btn_Claim.enabled = false;
            Btn_Claim.image.raycastTarget = false;

            service.ClaimMedal(medal, () => OnClaimed(medal), () => OnClaimFailed());
        }

        private void OnClaimed(MedalModel medal)
        {
            OnStateChanged(medal.State);

            OnClaimSuccess();
        }

        private void OnClaimFailed()
        {
            // Restores input so the claim can be retried.
            Btn_Claim.image.raycastTarget = true;
            Btn_Claim.enabled = true;
        }

        private void OnDestroy()
        {
            dataWiredDisposables.Dispose();
        }
    }
}
