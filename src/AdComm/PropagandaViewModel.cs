/*
 * Drives a rewarded-video ad offer whose rewards step through an array as views accumulate. Init
 * binds to an AdModel: ViewsToLimit selects the current and next reward, the current reward
 * selects which timer to display, and IsReady combines video availability with the view cap.
 * WatchAd shows the ad and publishes start, reward and fail events on the message broker. On
 * success, ad-hoc ads dispatch a crate-drop command; other ads grant the next reward and advance
 * the counters, which re-selects the rewards. Init must run before the other members.
 */
using System;
using UniRx;
using Adic;
using Platforms;

namespace AdComm {
	using AdComm.Command;

	public class PropagandaViewModel : IDisposable {

        public AdModel Model { get; private set; }
        /// <summary>
        /// A property holding a property lets views switch which timer they follow: an experiment's
        /// timer, the model's timer, or a constant zero.
        /// </summary>
        public ReactiveProperty<ReactiveProperty<float>> DisplayTimer = new ReactiveProperty<ReactiveProperty<float>>();

        public ReadOnlyReactiveProperty<float> ResetTimeRemaining {
            // Each read builds a new read-only property over Model.TimeRemaining.
            get { return Model.TimeRemaining.ToReadOnlyReactiveProperty(); }
        }

		[Inject] private PlatformAd ad;
        [Inject] private ICommandDispatcher dispatcher;
        [Inject] private GameModel game;
		 
		public ReactiveProperty<RewardModel> NextReward = new ReactiveProperty<RewardModel>();
        public ReactiveProperty<RewardModel> CurrentReward = new ReactiveProperty<RewardModel>();
		private string context;
        public ReadOnlyReactiveProperty<bool> IsReady;

        private CompositeDisposable disposables = new CompositeDisposable();

        public void Init(AdModel model, string context = "AdHoc", string permanentExperimentId = "") {
            Model = model;
            this.context = context;

            // Handle reset on reboot
            if(model.CurrentViews.Value > 0 && model.ViewsToLimit.Value == 0) {
                // Bringing CurrentViews back to zero here lets IsReady's comparison against
                // ViewLimit start over.
                model.CurrentViews.Value = 0;
            }

            // Null rewards are skipped. An experiment reward shows that experiment's timer, and an
            // hourly reset shows the model's timer. If no timer has ever been set, a constant zero
            // is used; otherwise a reward matching neither case keeps the previous timer.
            CurrentReward
                .Where(r => r != null)
                .Subscribe(reward => {
                    if(reward.Reward == RewardModel.RewardType.Experiment) {
                        ExperimentModel expModel = game.Experiments.Find(exp => exp.Id == reward.RewardId);

                        if(expModel != null) {
                            DisplayTimer.Value = expModel.TimeRemaining;
                        } else {
                            UnityEngine.Debug.LogErrorFormat("Could not find experiment with reward id [{0}], check data", reward.RewardId);
                        }
                    } else if(model.ResetType == AdModel.EResetType.Hour) {
                        DisplayTimer.Value = model.TimeRemaining;
                    }

                    if(DisplayTimer.Value == null) {
                        DisplayTimer.Value = Observable.Return<float>(0).ToReactiveProperty();
                    }
                })
                .AddTo(disposables);

            // The subscription fires at once with the current ViewsToLimit, so both rewards are
            // set during Init and the CurrentReward handler above already sees the first value.
            Model.ViewsToLimit
                .Subscribe(SetRewardsProperties)
                .AddTo(disposables);
            
            // For example, with ViewLimit 3 and CurrentViews 3, IsReady is false even when a video
            // is loaded.
            IsReady = ad.VideoReady
                        .CombineLatest(Model.CurrentViews, 
                            (adsReady, currentViews) => adsReady && currentViews < Model.ViewLimit)
                        .ToReadOnlyReactiveProperty();
		}

