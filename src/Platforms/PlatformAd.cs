/*
 * Wraps the IronSource agent's rewarded videos and offerwall as observables. ShowAd and
 * ShowOfferwall each check availability, hook one-shot handlers on the agent's static events and
 * then start the ad. The close handler unhooks itself, refreshes the matching readiness property
 * and completes a one-value ReplaySubject. Offerwall credits arrive separately, through a handler
 * registered once in the constructor.
 */
using System;
using System.Collections.Generic;

using UniRx;

namespace Platforms {

    /// <summary>
    /// Rewarded videos and the offerwall of the ad network (IronSource). Each Show call shows
    /// the ad at once and emits exactly one result, replayed to a late subscriber.
    /// </summary>
    public class PlatformAd {

        public enum ShowResult {
            Finished,
            Skipped,
            Failed
        }

        public enum AdType {
            RewardedVideo,
            OfferWall
        }

        // Published by the views that show an ad, for analytics and audio
        public class AdStartEvent {
            public AdType Type;
            public bool Optional;
            public string Context;
            public string Origin;
        }

        public class AdRewardEvent {
            public AdType Type;
            public string Reward;
            public string Context;
            public string Origin;
        }

        public class AdFailEvent {
            public AdType Type;
            public string Reward;
            public string Context;
            public string Origin;
        }

        public class AdFinishEvent {
            public AdType Type;
            public string Context;
            public string Origin;
        }

        private Logger.Logger logger;

        /// <summary>
        /// Seeded in the constructor and refreshed in this class only when a show closes, so it can
        /// lag behind the agent between shows. As a ReactiveProperty it emits only on a change of
        /// value.
        /// </summary>
        private readonly ReactiveProperty<bool> videoReady;
        private readonly ReactiveProperty<bool> offerwallReady;
        private readonly Subject<int> offerwallCredits = new Subject<int>();

        public PlatformAd() {
            logger = Logger.Logger.GetLogger(this);
            videoReady = new ReactiveProperty<bool>(IronSource.Agent.isRewardedVideoAvailable());
            offerwallReady = new ReactiveProperty<bool>(IronSource.Agent.isOfferwallAvailable());

            // Stays registered for the object's lifetime and pushes every crediting, whether or
            // not a ShowOfferwall call is open.
            IronSourceEvents.onOfferwallAdCreditedEvent += credit => {
                var credits = Convert.ToInt32(credit["credits"]);
                logger.Info("Offerwall credited [{0}]", credits);
                offerwallCredits.OnNext(credits);
            };
        }

        public IObservable<bool> VideoReady {
            get { return videoReady; }
        }

        public IObservable<bool> OfferwallReady {
            get { return offerwallReady; }
        }

        /// <summary>
        /// A plain Subject: a subscriber attaching after a crediting misses it.
        /// </summary>
        public IObservable<int> OfferWallCreditsReceived {
            get { return offerwallCredits; }
        }

        /// <summary>
        /// Finished when the video was watched to its reward, Skipped when closed before it.
        /// </summary>
        public IObservable<ShowResult> ShowAd() {
            var result = new ReplaySubject<ShowResult>(1);
            // Asked again at call time rather than read from videoReady; on failure no handler is
            // hooked and videoReady is left as it was.
            if (!IronSource.Agent.isRewardedVideoAvailable()) {
                logger.Warning("No rewarded video available");
                Complete(result, ShowResult.Failed);
                return result;
            }

            // Read only at close: a reward reported after the close finds the handler unhooked, so
            // the result stays Skipped.
            var rewarded = false;
            Action onRewarded = () => rewarded = true;
            // Declared null first so the lambda can name itself to unhook.
            Action onClosed = null;
            onClosed = () => {
                IronSourceEvents.onRewardedVideoAdRewardedEvent -= onRewarded;
                IronSourceEvents.onRewardedVideoAdClosedEvent -= onClosed;
                videoReady.Value = IronSource.Agent.isRewardedVideoAvailable();
                Complete(result, rewarded ? ShowResult.Finished : ShowResult.Skipped);
            };
            // Hooked before showRewardedVideo so no event raised during that call is missed; being
            // static events, one close runs the handlers of every ShowAd still waiting.
            IronSourceEvents.onRewardedVideoAdRewardedEvent += onRewarded;
            IronSourceEvents.onRewardedVideoAdClosedEvent += onClosed;

            logger.Debug("Showing rewarded video...");
            IronSource.Agent.showRewardedVideo();
            return result;
        }

        /// <summary>
        /// Finished when the offerwall closes; credits come later through OfferWallCreditsReceived.
        /// </summary>
        public IObservable<ShowResult> ShowOfferwall() {
            var result = new ReplaySubject<ShowResult>(1);
            if (!IronSource.Agent.isOfferwallAvailable()) {
                logger.Warning("No offerwall available");
                Complete(result, ShowResult.Failed);
                return result;
            }

            Action onClosed = null;
            onClosed = () => {
                IronSourceEvents.onOfferwallClosedEvent -= onClosed;
                offerwallReady.Value = IronSource.Agent.isOfferwallAvailable();
                Complete(result, ShowResult.Finished);
            };
            IronSourceEvents.onOfferwallClosedEvent += onClosed;

            logger.Debug("Showing offerwall...");
            IronSource.Agent.showOfferwall();
            return result;
        }

        /// <summary>
        /// A subscriber attaching after the ad, or after an immediate Failed, still gets the one
        /// result and completion.
        /// </summary>
        private static void Complete(ReplaySubject<ShowResult> result, ShowResult value) {
            result.OnNext(value);
            result.OnCompleted();
        }
    }
}
