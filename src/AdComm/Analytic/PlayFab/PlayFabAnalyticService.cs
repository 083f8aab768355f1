/*
 * Writes gameplay messages as PlayFab player events: tutorial events, generator unlocks, medal
 * unlocks and claims, and researched experiments. Adic calls PostConstruct after injection, which
 * subscribes one handler per message type. Tutorial and generator-unlock messages come from
 * ReplayBroker, and the rest from MessageBroker. Each handler builds a small body and passes it to
 * SendEvent, which drops the event when the PlayFab client is not logged in. Dispose ends every
 * subscription.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using Platforms;
using Platforms.Logger;
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.PlayFab
{
    public class PlayFabAnalyticService : IAnalyticService, IDisposable
    {
        [Adic.Inject]
        public GameModel Model;

        [Adic.Inject]
        public PlayFabWrapper PlayFab;

        private Logger logger;
        /// <summary>
        /// Holds every subscription made in PostConstruct, so that Dispose ends them all in one
        /// call.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();

        [Adic.Inject]
        private void PostConstruct()
        {
            logger = Logger.GetLogger(GetType().FullName);

            ReplayBroker.Default.Receive<TutorialStartController.TutorialEvent>()
                        .Subscribe(OnTutorialEvent)
                        .AddTo(disposables);

            ReplayBroker.Default.Receive<GeneratorRunnerService.GeneratorUnlockEvent>()
                        .Subscribe(OnGeneratorUnlockEvent)
                        .AddTo(disposables);

            MessageBroker.Default.Receive<MedalService.UnlockEvent>()
                .Subscribe(OnMedalUnlockedEvent)
                .AddTo(disposables);

            MessageBroker.Default.Receive<MedalService.ClaimEvent>()
                .Subscribe(OnMedalClaimedEvent)
                .AddTo(disposables);

            MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
                .Subscribe(OnExperimentResearchedEvent)
                .AddTo(disposables);
        }

        public void Dispose()
        {
            disposables.Dispose();
        }

        // Tutorial events
        private void OnTutorialEvent(TutorialStartController.TutorialEvent evt)
        {
            var body = new Dict
            {
                {"status", evt.Status},
                {"checkpoint", evt.Checkpoint}
            };

            SendEvent("tutorialCheckpoint", body);
        }

        // Generator events
        private void OnGeneratorUnlockEvent(GeneratorRunnerService.GeneratorUnlockEvent evt)
        {
            var body = new Dict
            {
                {"name", evt.Generator.Name},
                {"resource", evt.Generator.ResourceType.ToString()}
            };

            SendEvent("generatorUnlock", body);
        }

        // Medal events
        private void OnMedalUnlockedEvent(MedalService.UnlockEvent evt)
        {
            var body = new Dict
            {
                {"id", evt.Medal.Id},
                {"name", evt.Medal.Name}
            };

            SendEvent("medalUnlock", body);
        }

        private void OnMedalClaimedEvent(MedalService.ClaimEvent evt)
        {
            var body = new Dict
            {
                {"id", evt.Medal.Id},
                {"name", evt.Medal.Name}
            };

            SendEvent("medalClaim", body);
        }

        // Experiment events
        private void OnExperimentResearchedEvent(ExperimentItemViewModel.ExperimentResearchedEvent evt)
        {
            var body = new Dict
            {
                {"id", evt.Experiment.Id},
                {"name", evt.Experiment.Name},
                {"type", evt.Experiment.Type},
                {"cost", evt.Experiment.Cost}
            };

            SendEvent("experimentResearch", body);
        }

        /// <summary>
        /// Sends an event at most once per key on this device, using a PlayerPrefs marker. When the
        /// client is not logged in it returns before the marker is written, so a later call can
        /// still send.
        /// </summary>
        private void SendUniqueEvent(string key, string eventName, Dict body = null)
        {
            if (!PlayFab.IsClientLoggedIn())
            {
                return;
            }

            // The marker key wraps the caller's key, for example key "first" gives
            // "_PlayFab:U:first:".
            var playerPrefKey = string.Format("_PlayFab:U:{0}:", key);
            if (UnityEngine.PlayerPrefs.HasKey(playerPrefKey))
            {
                return;
            }

            // The marker is set before the write, so every later call with this key stops at the
            // HasKey check.
            UnityEngine.PlayerPrefs.SetInt(playerPrefKey, 1);
            logger.Debug("Sending unique event [{0}]", eventName);
            PlayFab.WritePlayerEvent(eventName, body);
        }

        private void SendEvent(string eventName, Dict body = null)
        {
            // Events raised while logged out are dropped, not queued.
            if (!PlayFab.IsClientLoggedIn())
            {
                return;
            }

            logger.Debug("Sending event [{0}]", eventName);
            PlayFab.WritePlayerEvent(eventName, body);
        }
    }
}
