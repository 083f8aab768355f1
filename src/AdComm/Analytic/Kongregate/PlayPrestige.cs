/*
 * Sends a Kongregate "play_prestige" event for prestige messages that reach a new tier; the Where
 * filter drops all others before OnPrestige runs. The body has a fixed "Global" type, an empty
 * achievement name and the tier's rank.
 */
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class PlayPrestige : IKongregateAnalyticExtension
    {
        private const string KEY = "play_prestige";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;
            MessageBroker.Default.Receive<PrestigeEvent>()
                .Where(evt => evt.IsNewTier)
                .Subscribe(OnPrestige)
                .AddTo(service.Disposables);
        }

        private void OnPrestige(PrestigeEvent evt)
        {
            var body = new Dict
            {
                {"type", "Global"},
                {"achievement_name", string.Empty},
                {"prestige_tier", evt.PrestigeTier.Rank}
            };

            service.SendEvent(KEY, body);
        }
    }
}
