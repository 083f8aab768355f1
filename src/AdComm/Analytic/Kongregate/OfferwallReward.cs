using UniRx;

namespace AdComm.Analytic.Kongregate
{
    public class OfferwallReward : IKongregateAnalyticExtension
    {
        private const string ADJUST_KEY = "offerwall";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;

            // Every offerwall credit sends an Adjust event, until the service is disposed.
            service.Ad.OfferWallCreditsReceived.Subscribe(_ =>
                service.SendAdjustEvent(service.GetAdjustToken(ADJUST_KEY))
            ).AddTo(service.Disposables);
        }
    }
}
