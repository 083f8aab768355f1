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

            // Every offerwall credit sends an Adjust event. This subscription is not added to the
            // service's disposables, so it lives as long as the ad source does.
            service.Ad.OfferWallCreditsReceived.Subscribe(_ =>
                service.SendAdjustEvent(service.GetAdjustToken(ADJUST_KEY))
            );
        }
    }
}
