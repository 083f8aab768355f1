/*
 * Keeps the main menu badge equal to the number of things waiting for the player: unclaimed
 * unlocked medals and unlocks, affordable experiments and unseen news. Any unlock or claim event,
 * a change in affordable experiments or a new news-viewed timestamp triggers a full recount, and
 * the result is passed on to the number badge.
 */
using System;
using System.Linq;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// Component used to manage the notification badge on the main menu
    /// </summary>
    public class MenuBadgeView : MonoBehaviour
	{
        [Inject]
        private GameModel model;

        [Inject]
        private ExperimentAvailabilityService experimentAvailablityService;

        [Inject]
        private NewsService newsService;

        public NumberBadgeView NumberBadge;

        private readonly ReactiveProperty<int> count = new ReactiveProperty<int>(0);

        private void Start()
        {
            this.Inject();

            MessageBroker.Default.Receive<UnlockService.UnlockEvent>()
                .Subscribe(_ => UpdateCount())
                .AddTo(this.gameObject);

            MessageBroker.Default.Receive<UnlockService.ClaimEvent>()
                .Subscribe(_ => UpdateCount())
                .AddTo(this.gameObject);

            MessageBroker.Default.Receive<MedalService.UnlockEvent>()
                .Subscribe(_ => UpdateCount())
                .AddTo(this.gameObject);

            MessageBroker.Default.Receive<MedalService.ClaimEvent>()
                .Subscribe(_ => UpdateCount())
                .AddTo(this.gameObject);

            experimentAvailablityService.AffordableExperimentsCount
                .Subscribe(_ => UpdateCount())
                .AddTo(gameObject);

            newsService.LastViewedTimeStamp
                .Subscribe(_ => UpdateCount())
                .AddTo(gameObject);

            // Each new count is forwarded to the badge's Value property.
            count.SubscribeToProperty(NumberBadge.Value).AddTo(this.gameObject);
        }


        /// <summary>
        /// Recounts every source rather than adjusting a running total, so repeated events cannot
        /// make it drift. For example, 2 medals, 1 unlock, 3 experiments and 0 news gives 6.
        /// </summary>
        private void UpdateCount()
        {
            var medalClaimables = model.Medals.Count(x => x.State == AwardState.Unlocked);
            var unlockClaimables = model.Unlocks.Count(x => x.State == AwardState.Unlocked);
            var experimentClaimables = experimentAvailablityService.AffordableExperimentsCount.Value;
            var newsClaimables = newsService.GetNewNewsCount();
            count.Value = medalClaimables + unlockClaimables + experimentClaimables + newsClaimables;
        }
    }
}
