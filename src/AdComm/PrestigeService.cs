/*
 * Tracks the player's prestige rank against a list of tier models and exposes progress toward the
 * next tier as reactive properties. WireData must run once before the other members. It subscribes
 * to the caller's rank and claimed-medal properties, resolves the current and next tier, and
 * computes readiness and a percentage from the medals earned beyond the current tier's threshold.
 * When readiness turns true, a delayed alert modal is offered. OnConfirmPrestige dispatches a
 * PrestigeCommand, and in its callback it raises rank and prestige events and opens a celebration
 * modal. Dispose ends every subscription made in WireData.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Adic;
using UniRx;
using Adic.Container;
using AdComm.Command;

namespace AdComm {
    public class PrestigeService : IDisposable {

        [Inject] private NavigationService navService;
        [Inject] private ICommandDispatcher dispatcher;
        [Inject] private IInjectionContainer container;
        private ExperimentRunnerService experimentRunner;

        private float startupTime;

        public readonly BoolReactiveProperty DataWired = new BoolReactiveProperty(false);

        public ReactiveProperty<PrestigeTierModel> CurrentTier  = new ReactiveProperty<PrestigeTierModel>();
        public ReactiveProperty<PrestigeTierModel> NextTier     = new ReactiveProperty<PrestigeTierModel>();
        public ReplaySubject<RankEvent> RankChanged             = new ReplaySubject<RankEvent>();

        public ReactiveProperty<int>    NextTierRequirement     = new ReactiveProperty<int>();
        public ReactiveProperty<int>    NextTierProgress        = new ReactiveProperty<int>();
        public ReactiveProperty<float>  NextTierPercentage      = new ReactiveProperty<float>();
        public ReactiveProperty<bool>   PrestigeReady           = new ReactiveProperty<bool>();

        private List<PrestigeTierModel> tiers = new List<PrestigeTierModel>();
        private CompositeDisposable disposables = new CompositeDisposable();

        public void WireData(List<PrestigeTierModel> models,
                                ReactiveProperty<int> prestigeTier,
                                IntReactiveProperty claimedMedalCount) {

            
            // Repeat calls return here so the subscriptions below are not added twice; DataWired
            // is only set once wiring has finished.
            if (DataWired.Value) return;              
            tiers = models;

            // prestige tier (rank) should start at 1.
            if(prestigeTier.Value == 0)
                prestigeTier.Value = 1;

            startupTime = Time.realtimeSinceStartup;

            // The runner is resolved from the container only if it is not already set.
            // GetActiveExperimentCount reads this field, so it relies on WireData having run.
            experimentRunner = experimentRunner ?? container.Resolve<ExperimentRunnerService>();

            claimedMedalCount
                .Subscribe(claimed => {
                    NextTierProgress.Value = claimed;
            })
                .AddTo(disposables);

		    // Subscribing to a reactive property delivers its current value at once, so
		    // CurrentTier and NextTier are already filled when WireData returns.
		    prestigeTier.Subscribe(tier => {
				// Tiers are matched by their Rank field, not by list position. At the highest rank
				// the next tier is the current one, which views read as the top rank.
				CurrentTier.Value = models.FirstOrDefault(m => m.Rank == tier);
				NextTier.Value = models.FirstOrDefault(m => m.Rank == tier + 1) ?? CurrentTier.Value;
				// The requirement is the next tier's total medal count, not a difference; the
				// combination below subtracts the current tier's medals from both sides.
				NextTierRequirement.Value = NextTier.Value.Medals;
				// The readiness below skips a span of zero, so at the highest rank it is cleared here.
				if (NextTier.Value == CurrentTier.Value) PrestigeReady.Value = false;

			}).AddTo(disposables);

            // 30 seconds after game load, pop a modal to allow the player to prestige
            PrestigeReady
                .Where(r => r == true)
                .Delay(TimeSpan.FromSeconds(30 - (Time.realtimeSinceStartup - startupTime)))
                .Subscribe(_=> {
                    // The delay is computed once, while WireData runs, and startupTime was set
                    // moments before, so every true value waits about 30 seconds, including values
                    // that arrive long after startup.
                    ShowPrestigeAlert();
                })
                .AddTo(disposables);

            // Progress and requirement are measured from the current tier's threshold. For
            // example, with a current tier of 10 medals, a next tier of 25 and 16 claimed, the
            // tuple is (6, 15), so the player is not ready and the percentage is 0.4. A span of
            // zero (the top rank) is filtered out, which avoids dividing by zero.
            NextTierProgress
                .CombineLatest(NextTierRequirement, (p, r) => new Tuple<int, int>(p - CurrentTier.Value.Medals, r - CurrentTier.Value.Medals))
                .Where(t => t.Item2 > 0)
                .Subscribe(tuple => {
                    PrestigeReady.Value  = tuple.Item1 >= tuple.Item2;
                    NextTierPercentage.Value = (float)tuple.Item1 / tuple.Item2;
                })
                .AddTo(disposables);
            
            DataWired.Value = true;
        }

        /// <summary>
        /// Readiness is captured before dispatch, so the callback reports the state at confirmation
        /// even if the command changes it. First throws if no tier has nextRank. The callback runs
        /// the caller's callback, then RankChanged (only when ready), then PrestigeEvent, then the
        /// celebration modal.
        /// </summary>
        public void OnConfirmPrestige(Action<double> callback, int nextRank, bool resetOverride = false) { 

            bool isPrestigeReady = PrestigeReady.Value;

            PrestigeTierModel nextTier = tiers.First(r => r.Rank == nextRank);

            Action<double> adPrestigeCallback = (result) => {

                callback(result);

                if(isPrestigeReady) {
                    // RankChanged is a ReplaySubject with no buffer limit, so a later subscriber
                    // receives every rank change raised so far.
                    RankChanged.OnNext(new RankEvent{ CurrentRank = CurrentTier.Value, NextRank = nextTier});
                }

                MessageBroker.Default.Publish(new PrestigeEvent{ PrestigeTier = CurrentTier.Value, IsNewTier = isPrestigeReady });

                navService.CreateModal("Prefabs/Modals/RankUpCelebrationModal", nextTier.Rank);

            };

            dispatcher.Dispatch<PrestigeCommand>(isPrestigeReady, nextTier, resetOverride, adPrestigeCallback);
        }

        /// <summary>
        /// Walks the list from index CurrentTier.Rank, treating index r-1 as holding rank r, and
        /// stops at the first tier needing more medals. With ranks 1 to 4 needing 0, 10, 25 and 50,
        /// current rank 2 and 30 medals, it returns 3.
        /// </summary>
        public int GetHighestRankFromMedals(int medals) {

            int returnRank = CurrentTier.Value.Rank;

            for(int i=CurrentTier.Value.Rank; i < tiers.Count; i++) {
                if(tiers[i].Medals > medals)
                    return returnRank;
                returnRank = tiers[i].Rank;
            }

            return returnRank;
        }

		public PrestigeTierModel GetTierModelByRank(int rank) {
			// Rank 1 maps to index 0; a rank outside 1 to the list's count throws
			// ArgumentOutOfRangeException.
			return tiers[rank - 1];
		}

		public int GetActiveExperimentCount() {
            // Counts active experiments whose type is not Ad and whose currency is "SC".
            return experimentRunner.ActiveExperimentsList.Where(e => e.Type != ExperimentModel.EType.Ad && e.Currency == "SC").Count();
		}

        public void Dispose() {
            disposables.Dispose();

        }

        private void ShowPrestigeAlert() {
			// The alert opens only if no PrestigeView is showing and readiness is still true when
			// the delayed value arrives.
			if(!navService.IsModalOrWindowActive<PrestigeView>()) {
                if(PrestigeReady.Value)
				    navService.CreateModal("Prefabs/Modals/PrestigeAlertModal");
            }
		}
    }

    public class PrestigeTierModel {
        public int Rank;
        public string Name;
        public string SpriteName;
        public int Medals;
        public string ExperimentId;
    }

    public class PrestigeEvent {
        public PrestigeTierModel PrestigeTier;
        public PrestigeTierModel NextPrestigeTier;
        public bool IsNewTier;
    }

    public class RankEvent {
        public PrestigeTierModel CurrentRank;
        public PrestigeTierModel NextRank;
    }
}