        /// <summary>
        /// With three rewards, 0 views gives no current reward and Rewards[0] as next; 3 views
        /// gives Rewards[2] as current and no next reward.
        /// </summary>
        private void SetRewardsProperties(int views) {
            if(views == 0) {
                CurrentReward.Value = null;
            } else {
                CurrentReward.Value = Model.Rewards[views - 1];
            }

            if(Model.Rewards.Length > views) {
                NextReward.Value = Model.Rewards[views];
            } else {
                NextReward.Value = null;
            }
        }

        public void Dispose() {
            disposables.Dispose();
        }
		
		public void WatchAd(Action<bool, RewardModel[]> onComplete) {
            MessageBroker.Default.Publish(new PlatformAd.AdStartEvent{ Type = PlatformAd.AdType.RewardedVideo, Optional = true, Context = context, Origin = GetType().FullName });

			ad.ShowAd()
				.Subscribe(result => {
                    // Only Finished counts as success; every other ShowResult takes the failure
                    // branch.
                    bool success = (result == PlatformAd.ShowResult.Finished);
                    if(success) {
                        MessageBroker.Default.Publish(new PlatformAd.AdRewardEvent{ Type = PlatformAd.AdType.RewardedVideo, Reward = NextReward.Value.RewardId, Context = context, Origin = GetType().FullName });

                        if(Model.AdType == AdModel.EAdType.AdHoc) {

                            Action<RewardModel[]> commandSuccess = (RewardModel[] rewards) => {
                                onComplete(true, rewards);
                            };
                            Action<Exception> commandError = (error) => {
                                onComplete(false, null);
                            };

                            // Ad-hoc ads hand the reward id to the crate-drop command and do not
                            // advance the view counters.
                            dispatcher.Dispatch<LimitedCrateDropV3Command>(NextReward.Value.RewardId, false, commandSuccess, commandError);
                        } else {

                            // When moving from one experiment reward to a different one, the
                            // current experiment's remaining time is added to the next one before
                            // the current reward is removed. For example, 120 left plus 60 gives
                            // 180.
                            if(CurrentReward.Value != null && NextReward.Value.RewardId != CurrentReward.Value.RewardId && NextReward.Value.Reward == RewardModel.RewardType.Experiment) {
                                ExperimentModel nextExperiment = game.Experiments.Find(exp => exp.Id == NextReward.Value.RewardId);
                                ExperimentModel currentExperiment = game.Experiments.Find(exp => exp.Id == CurrentReward.Value.RewardId);

                                nextExperiment.TimeRemaining.Value += currentExperiment.TimeRemaining.Value;
                                dispatcher.Dispatch<RemoveRewardCommand>(CurrentReward.Value);
                            }         

                            dispatcher.Dispatch<GrantRewardCommand>(NextReward.Value);

                            if(onComplete != null) {
                                onComplete(true, new[]{ NextReward.Value });
                            }

                            // With a reset type of Now, the counters stay put, so the same reward
                            // is offered again. ViewsToLimit is capped at ViewLimit, and changing
                            // it re-runs SetRewardsProperties.
                            if(Model.ResetType != AdModel.EResetType.Now) {
                                Model.CurrentViews.Value ++;
                                Model.ViewsToLimit.Value = Math.Min(Model.ViewsToLimit.Value + 1, Model.ViewLimit);
                            }

                        }
					    
                    } else {
                        MessageBroker.Default.Publish(new PlatformAd.AdFailEvent{ Type = PlatformAd.AdType.RewardedVideo, Reward = NextReward.Value != null ? NextReward.Value.RewardId : null, Context = context, Origin = GetType().FullName });

                        onComplete(false, null);  
                    }
		        });
		}

        /// <summary>
        /// Only a current reward can be removed; with no views yet there is nothing to dispatch.
        /// </summary>
        public void RemoveAdReward() {
            if(CurrentReward.Value != null) {
                dispatcher.Dispatch<RemoveRewardCommand>(CurrentReward.Value);
            }
        }
	}
}
