/*
 * Reports each claimed unlock from the MessageBroker as a Kongregate "play_buff" event, the same
 * name ExperimentResearchBonus uses. "source" is "unlock" to tell them apart, and the duration is
 * always 1.
 */
using Platforms;
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class UnlockClaimed : IKongregateAnalyticExtension
    {
        private const string KEY = "play_buff";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;
            MessageBroker.Default.Receive<UnlockService.ClaimEvent>()
                                 .Subscribe(OnUnlockClaimed)
                                 .AddTo(service.Disposables);
        }

        private void OnUnlockClaimed(UnlockService.ClaimEvent evt)
        {
            var body = new Dict();
            body["description"] = evt.Unlock.Reward.Description;
            body["source"] = "unlock";
            body["duration"] = 1;

            service.SendEvent(KEY, body);
        }
    }
}
