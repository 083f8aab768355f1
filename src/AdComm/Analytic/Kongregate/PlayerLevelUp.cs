/*
 * Reports each rank change on the prestige service's RankChanged stream, not on the MessageBroker,
 * as a Kongregate "player_level_ups" event carrying the new rank; the subscription ends with the
 * service's disposables.
 */
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class PlayerLevelUp : IKongregateAnalyticExtension
    {
        private const string KEY = "player_level_ups";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;
            service.Prestige.RankChanged.Subscribe(OnRankUp).AddTo(service.Disposables);
        }

        private void OnRankUp(RankEvent evt)
        {
            var body = new Dict
            {
                {"new_level", evt.CurrentRank.Rank}
            };

            service.SendEvent(KEY, body);
        }
    }
}
